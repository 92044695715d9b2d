/*
 * Data holder whose three nested objects are created at construction. DireccionOrigen,
 * DireccionDestino and Pago are therefore never null unless a caller assigns null.
 */
namespace Velnobex.Models
{
    public class TaxiServicioClienteRegistro
    {
        public string comentario { get; set; }
        public int tiempoAproximado { get; set; }
        public decimal kmDestinoCliente { get; set; }

        public DireccionFavorRegistro DireccionOrigen { get; set; } = new DireccionFavorRegistro();
        public DireccionFavorRegistro DireccionDestino { get; set; } = new DireccionFavorRegistro();
        public ServicioPagoFavorRegistro Pago { get; set; } = new ServicioPagoFavorRegistro();
    }
}
