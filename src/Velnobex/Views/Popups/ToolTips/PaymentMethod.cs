/*
 * Tarjeta and CardOnline share the value 1, so the two compare equal.
 */
namespace Velnobex.Views.Popups.ToolTips
{
    public enum PaymentMethod
    {
        Ninguno = -1,
        Efectivo = 0,
        Tarjeta = 1,
        CardOnline = 1,
        CardOffline = 4
    }
}
