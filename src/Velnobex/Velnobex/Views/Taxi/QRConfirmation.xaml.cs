/*
 * Popup that confirms a taxi by its id: on continue it fetches that taxi's info from the server,
 * then either shows a warning alert or opens the trip-in-progress popup with the first result and
 * closes itself.
 */
using System;
using Velnobex.Clases;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QRConfirmation : Rg.Plugins.Popup.Pages.PopupPage
    {
        int IdTaxi;
        public QRConfirmation(int idTaxi)
        {
            InitializeComponent();
            IdTaxi = idTaxi;
        }

        /// <summary>
        /// Blocks repeated taps while the request is in flight; every exit path resets it so the
        /// button works again.
        /// </summary>
        bool ContinueAction = false;
        private async void btnContinuar_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ContinueAction)
                {
                    ContinueAction = true;
                    var info = await Velnobex.Controller.InformacionController.GetTaxiInfo(IdTaxi);
                    // Checks run in order, so the inner result is read only after the outer call
                    // succeeded; an empty list also shows the alert.
                    if (!info.IsSuccess() || !info.Result.IsSuccess() || info.Result.Result == null || info.Result.Result.Count.Equals(0))
                    {
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Ocurrió un error inesperado en el servidor.", Velnobex.Views.Popups.Type.Warning, false));
                            ContinueAction = false;
                            return;
                        }
                    }
                    // Only the first returned item is passed on, and this popup is removed after
                    // the next one is pushed.
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Taxi.TripInProgress(IdTaxi, info.Result.Result[0]));
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
                    ContinueAction = false;
                }
            }
            catch (Exception)
            {
                // Errors are swallowed without a message, but clearing the flag lets the user
                // retry.
                ContinueAction = false;
            }
        }

        private void Cancel_Tapped(object sender, EventArgs e)
        {
        }
    }
}
