/*
 * Popup page that binds a HorarioScursalVM built from the given Sucursal, closes on a tap outside
 * it, and closes when its button is clicked.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Velnobex.Models;
using Velnobex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HorarioSucursal : PopupPage 
    {
        Sucursal sucursal;
        public HorarioSucursal(Sucursal sucursal)
        {
            this.sucursal = sucursal;
            InitializeComponent();
            BindingContext = new HorarioScursalVM(this.sucursal);
            CloseWhenBackgroundIsClicked = true;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Takes this popup off the popup navigation stack, which is the same result as a
            // background tap.
            PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
