/*
 * Holds a favor request: a comment, eta, distance, favor origin and destination addresses, the
 * payment and the articles. Addresses and payment start as new instances, and Articulos stays null
 * until it is set.
 */
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class FavorClienteRegistro
    {
        public string comentario { get; set; }
        public decimal eta { get; set; }
        public decimal distanciaEnvio { get; set; }
        public DireccionFavorRegistro DireccionOrigen { get; set; } = new DireccionFavorRegistro();
        public DireccionFavorRegistro DireccionDestino { get; set; } = new DireccionFavorRegistro();
        public ServicioPagoFavorRegistro Pago { get; set; } = new ServicioPagoFavorRegistro();
        public List<ArticuloFavorRegistro> Articulos { get; set; }
    }
}
