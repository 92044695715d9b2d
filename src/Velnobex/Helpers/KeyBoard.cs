/*
 * Grid subclass whose constructor adds no children, rows or columns.
 */
using Xamarin.Forms;

namespace Velnobex.Helpers
{
    public class KeyBoardView : Grid
    {
        public KeyBoardView()
        {

        }
    }
}
