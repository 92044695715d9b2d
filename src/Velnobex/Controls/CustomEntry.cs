/*
 * Subclass of the Xamarin.Forms Entry that adds no members of its own.
 */
using Xamarin.Forms;

namespace Velnobex.Controls
{
    public class CustomEntry : Entry
    {
        public CustomEntry()
        {
        }
    }
}
