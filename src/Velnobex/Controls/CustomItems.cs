/*
 * Holds a single Text string, the item type of the picker's sample color list.
 */
using Xamarin.Forms;

namespace Velnobex.Controls
{
    public class CustomItems
    {
        public string Text { get; set; }
    }
}
