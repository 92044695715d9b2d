/*
 * Taxi rating entry: rating type, score and comment, tagged with the service ID and the service
 * type ID.
 */
namespace Velnobex.Models.Calificaciones
{
    public class CalificacionServicioRegistroTaxi
    {
        public int id_tipo_calificacion { get; set; }
        public int calificacion { get; set; }
        public string comentario { get; set; }
        public int id_servicio { get; set; }
        public int id_tipo_servicio { get; set; }
    }
}
