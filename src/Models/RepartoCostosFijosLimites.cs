/*
 * Holds one range with a required monto_inicial and a nullable monto_final.
 */
using System;

namespace Velnobex.Models
{
    public class RepartoCostosFijosLimites
    {
        public Byte ID { get; set; }
        public Decimal monto_inicial { get; set; }
        public Decimal? monto_final { get; set; }
    }
}
