/*
 * On iOS, moves the popup content down 130 units when the comments entry loses focus.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Velnobex.Views
{
    public partial class ProductDetailPage : PopupPage
    {
        private void entryComentarios_Unfocused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Adds to the current offset instead of setting it, so each unfocus shifts
                // further.
                Content.TranslationY += 130;
            }
        }
    }
}
