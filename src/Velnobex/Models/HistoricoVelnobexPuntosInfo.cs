/*
 * One history entry: a date paired with an integer value.
 */
using System;

namespace Velnobex.Models
{
    public class HistoricoVelnobexPuntosInfo
    {
        public DateTime fecha { get; set; }
        public int valor { get; set; }
    }
}
