/*
 * Nests three shapes: a commission rule tied to a zone and an optional payment method, a delivery
 * cost quote with distance, ETA, vehicle type, validity, enabled flag and log text, and a taxi
 * cost split into total, base and extra. The outer class holds no data of its own.
 */
namespace Velnobex.Models
{
    public class Comisiones
    {
        public Comisiones()
        {
        }

        public class ComisionServicio
        {
            public int id_comision_zona_servicio { get; set; }
            public byte id_comision { get; set; }
            /// <summary>
            /// Nullable, so a rule can carry no payment method at all.
            /// </summary>
            public byte? id_metodo_pago { get; set; }
            public int id_zona_urbana { get; set; }
            public string nombre { get; set; }
            public decimal valor { get; set; }
        }

        public class CostoServicio
        {
            public decimal costoEnvio { get; set; }
            public decimal distanciaEnvio { get; set; }
            public decimal eta { get; set; }
            public bool valido { get; set; }
            public string log { get; set; }
            public int id_tipo_vehiculo { get; set; }
            public bool isEnabled { get; set; }
        }

        public class CostosTaxi
        {
            public decimal costo_total { get; set; }
            public decimal costo_base { get; set; }
            public decimal costo_extra { get; set; }
        }
    }
}
