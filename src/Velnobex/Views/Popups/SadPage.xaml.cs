/*
 * Popup page that tells the user a business category has no businesses in their area, built from
 * the category text passed in, and removes itself with animation when closed.
 */
using System;
using FFImageLoading;
using Velnobex.Helpers;
using Velnobex.Models;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SadPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        string giro;
        public SadPage(string giro)
        {
            this.giro = giro;
            InitializeComponent();

            // Must run after InitializeComponent, which creates lblMessage from the XAML; the \n
            // splits the message over two lines.
            lblMessage.Text = "La categoría " + giro + " no tiene\n negocios en tu zona.";
        }

        private async void Close_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        void SetNameCategoria(int id_girocomercial)
        {
           
        }
    }
}
