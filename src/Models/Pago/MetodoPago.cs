/*
 * Payment-method records with amount limits at the global, branch and service level.
 */
using System;

namespace Velnobex.Models
{
    public class MetodoPago
    {
        /// <summary>
        /// A byte, so IDs range from 0 to 255. id_metodo_pago in SucursalMetodoPago uses the same
        /// type.
        /// </summary>
        public byte ID { get; set; }
        public string nombre { get; set; }
        public bool active { get; set; }
        public decimal montoMinimo { get; set; }
        public decimal montoMaximo { get; set; }
    }
    /// <summary>
    /// Carries its own active flag and amount limits, together with the MetodoPago it refers to.
    /// </summary>
    public class SucursalMetodoPago
    {
        public Guid id_sucursal { get; set; }
        public byte id_metodo_pago { get; set; }
        public bool active { get; set; }
        public decimal montoMinimo { get; set; }
        public decimal montoMaximo { get; set; }
        public MetodoPago MetodoPago { get; set; }
    }
    /// <summary>
    /// Uses int ids and an activo flag, unlike the byte id and active flag in the other two
    /// classes.
    /// </summary>
    public class MetodoPagoServicio
    {
        public int id_tipo_servicio { get; set; }
        public int id_metodo_pago { get; set; }
        public decimal montoMinimo { get; set; }
        public decimal montoMaximo { get; set; }
        public bool activo { get; set; }
    }
}
