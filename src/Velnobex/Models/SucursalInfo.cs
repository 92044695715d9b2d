/*
 * Gathers the details of one sucursal into two data-only classes. SucursalInfo holds scalar fields
 * plus nested lists of categories, products, combos, discounts, vehicle types, payment methods and
 * weekly hours. TiemposPreparacion holds one preparation-time record. Most reference members start
 * null. MetodoPagos and formaPagoLimites start as empty lists and mensajeMenu starts as an empty
 * string rather than null, so those three can be read without a null check.
 */
using System;
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class SucursalInfo
    {
        public Guid ID { get; set; }
        public Guid id_socio { get; set; }
        public string sucursal { get; set; }
        public string telefono { get; set; }
        public string correo { get; set; }
        public string direccion { get; set; }
        public int id_zona_urbana { get; set; }
        public int calificacion { get; set; }
        public string foto { get; set; }
        /// <summary>
        /// radioEntrega is nullable while latitud and longitud are not. A missing radius therefore
        /// stays null, but missing coordinates read as 0.
        /// </summary>
        public decimal? radioEntrega { get; set; }
        public decimal latitud { get; set; }
        public decimal longitud { get; set; }
        public bool menu { get; set; } = false;
        public bool activa { get; set; }
        public SucursalHorario Horario { get; set; }
        public List<SucursalCategoria> Categorias { get; set; }
        public List<SucursalProducto> Productos { get; set; }
        public List<SucursalCombos> Combos { get; set; }
        public List<SucursalDescuento> Descuentos { get; set; }
        public List<TipoVehiculo> Vehiculos { get; set; }
        public TipoFormaPago FormaPago { get; set; }
        public Menu MenuInfo { get; set; }
        public List<RepartoCostoFijoSucursalVehiculoInfo> CostoFijoSucursalVehiculos { get; set; }
        public bool disponible { get; set; }

        public TiemposPreparacion TiempoPreparacion { get; set; }

        public decimal montoMinimoEfectivo { get; set; }
        public decimal montoMaximoEfectivo { get; set; }
        public decimal montoMinimoTarjeta { get; set; }
        public decimal montoMaximoTarjeta { get; set; }

        public List<MetodoPago> MetodoPagos { get; set; } = new List<MetodoPago>();
        public List<SucursalHorario> HorarioSemanal { get; set; }

        public List<SucursalMetodoPago> formaPagoLimites { get; set; } = new List<SucursalMetodoPago>();
        public string mensajeMenu { get; set; } = "";

    }

    public class TiemposPreparacion
    {
        public Int64 ID { get; set; }
        public Guid? id_sucursal { get; set; }
        /// <summary>
        /// tiempoPreparacion is text while minutes is an Int16 (at most 32767). Neither is derived
        /// from the other, so the two can disagree.
        /// </summary>
        public string tiempoPreparacion { get; set; }
        public Int16 minutes { get; set; }
        public DateTime fecha { get; set; }
    }
}
