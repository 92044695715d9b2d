/*
 * Account origins with fixed numeric values 0 to 3, where Velnobex is zero.
 */
namespace Velnobex.Models
{
    public enum AccountType
    {
        Velnobex = 0,
        Apple = 1,
        Google = 2,
        Facebook = 3
    }
}
