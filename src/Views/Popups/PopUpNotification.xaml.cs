/*
 * Shows a popup page with an image fetched from a URL plus title and subtitle text. Its button
 * closes only this page from the popup navigation stack.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpNotification : PopupPage
    {
        public PopUpNotification(string urlImage, string titulo, string subtitulo)
        {
            InitializeComponent();

            // new Uri throws if urlImage is null or not an absolute URI; the downloaded image is
            // cached for three minutes (0 h, 3 min, 0 s).
            imageNotification.Source = new UriImageSource
            {
                Uri = new Uri(urlImage),
                CachingEnabled = true,
                CacheValidity = new TimeSpan(0, 3, 0)
            };
            TituloAnuncio.Text = titulo;
            SubTituloAnuncio.Text = subtitulo;
        }
        private async void Button_Clicked(object sender, EventArgs e)
        {
            // The true argument animates the removal.
            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }
    }
}
