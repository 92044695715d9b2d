/*
 * A waiting popup for a taxi request: the constructor stores the request id and subscribes to the
 * "TaxistaAceptado" message, and its string payload is passed on as the QR code. When that message
 * arrives, the popup opens AssignedDriver for the same id and then removes itself. The
 * subscription is dropped when the page disappears.
 */
using System;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchDriver : Rg.Plugins.Popup.Pages.PopupPage
    {
        int IdTaxi;
        public SearchDriver(long idTaxiInserted = 0)
        {
            InitializeComponent();
            // Convert.ToInt32 throws OverflowException for ids outside the int range, so such ids
            // fail construction.
            IdTaxi = Convert.ToInt32(idTaxiInserted);
            
            //Suscribirse para saber si se acepto el servicio del taxi
            MessagingCenter.Subscribe<string>(this, "TaxistaAceptado", (qr) =>
            {
                TaxiAceptedAction(qr);
            });
            
        }
        
        //Cuando se acepto el servicio
        private async void TaxiAceptedAction(string qr)
        {
            try
            {
                await PopupNavigation.Instance.PushAsync(new AssignedDriver(IdTaxi, isTimeline:false, codeQr: qr));
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
            catch (Exception e)
            {
                // Because the method is async void, no caller could catch an error here, so it is
                // reported with the page and method names.
                Methods.GetInfoDevice(e.Message, "SearchDriver", "TaxiAceptedAction");
            }
        }

        protected override void OnAppearing()
        {
            // Records this page as the current view in the shared App.Vista.
            App.Vista = "SearchDriver";
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            //Eliminar la suscripcion cuando se sale de la pagina
            MessagingCenter.Unsubscribe<string>(this, "TaxistaAceptado");
            base.OnDisappearing();
        }
    }
}
