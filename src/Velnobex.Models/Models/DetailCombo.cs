/*
 * Internal class with only an empty constructor; it holds no data.
 */
namespace Velnobex.Models
{
    internal class DetailCombo
    {
        public DetailCombo()
        {
        }
    }
}
