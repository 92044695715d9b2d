/*
 * Opens the cart popup on tap when the shared App.carritoButtonData reads "Ir al carrito", sending
 * guests to PopUpInvitado instead and blocking repeated taps.
 */
using System;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Views.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarritoButton : ContentView
    {
        public bool action = false;
        /// <summary>
        /// Re-entry guard: false while a popup is being pushed, so extra taps return at once;
        /// restored on every exit.
        /// </summary>
        bool buttonAction = true;
        /// <summary>
        /// Reused across taps; its cart is downloaded after every push, on iOS too.
        /// </summary>
        public ShoppingCarV2 shoppingCarV2 = new ShoppingCarV2();
        public CarritoButton()
        {

            InitializeComponent();
            BindingContext = App.carritoButtonData;

        }

        private async void OpenCarrito()
        {
            try
            {
                if (!buttonAction)
                    return;

                buttonAction = false;

                if (AppEnvironment.UserInvitado)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                    buttonAction = true;
                    return;
                }




                if (Device.RuntimePlatform == Device.iOS)
                {
                    await PopupNavigation.Instance.PushAsync(new ShoppingCarV2(), true);
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(shoppingCarV2, true);
                }

                shoppingCarV2.VM.DownloadCarrito();
                shoppingCarV2.checkConnection();
                buttonAction = true;
            }
            catch (Exception err)
            {
                // Errors only reach debug output; the guard is released so taps work again.
                System.Diagnostics.Debug.WriteLine(err);
                buttonAction = true;
            }
        }

        private void ButtonAction(object sender, EventArgs e)
        {
            if (App.carritoButtonData.ButtonText == "Ir al carrito")
            {
                // Async void and not awaited: the next line runs once OpenCarrito hits its first
                // pending await, usually before the push finishes.
                OpenCarrito();
                shoppingCarV2.actionClick = false;
            }
        }



    }
}
