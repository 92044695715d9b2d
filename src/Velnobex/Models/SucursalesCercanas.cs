/*
 * Data holder of decimal coordinates, a nullable int idActividadComenrcial and a Guid idSocio.
 */
using System;

namespace Velnobex.Models
{
    public class SucursalesCercanas
    {
        public decimal latitud { get; set; }
        public decimal longitud { get; set; }
        public int? idActividadComenrcial { get; set; }
        public Guid idSocio { get; set; }
    }
}
