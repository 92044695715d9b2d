/*
 * Holds a client shipment request: a comment, eta, distance, the origin and destination addresses,
 * the providing and receiving parties, the payment and the articles. Addresses, parties and
 * payment start as new instances, while Articulos stays null until it is assigned.
 */
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class EnvioClienteRegistro
    {
        public string comentario { get; set; }
        public decimal eta { get; set; }
        public decimal distanciaEnvio { get; set; }
        public DireccionRegistro DireccionOrigen { get; set; } = new DireccionRegistro();
        public DireccionRegistro DireccionDestino { get; set; } = new DireccionRegistro();
        public ServicioClienteRegistro ClienteProporciona { get; set; } = new ServicioClienteRegistro();
        public ServicioClienteRegistro ClienteRecibe { get; set; } = new ServicioClienteRegistro();
        public ServicioPagoFavorRegistro Pago { get; set; } = new ServicioPagoFavorRegistro();
        public List<ArticuloRegistro> Articulos { get; set; }
    }
}
