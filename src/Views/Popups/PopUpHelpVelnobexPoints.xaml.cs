/*
 * Popup page built from its compiled XAML that dismisses itself when its tap handler runs, by
 * removing this page from the popup navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpHelpVelnobexPoints : PopupPage
    {
        public PopUpHelpVelnobexPoints()
        {
            InitializeComponent();
        }
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Removes this specific page rather than whichever popup is on top, and true animates
            // the dismissal.
            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }
    }
}
