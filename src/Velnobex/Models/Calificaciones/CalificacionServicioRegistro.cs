/*
 * One rating entry: the rating type's ID, the score and a comment.
 */
namespace Velnobex.Models.Calificaciones
{
    public class CalificacionServicioRegistro
    {
        public int id_tipo_calificacion { get; set; }
        public int calificacion { get; set; }
        public string comentario { get; set; }
    }
}
