/*
 * Holds a status id and an optional registration date.
 */
using System;

namespace Velnobex.Models
{
    public class ServicioEstatusActual
    {
        public int id_estatus { get; set; }
        public DateTime? fechaRegistro { get; set; }
    }
}
