/*
 * Popup page that clears the logged-in client's Anuncio as soon as it appears, and removes itself
 * from the popup stack with animation when the accept button is clicked.
 */
using System;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnuncioPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public AnuncioPage()
        {
            InitializeComponent();

        }

        private void btnAccept_Clicked(object sender, EventArgs e)
        {
            // The true argument requests an animated close.
            PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        protected override void OnAppearing()
        {
            // The value is cleared as the popup is shown, not when it is accepted.
            AppEnvironment.LogInCliente.Anuncio = null;
            base.OnAppearing();
        }
    }
}
