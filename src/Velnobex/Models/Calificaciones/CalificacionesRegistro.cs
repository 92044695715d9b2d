/*
 * Rating submission for a service with a long ID, a suggestion comment and per-type ratings.
 */
using System.Collections.Generic;

namespace Velnobex.Models.Calificaciones
{
    public class CalificacionesRegistro
    {
        public long id_servicio { get; set; }
        public string comentarioSugerencia { get; set; }
        public List<CalificacionServicioRegistro> Calificaciones { get; set; }
    }
}
