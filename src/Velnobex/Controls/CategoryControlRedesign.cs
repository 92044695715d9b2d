/*
 * Declares a ContentView subclass that adds no members of its own.
 */
using Xamarin.Forms;

namespace Velnobex.Controls
{
    public class CategoryControlRedesign : ContentView
    {
    }
}
