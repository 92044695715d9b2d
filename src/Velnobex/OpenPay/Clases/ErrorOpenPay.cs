/*
 * Carries a single settable text field, Causa, with no behaviour.
 */
namespace Velnobex.OpenPay.Clases
{
    public class ErrorOpenPay
    {
        public string Causa { get; set; }
    }
}
