/*
 * Popup shown when a scanned QR code did not match the taxi request identified by IdTaxi. It
 * offers three ways forward: reorder the trip through PopUpReorderTrip, continue without the QR,
 * or scan again. Each action has its own boolean flag so repeated taps are ignored, and the flag
 * is cleared on failure, on completion or when the scanner closes. Continuing fetches taxi info
 * first, then calls the continue-without-QR service, and only when both succeed replaces this
 * popup with TripInProgress. Rescanning checks camera permission, opens ScannerPage and validates
 * the result, replacing this popup with QRConfirmation or a new QrRejected.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Interfaces;
using Velnobex.Models;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QrRejected : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Trip identifier passed to every service call and to every next popup; it is 0 when the
        /// constructor gets no argument.
        /// </summary>
        private int IdTaxi;
        private bool IssueAction = false;
        /// <summary>
        /// Set while the scanner is being opened and cleared by ScannerPage_Disappearing, so
        /// closing the scanner allows another attempt.
        /// </summary>
        private bool OpenScanAction = false;
        /// <summary>
        /// Lets only the first scan result be processed while a validation is in progress.
        /// </summary>
        private bool IsScanning = false;
        /// <summary>
        /// Blocks a second continue request while the first is still pending.
        /// </summary>
        private bool ContinueAction = false;

        public QrRejected(int idTaxi = 0)
        {
            InitializeComponent();
            IdTaxi = idTaxi;
        }

        // Metodo para cancelar su solicitud
        private void CancelTrip_Tapped(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PushAsync(new PopUpReorderTrip(IdTaxi));
        }

        // Metodo para continuar el taxi
        private async void btnContinuar_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ContinueAction)
                {
                    ContinueAction = true;
                    // Informacion Taxi
                    var transInfoGralTaxi = await InformacionController.GetTaxiInfo(IdTaxi);
                    // The first record of this list is passed to TripInProgress, so a null or
                    // empty list is treated as a server error, and the flag is reset to allow a
                    // retry.
                    if (!transInfoGralTaxi.IsSuccess() || !transInfoGralTaxi.Result.IsSuccess() || transInfoGralTaxi.Result.Result == null || transInfoGralTaxi.Result.Result.Count.Equals(0))
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error inesperado en el servidor.", Popups.Type.Warning, false));
                        ContinueAction = false;
                        return;
                    }

                    // Runs only after the taxi info has loaded, so the trip is never continued
                    // without data to show.
                    var contTrans = await CoreController.ContinuarTaxiLessQR(IdTaxi);
                    if (!contTrans.IsSuccess() || !contTrans.Result.IsSuccess() || !contTrans.Result.Result)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error inesperado en el servidor.", Popups.Type.Warning, false));
                        ContinueAction = false;
                        return;
                    }

                    // This popup is removed before TripInProgress is pushed, so the rejected
                    // screen does not stay underneath.
                    await PopupNavigation.Instance.RemovePageAsync(this);
                    await PopupNavigation.Instance.PushAsync(new TripInProgress(IdTaxi, transInfoGralTaxi.Result.Result[0]));

                    ContinueAction = false;
                }
            }
            catch (Exception ex)
            {
                // The exception path only logs and resets the flag, with no alert shown to the
                // user.
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "QrRejected", "btnContinuar_Clicked"));
                ContinueAction = false;
            }
        }

        // Metodo para reintentar leer su código
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ScannerPage scannerPage = null;
            // The loader is created before the try block so the catch block can remove it if it
            // was pushed.
            Rg.Plugins.Popup.Pages.PopupPage loader = Methods.Loader();
            try
            {
                if (!OpenScanAction)
                {
                    OpenScanAction = true;

                    var statusPermission = await Methods.RequestAsync_Fixed<Permissions.Camera>();
                    // When permission is not granted, the user can open the app settings, and
                    // scanning is allowed again on the next tap; the device name only changes the
                    // message text.
                    if (statusPermission != PermissionStatus.Granted)
                    {
                        string device = "Android";
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            device = "iPhone";
                        }

                        if (await App.Current.MainPage.DisplayAlert("Esta función requiere acceso a la cámara.", "En la configuración de " + device + ", selecciona Velnobex y activa la cámara.", "Ir a Configuración", "Ahora no"))
                        {
                            DependencyService.Get<IAppSettings>().OpenAppSettings();
                        }
                        OpenScanAction = false;
                        return;
                    }

                    // QR Code
                    scannerPage = new ScannerPage();
                    await PopupNavigation.Instance.PushAsync(scannerPage);

                    // Subscribed so that closing the scanner in any way clears OpenScanAction.
                    scannerPage.Disappearing += ScannerPage_Disappearing;
                    scannerPage.scanResult += async (resultText) =>
                    {
                        if (!IsScanning)
                        {
                            IsScanning = true;

                            // LOADER
                            await PopupNavigation.Instance.PushAsync(loader);

                            // The scanner is removed without awaiting, so validation starts at
                            // once.
                            PopupNavigation.Instance.RemovePageAsync(scannerPage);
                            var transQR = await InformacionController.ValidateCodeQRTaxi(resultText, IdTaxi);
                            if (transQR.IsSuccess() && transQR.Result.IsSuccess())
                            {
                                // This popup is removed on any successful response, and the
                                // returned flag then picks the next popup.
                                await PopupNavigation.Instance.RemovePageAsync(this);
                                // Si entra a la condición, significa que pertenece a la misma solicitud del taxista
                                if (transQR.Result.Result)
                                {
                                    await PopupNavigation.Instance.PushAsync(new QRConfirmation(IdTaxi));
                                }
                                else
                                {
                                    // A new rejected popup for the same taxi is shown when the
                                    // code does not match again.
                                    await PopupNavigation.Instance.PushAsync(new QrRejected(IdTaxi));
                                }
                            }
                            else
                            {
                                // On a service failure this popup stays open, so the user can scan
                                // again.
                                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al validar el código QR, intentalo de nuevo", Popups.Type.Error, false));
                            }

                            IsScanning = false;

                            // LOADER
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                        }

                    };
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "TaxiDriverOnTheWay", "btnScan_Clicked"));
                OpenScanAction = false;
                IsScanning = false;

                // PopUp
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
            }
        }

        // Evento cuando el page scan se cierre
        private void ScannerPage_Disappearing(object sender, EventArgs e)
        {
            OpenScanAction = false;
        }
    }
}
