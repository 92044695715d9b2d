/*
 * Single member Taxi with the fixed value 4.
 */
namespace Velnobex.Views.Taxi
{
    public enum CompanyTypes
    {
        Taxi = 4
    }
}
