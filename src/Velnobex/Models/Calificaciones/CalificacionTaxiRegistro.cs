/*
 * Taxi rating submission: service ID, an overall comment and the list of per-type ratings.
 */
using System.Collections.Generic;

namespace Velnobex.Models.Calificaciones
{
    public class CalificacionTaxiRegistro
    {
        public int id_servicio { get; set; }
        public string comentario { get; set; }
        public List<CalificacionServicioRegistroTaxi> calificacion { get; set; }
    }
}
