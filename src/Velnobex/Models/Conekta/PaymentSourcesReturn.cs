/*
 * Class with no members and no data of its own.
 */
namespace Velnobex.Models.Conekta
{
    public class PaymentSourcesReturn
    {
    }
}
