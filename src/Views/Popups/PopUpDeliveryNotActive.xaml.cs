/*
 * Shows a popup saying the app is not currently operating, and its button fetches contact entries
 * from InformacionController and opens the phone dialer with the first entry's number.
 */
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Velnobex.Controller;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpDeliveryNotActive : PopupPage
    {
        public PopUpDeliveryNotActive()
        {
            InitializeComponent();
            msgContact.Text = "Esta aplicación no se encuentra actualmente en funcionamiento. Contáctate con nosotros para más información.";
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            string number;
            try
            {
                var result = await InformacionController.GetContactosSocio();
                // The first entry's prefijo and numero are joined into one dial string, and any
                // failure, including an empty list, makes the handler return without dialing.
                number = result.Result.Result[0].prefijo + result.Result.Result[0].numero;
            }
            catch (Exception)
            {
                return;
            }
            await Call(number);
        }

        public async Task Call(string number)
        {
            try
            {
                // Errors from opening the dialer, such as on devices without phone support, are
                // swallowed.
                PhoneDialer.Open(number);
            }
            catch (Exception ex)
            {

            }
        }
    }
}
