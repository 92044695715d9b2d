/*
 * Data holder keyed by Guid id_sucursal and int id_tipo_vehiculo. costo and fecha_fin are
 * nullable, so either can be absent. activo is an int, not a bool.
 */
using System;

namespace Velnobex.Models
{
    public class RepartoCostoFijoSucursalVehiculoInfo
    {
        public Guid id_sucursal { get; set; }
        public int id_tipo_vehiculo { get; set; }
        public byte id_reparto_costo_fijo_limites { get; set; }
        public decimal? costo { get; set; }
        public DateTime fecha_inicio { get; set; }
        public DateTime? fecha_fin { get; set; }
        public int activo { get; set; }
        public decimal tiempoKm { get; set; }
    }
}
