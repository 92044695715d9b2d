/*
 * Single-member enum: InternetAvailable is 0.
 */
namespace Velnobex.Views.Redesign
{
    public enum ItemsEnum
    {
        InternetAvailable
    }
}
