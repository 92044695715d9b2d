/*
 * Same shape as TaxiServicioClienteRegistro plus a fechaProgramada. The nested address and payment
 * objects are created eagerly, so they start non-null. fechaProgramada is DateTime.MinValue until
 * set.
 */
using System;

namespace Velnobex.Models
{
    public class TaxiServicioClienteRegistroProgram
    {
        public string comentario { get; set; }
        public DateTime fechaProgramada { get; set; }
        public int tiempoAproximado { get; set; }
        public decimal kmDestinoCliente { get; set; }

        public DireccionFavorRegistro DireccionOrigen { get; set; } = new DireccionFavorRegistro();
        public DireccionFavorRegistro DireccionDestino { get; set; } = new DireccionFavorRegistro();
        public ServicioPagoFavorRegistro Pago { get; set; } = new ServicioPagoFavorRegistro();
    }
}
