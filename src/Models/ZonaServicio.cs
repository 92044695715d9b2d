/*
 * Marks whether a service type is active in an urban zone.
 */
namespace Velnobex.Models
{
    public class ZonaServicio
    {
        public int id_zona_urbana { get; set; }
        public int id_tipo_servicio { get; set; }
        public bool activo { get; set; }
    }
}
