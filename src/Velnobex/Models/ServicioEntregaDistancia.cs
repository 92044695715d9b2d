/*
 * Carries the origin and destination coordinates as decimals, with a country code for each end.
 */
namespace Velnobex.Models
{
    public class ServicioEntregaDistancia
    {
        public decimal latitudOrigen { get; set; }
        public decimal longitudOrigen { get; set; }
        public decimal latitudDestino { get; set; }
        public decimal longitudDestino { get; set; }
        public string codigoPaisOrigen { get; set; }
        public string codigoPaisDestino { get; set; }
    }
}
