/*
 * A popup page that shows a PrivacyPolicyVM, closes itself on a tap or an upward swipe, and opens
 * the legal pages in a browser through Utils.OpenBrowser.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using Velnobex.ViewModels;
using Velnobex.Helpers;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPoliciesPage : PopupPage
    {
        public PrivacyPoliciesPage()
        {
            InitializeComponent();

            // Each popup instance gets its own new view model, assigned after the XAML has loaded.
            BindingContext = new PrivacyPolicyVM();
        }

        private async void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // Passing true animates the removal of this popup from the popup stack.
            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // Only an upward swipe dismisses; swipes in any other direction are ignored.
            if (e.Direction == SwipeDirection.Up)
            {
                await PopupNavigation.Instance.RemovePageAsync(this, true);
            }
        }

        private async void TapGestureRecognizer_Terminos(object sender, EventArgs e)
        {
            // These handlers are async void because they handle events.
            await Utils.OpenBrowser($"https://www.legalsite.example/legales.html");
        }

        private async void TapGestureRecognizer_Cancelacion(object sender, EventArgs e)
        {
            // The fragment opens the page at one section.
            await Utils.OpenBrowser($"http://legalsite.example/legales.html#aviso");
        }

        private async void TapGestureRecognizer_Privacidad(object sender, EventArgs e)
        {
            await Utils.OpenBrowser($"http://legalsite.example/legales.html#aviso");
        }
    }
}
