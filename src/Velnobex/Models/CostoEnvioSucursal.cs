/*
 * Delivery costs per branch: a branch GUID and a list of vehicle options.
 */
using System;
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class CostoEnvioSucursal
    {
        public Guid id_sucursal { get; set; }
        public List<CostoEnvioVehiculo> vehiculos { get; set; }
    }

    /// <summary>
    /// One vehicle option: type and state IDs, a cash-pickup flag, decimal cost, time text and
    /// description.
    /// </summary>
    public class CostoEnvioVehiculo
    {
        public int id_tipo_vehiculo { get; set; }
        public int id_estado_entrega_vehiculo { get; set; }
        public bool permite_levantar_efectivo { get; set; }
        public decimal costo_envio { get; set; }
        public string tiempo { get; set; }
        public string vehicle_description { get; set; }
    }
}
