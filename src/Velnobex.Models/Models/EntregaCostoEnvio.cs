/*
 * Shipping cost reply: cost, distance, ETA, validity flag and log, like CostoServicio without
 * vehicle type or enabled flag.
 */
namespace Velnobex.Models
{
    public class EntregaCostoEnvio
    {
        public decimal costoEnvio { get; set; }
        public decimal distanciaEnvio { get; set; }
        public decimal eta { get; set; }
        public bool valido { get; set; }
        public string log { get; set; }
    }
}
