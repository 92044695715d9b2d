using Xamarin.Forms;

namespace Velnobex.Controls
{
    /// <summary>
    /// Declares a ContentView subclass that adds no members of its own.
    /// </summary>
    public class ZoomGestureContainer : ContentView
    {
    }
}
