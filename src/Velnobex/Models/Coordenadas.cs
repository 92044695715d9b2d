/*
 * Latitude and longitude pair held as decimal values.
 */
namespace Velnobex.Models
{
    public class Coordenadas
    {
        public decimal latitud { get; set; }
        public decimal longitud { get; set; }
    }
}
