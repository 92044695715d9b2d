/*
 * Rating type with a numeric ID and its name text.
 */
namespace Velnobex.Models.Calificaciones
{
    public class TipoCalificacionServicio
    {
        public int ID { get; set; }
        public string tipo { get; set; }
    }
}
