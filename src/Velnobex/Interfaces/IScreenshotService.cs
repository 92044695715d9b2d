/*
 * Contract whose Capture method returns a Xamarin.Forms ImageSource.
 */
using Xamarin.Forms;

namespace Velnobex.Interfaces
{
    public interface IScreenshotService
    {
        ImageSource Capture();
    }
}
