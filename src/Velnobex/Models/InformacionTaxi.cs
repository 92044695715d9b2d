/*
 * Groups six data-only classes. InformacionTaxi is the aggregate, and its five list properties
 * hold the Pago, Articulo, Direccion, Repartidor and Vehiculo records that go with it. None of the
 * classes has behaviour or validation. Every reference property, lists included, starts as null,
 * so code reading the aggregate must check each list before iterating. Records are linked by plain
 * int or string keys such as id_servicio, id_repartidor and id_sucursal rather than object
 * references, so keeping them consistent is up to whatever fills these objects.
 */
using System;
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class InformacionTaxi
    {
        public int id { get; set; }
        public int id_cliente { get; set; }
        public int id_estatus { get; set; }
        public int id_tipo_servicio { get; set; }
        public DateTime fechaCreacion { get; set; }
        public DateTime fechaReservacion { get; set; }
        public string comentario { get; set; }
        public string comentarioRechazo { get; set; }
        public string id_sucursal_reparto { get; set; }
        /// <summary>
        /// These three members are nullable, so a missing distance or time stays null instead of
        /// reading as 0.
        /// </summary>
        public double? kmDestinoCliente { get; set; }
        public int? tiempoAproximado { get; set; }
        public int? tiempoReal { get; set; }
        public string qr { get; set; }

        public List<Pago> pago { get; set; }
        public List<Articulo> articulo { get; set; }
        public List<Direccion> direccion { get; set; }
        public List<Repartidor> repartidor { get; set; }
        public List<Vehiculo> vehiculos { get; set; }
    }

    public class Repartidor
    {
        public int id { get; set; }
        public string usuario { get; set; }
        public string contraseña { get; set; }
        public string nombre { get; set; }
        public string apellidos { get; set; }
        public string correo { get; set; }
        public string celular { get; set; }
        public DateTime fechaCreacion { get; set; }
        public DateTime fechaModificacion { get; set; }
        public bool activo { get; set; }
        public int calificacion { get; set; }
        public string fotoRepartidor { get; set; }
    }
    /// <summary>
    /// id_sucursal is a string here, while other models in this namespace key sucursal by Guid.
    /// Matching a Vehiculo to those models needs Guid formatting or parsing.
    /// </summary>
    public class Vehiculo
    {
        public int id { get; set; }
        public string id_sucursal { get; set; }
        public int id_tipo_vehiculo { get; set; }
        public int id_repartidor { get; set; }
        public string alias { get; set; }
        public string foto { get; set; }
        public string marca { get; set; }
        public string modelo { get; set; }
        public string placas { get; set; }
        public string noTarjeta { get; set; }
        public bool activo { get; set; }
        public string tipoVehiculo { get; set; }
    }
    /// <summary>
    /// Pago has no id of its own; id_servicio is its only key. id_metodo_pago is declared decimal
    /// rather than int, so comparing it with int ids needs a conversion.
    /// </summary>
    public class Pago
    {
        public int id_servicio { get; set; }
        public DateTime fechaPago { get; set; }
        public decimal id_metodo_pago { get; set; }
        public decimal costoEstimadoProductos { get; set; }
        public decimal costoProductos { get; set; }
        public decimal costoEnvio { get; set; }
        public decimal costoEstimadoTotal { get; set; }
        public decimal costoTotalFavor { get; set; }
        public decimal propina { get; set; }
        public decimal pagadoCon { get; set; }
        public decimal costoAdicional { get; set; }
        public decimal costoVariable { get; set; }
        public string quienRecibe { get; set; }
        public decimal cambioEntregado { get; set; }
        public string pagaCon { get; set; }
        /// <summary>
        /// iva is the only nullable amount, so null means no value was supplied, which is distinct
        /// from 0.
        /// </summary>
        public decimal? iva { get; set; }
    }
    public class Articulo
    {
        public int id { get; set; }
        public int id_servicio { get; set; }
        public int id_articulo { get; set; }
        public string nombre { get; set; }
        public int cantidad { get; set; }
        public string foto { get; set; }
    }
    /// <summary>
    /// The postal code appears twice, as int codigoPostal and string CP. The int form drops leading
    /// zeros, so 01234 is stored as 1234, while the string can keep them.
    /// </summary>
    public class Direccion
    {
        public int id { get; set; }
        public string pais { get; set; }
        public string calle { get; set; }
        public string colonia { get; set; }
        public string numeroInterior { get; set; }
        public string numeroExterior { get; set; }
        public string ciudad { get; set; }
        public string estado { get; set; }
        public int codigoPostal { get; set; }
        public string CP { get; set; }
        /// <summary>
        /// Coordinates are double here but decimal in the sucursal models, so mixing the two needs
        /// an explicit cast.
        /// </summary>
        public double latitud { get; set; }
        public double longitud { get; set; }
        public string referencia { get; set; }
        public int id_servicio { get; set; }
        public int id_tipo_direccion { get; set; }
    }
}
