/*
 * Links a branch Guid to a zone's name and integer id.
 */
using System;

namespace Velnobex.Models
{
    public class ZonaSucursal
    {
        public Guid idSucursal { get; set; }
        public string Zona { get; set; }
        public int idZona { get; set; }
    }
}
