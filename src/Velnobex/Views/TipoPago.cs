/*
 * Uses the same numbers as PaymentMethod: -1 for none chosen, 0, 1 and 4.
 */
namespace Velnobex.Views
{
    public enum TipoPago
    {
        Selecciona = -1,
        Efectivo = 0,
        Tarjeta = 1,
        Terminal = 4
    }
}
