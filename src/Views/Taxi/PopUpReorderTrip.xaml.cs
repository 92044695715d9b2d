/*
 * Popup offering two actions on an existing taxi service whose id comes from the constructor.
 * Confirming calls CoreController.CancelReOrderTaxi; a nonzero id in the reply leads to a rebuilt
 * navigation stack topped by a fresh Home page, with a SearchDriver popup for the new id, while
 * any failure shows an error alert and goes home. Cancelling calls CoreController.CancelTaxi with
 * a fixed reason, reports the outcome in an alert and goes home. Each handler has its own busy
 * flag, which is set before its request and reset only when an exception is caught.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Views.Popups;
using Velnobex.Views.Redesign;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpReorderTrip : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Busy flags: because they are set before the first await and never cleared on success,
        /// each action runs at most once per popup unless an exception resets its flag.
        /// </summary>
        private bool CancelAction { get; set; }
        private bool ContinueAction { get; set; }
        private int IdTaxi { get; set; }

        public PopUpReorderTrip(int idTaxi)
        {
            InitializeComponent();
            IdTaxi = idTaxi;
        }

        private async void btnConfirm_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ContinueAction)
                {
                    ContinueAction = true;
                    var response = await CoreController.CancelReOrderTaxi(IdTaxi);
                    if (response.IsSuccess() && response.Result.IsSuccess())
                    {
                        // A result of 0 is treated as a failed reorder; any other value is used as
                        // the id of the new service.
                        if (!response.Result.Result.Equals(0L))
                        {
                            var idTaxi = response.Result.Result;
                            // Both pages are built before the main-thread block so the loop below
                            // can keep them by reference comparison.
                            Home homePage = new Home();
                            SearchDriver searchDriver = new SearchDriver(idTaxi);
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Application.Current.MainPage.Navigation.PushAsync(homePage);
                                // ToList takes a copy of the stack so that pages can be removed
                                // while looping over it.
                                foreach (var p in Application.Current.MainPage.Navigation.NavigationStack.ToList())
                                {
                                    if (p != homePage && p != searchDriver)
                                    {
                                        // A failure to remove one page is ignored, so the
                                        // remaining pages are still removed.
                                        try
                                        {
                                            Application.Current.MainPage.Navigation.RemovePage(p);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                                // Closes every open popup, this one included, then waits 500 ms
                                // before the SearchDriver popup is pushed with animation.
                                await PopupNavigation.Instance.TryPopAllAsync();
                                await System.Threading.Tasks.Task.Delay(500);
                                await PopupNavigation.Instance.PushAsync(searchDriver, true);
                            });
                        }
                        else
                        {
                            // Both failure branches show the same error alert before going home.
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al reordenar el servicio, configurelo de nuevo", Velnobex.Views.Popups.Type.Error, false), true);
                            Methods.GotoHome();
                        }

                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al reordenar el servicio, configurelo de nuevo", Velnobex.Views.Popups.Type.Error, false), true);
                        Methods.GotoHome();
                    }
                }

            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PopUpReorder", "btnConfirm_Clicked"));
                // Clearing the flag lets a later tap send the request again.
                ContinueAction = false;
            }
        }


        private async void Cancel_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!CancelAction)
                {
                    CancelAction = true;
                    // The reply carries a bool: true means the cancellation succeeded, false is
                    // reported as an error.
                    var response = await CoreController.CancelTaxi(IdTaxi, "Error en el código QR");
                    if (response.IsSuccess() && response.Result.IsSuccess())
                    {
                        if (response.Result.Result)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Servicio cancelado correctamente", Velnobex.Views.Popups.Type.Success, false), true);
                            Methods.GotoHome();
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al cancelar el servicio", Velnobex.Views.Popups.Type.Error, false), true);
                            Methods.GotoHome();
                        }
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al cancelar el servicio", Velnobex.Views.Popups.Type.Error, false), true);
                        Methods.GotoHome();
                    }
                }
            }
            catch (Exception ex)
            {
                // Clearing the flag lets a later tap try the cancellation again.
                CancelAction = false;
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PopUpReorderTtip", "Cancel_Tapped"));
            }
        }
    }
}
