/*
 * Minimal pair of a Guid id_sucursal and a single abierto flag.
 */
using System;

namespace Velnobex.Models
{
    public class SucursalHorarioActual
    {
        public Guid id_sucursal { get; set; }
        public bool abierto { get; set; }
    }
}
