/*
 * Groups two delivery data shapes as nested classes, with no logic in either.
 */
using System;

namespace Velnobex.Models
{
    public class EntregaHelper
    {
        /// <summary>
        /// Holds both ends' decimal latitude and longitude, the order amount, an integer vehicle
        /// type and each side's country code.
        /// </summary>
        public class EntregaDistancia
        {
            public Guid id_sucursal { get; set; }
            public decimal clienteLatitud { get; set; }
            public decimal clienteLongitud { get; set; }
            public decimal sucursalLatitud { get; set; }
            public decimal sucursalLongitud { get; set; }
            public decimal MontoPedido { get; set; }
            public int TipoVehiculo { get; set; }
            public string codigoPaisCliente { get; set; }
            public string codigoPaisSucursal { get; set; }
        }

        /// <summary>
        /// Holds, per vehicle type id, a decimal cost, distance and eta, plus two independent
        /// flags, valido and isEnabled.
        /// </summary>
        public class EntregaCostoEnvioV2
        {
            public int id_tipo_vehiculo { get; set; }
            public decimal costoEnvio { get; set; }
            public decimal distanciaEnvio { get; set; }
            public decimal eta { get; set; }
            public bool valido { get; set; }
            public bool isEnabled { get; set; }
        }
    }
}
