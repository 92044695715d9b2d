/*
 * Holds a linking date together with a number kept as text.
 */
using System;

namespace Velnobex.Models
{
    public class VinculacionInfo
    {
        public DateTime fecha { get; set; }
        public string numero { get; set; }
    }
}
