/*
 * One page entry: an imagen_url plus a byte secuencia, so positions range only from 0 to 255.
 */
using System;

namespace Velnobex.Models
{
    public class MenuArchivos
    {
        public Int64 id_menu { get; set; }
        public string imagen_url { get; set; }
        public byte secuencia { get; set; }
    }
}
