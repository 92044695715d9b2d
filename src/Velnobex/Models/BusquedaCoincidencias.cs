/*
 * Search match that is either a branch (IsSucursal) or a product, with its display text.
 */
using System;

namespace Velnobex.Models
{
    public class BusquedaCoincidencias
    {
        public bool IsSucursal { get; set; }
        public int id_producto { get; set; }
        public Guid id_sucursal { get; set; }
        public string DescInfo { get; set; }
    }
}
