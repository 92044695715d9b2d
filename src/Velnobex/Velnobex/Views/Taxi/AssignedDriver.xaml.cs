/*
 * Popup page that shows the taxi driver and vehicle assigned to a ride, and lets the user cancel
 * the ride or continue to the driver-on-the-way screen. The constructor stores the ride id and any
 * data it was given, and subscribes to driver status messages. OnAppearing then runs ValidateData,
 * which fills the driver data and pickup coordinates, fetching them by IdTaxi when none were
 * passed in. The continue button and the status message both open TaxiDriverOnTheWay only once the
 * ride status is 3. OnDisappearing removes the subscription and clears the App.Vista marker.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.Services;
using static Velnobex.Services.HubManager;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Type = Velnobex.Views.Popups.Type;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignedDriver : PopupPage
    {
        #region Private Properties
        /// <summary>
        /// Ride details. Null until ValidateData fetches them, unless the caller passed them in.
        /// The status message handler reads its first address from here.
        /// </summary>
        InformacionTaxi InformacionTaxi;
        bool CancelAction, ContinueAction;
        /// <summary>
        /// Pickup coordinates taken from the first address entry in ValidateData. The continue
        /// button passes them to TaxiDriverOnTheWay.
        /// </summary>
        double Latitud, Longitud;
        int IdTaxi;
        /// <summary>
        /// QR code for the ride. It starts as the constructor argument and is overwritten with the
        /// server value when ValidateData fetches the ride.
        /// </summary>
        string CodeQR;
        #endregion

        #region Constructor
        /// <summary>
        /// Passing informacionTaxi skips the server lookup in ValidateData. isTimeline turns the
        /// continue button into a plain close button.
        /// </summary>
        public AssignedDriver(int idTaxi, InformacionTaxi informacionTaxi = null, bool isTimeline = false, string codeQr = "")
        {
            InitializeComponent();
            IdTaxi = idTaxi;
            InformacionTaxi = informacionTaxi;
            CodeQR = codeQr;
            // btnContinuar_Clicked checks for this exact text to decide whether to only close the
            // popup.
            if (isTimeline)
                btnContinuar.Text = "Cerrar";
            // When the server reports status 3 for the driver, the popup moves to the tracking
            // screen by itself, using the service id from the message. The subscription is removed
            // in OnDisappearing.
            MessagingCenter.Subscribe<InfoEstatus>(this, "TaxistaCambioEstatusAsigned", (info) =>
            {
                if (info.id_status.Equals(3))
                {
                    PopupNavigation.Instance.PushAsync(new TaxiDriverOnTheWay(InformacionTaxi.direccion[0].latitud, InformacionTaxi.direccion[0].longitud, info.id_servicio, ""));
                    PopupNavigation.Instance.RemovePageAsync(this);
                }
            });
            ResizeView();
        }
        #endregion

        #region Private Methods
        void ResizeView()
        {
            // MainDisplayInfo.Height is in physical pixels, so only screens at least 2340 pixels
            // tall get the larger frame, fonts and photo. Smaller screens keep the XAML sizes.
            if (DeviceDisplay.MainDisplayInfo.Height >= 2340)
            {
                frameDataUser.HeightRequest = 470;
                frameDataUser.WidthRequest = 280;
                lblModeloTitle.FontSize = 19;
                lblModelo.FontSize = 19;
                lblColor.FontSize = 19;
                lblColorTitle.FontSize = 19;
                lblPlacas.FontSize = 19;
                lblPlacasTitle.FontSize = 19;
                lblRadioBase.FontSize = 19;
                lblRadioTitle.FontSize = 19;
                lblTelefono.FontSize = 19;
                lblTelTitle.FontSize = 19;
                lblNameTaxista.FontSize = 19;

                imgTaxista.WidthRequest = 150;
                imgTaxista.HeightRequest = 150;
            }
        }
        /// <summary>
        /// Fills the labels from the first driver and vehicle of the ride. With no photo path it
        /// shows the bundled taxista.png image; otherwise it builds the photo URL from the API base
        /// URL.
        /// </summary>
        void PrintDataTaxista(Repartidor repartidor, Vehiculo vehiculo)
        {
            lblNameTaxista.Text = repartidor.nombre;
            lblModelo.Text = vehiculo.modelo;
            lblTelefono.Text = repartidor.celular;
            lblPlacas.Text = vehiculo.placas;
            imgTaxista.Source = string.IsNullOrEmpty(repartidor.fotoRepartidor) ? "taxista.png" : APIService.URL + "/" + repartidor.fotoRepartidor;

            // Rating is on a 0–10 scale shown as five stars, one star per two points rounded up.
            // For example, 7 gives 4 full stars and 3 gives 2. Any value outside 1–10 shows all
            // empty stars, and the label always shows the raw number in parentheses.
            switch (repartidor.calificacion)
            {
                case 1:
                    star1.Source = "star_full";
                    star2.Source = "star_empty";
                    star3.Source = "star_empty";
                    star4.Source = "star_empty";
                    star5.Source = "star_empty";
                    lblCalificacion.Text = $"({repartidor.calificacion})";
                    break;
                case 2:
                    star1.Source = "star_full";
                    star2.Source = "star_empty";
                    star3.Source = "star_empty";
                    star4.Source = "star_empty";
                    star5.Source = "star_empty";
                    lblCalificacion.Text = $"({repartidor.calificacion})";
                    break;
                case 3:
                    star1.Source = "star_full";
                    star2.Source = "star_full";
                    star3.Source = "star_empty";
                    star4.Source = "star_empty";
                    star5.Source = "star_empty";
                    lblCalificacion.Text = $"({repartidor.calificacion})";
                    break;
                case 4:
                    star1.Source = "star_full";
                    star2.Source = "star_full";
                    star3.Source = "star_empty";
                    star4.Source = "star_empty";
                    star5.Source = "star_empty";
                    lblCalificacion.Text = $"({repartidor.calificacion})";
                    break;
                case 5:
                    star1.Source = "star_full";
                    star2.Source = "star_full";
                    star3.Source = "star_full";
                    star4.Source = "star_empty";
                    star5.Source = "star_empty";
                    lblCalificacion.Text = $"({repartidor.calificacion})";
                    break;
                case 6:
                    star1.Source = "star_full";
                    star2.Source = "star_full";
                    star3.Source = "star_full";
                    star4.Source = "star_empty";
                    star5.Source = "star_empty";
                    lblCalificacion.Text = $"({repartidor.calificacion})";
                    break;
                case 7:
                    star1.Source = "star_full";
                    star2.Source = "star_full";
                    star3.Source = "star_full";
                    star4.Source = "star_full";
                    star5.Source = "star_empty";
                    lblCalificacion.Text = $"({repartidor.calificacion})";
                    break;
                case 8:
                    star1.Source = "star_full";
                    star2.Source = "star_full";
                    star3.Source = "star_full";
                    star4.Source = "star_full";
                    star5.Source = "star_empty";
                    lblCalificacion.Text = $"({repartidor.calificacion})";
                    break;
                case 9:
                    star1.Source = "star_full";
                    star2.Source = "star_full";
                    star3.Source = "star_full";
                    star4.Source = "star_full";
                    star5.Source = "star_full";
                    lblCalificacion.Text = $"({repartidor.calificacion})";
                    break;
                case 10:
                    star1.Source = "star_full";
                    star2.Source = "star_full";
                    star3.Source = "star_full";
                    star4.Source = "star_full";
                    star5.Source = "star_full";
                    lblCalificacion.Text = $"({repartidor.calificacion})";
                    break;
                default:
                    star1.Source = "star_empty";
                    star2.Source = "star_empty";
                    star3.Source = "star_empty";
                    star4.Source = "star_empty";
                    star5.Source = "star_empty";
                    lblCalificacion.Text = $"({repartidor.calificacion})";
                    break;
            }
        }
        #endregion

        #region Events
        async void btnContinuar_Clicked(object sender, EventArgs e)
        {
            // In timeline mode the button only closes this popup and makes no server call.
            if((sender as Button).Text.Equals("Cerrar"))
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
            else
            {
                // Asks the server for the ride's status history. If the call fails, returns no
                // list or the list is empty, the click does nothing.
                var statusFavor = await InformacionController.GetListEstatusFavor(IdTaxi);
                if (TransactionExtension.IsSuccess(statusFavor) && TransactionExtension.IsSuccess(statusFavor.Result) && statusFavor.Result.Result != null)
                {
                    // The last entry in the history is treated as the current status.
                    var status = statusFavor.Result.Result.LastOrDefault();
                    if (status != null)
                    {
                        // Only status 3 lets the user continue. Any other status shows an error
                        // and stays on this page.
                        if (!status.id_estatus.Equals(3))
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Aún no puedes realizar esta acción, espera a que el taxista inicie su ruta", Type.Error, false));
                            return;
                        }
                        // This popup is not removed here, so it stays on the popup stack under the
                        // tracking screen.
                        await PopupNavigation.Instance.PushAsync(new TaxiDriverOnTheWay(Latitud, Longitud, IdTaxi, CodeQR));
                    }
                }
            }
        }
        async void Cancel_Tapped(object sender, EventArgs e)
        {
            try
            {
                // CancelAction blocks repeat taps while the reason dialog or the cancel request is
                // pending. It is cleared on every exit path: no reason chosen, request finished,
                // or exception.
                if (!CancelAction)
                {
                    CancelAction = true;
                    // A null reason means the user closed the dialog without choosing one, so
                    // nothing is sent.
                    var motivoCancellation = await new CancellationReasonTaxi().ShowDialog();
                    if (motivoCancellation == null)
                    {
                        CancelAction = false;
                        return;
                    }

                    var resultCancel = await CoreController.CancelTaxi(IdTaxi, motivoCancellation);
                    // Both the transport result and the inner result must succeed before the
                    // boolean answer is read. If either fails, no message is shown and only the
                    // flag is reset.
                    if (TransactionExtension.IsSuccess(resultCancel) && TransactionExtension.IsSuccess(resultCancel.Result))
                    {
                        if (resultCancel.Result.Result)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Servicio cancelado correctamente", Type.Success, false));
                            // The popup is closed only after a confirmed cancellation. On failure
                            // the user stays here and can try again.
                            await PopupNavigation.Instance.RemovePageAsync(this);
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al cancelar el servicio", Type.Error, false));
                        }
                    }
                    CancelAction = false;
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, nameof(AssignedDriver), "CancelTapped"));
                CancelAction = false;
            }
        }

        #endregion
        #region Overrides
        protected override void OnAppearing()
        {
            // Sets a global marker naming the screen currently shown; OnDisappearing clears it.
            App.Vista = "TaxistaAsignado";
            // ValidateData is async void and is not awaited, so the page appears before the data
            // arrives.
            ValidateData();
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            // Clears the marker only if it still names this screen, so a value already set by
            // another screen is not wiped out.
            if (App.Vista == "TaxistaAsignado") App.Vista = "";
            MessagingCenter.Unsubscribe<InfoEstatus>(this, "TaxistaCambioEstatusAsigned");
            base.OnDisappearing();
        }
        #endregion
        /// <summary>
        /// Loads the data the page needs. With no ride data it fetches the ride by IdTaxi and keeps
        /// the first record, including its coordinates and QR code. With data passed in, it only
        /// reads the coordinates and keeps the constructor's QR code. Exceptions are logged and not
        /// rethrown.
        /// </summary>
        async void ValidateData()
        {
            try
            {
                if (InformacionTaxi == null)
                {
                    var result = await InformacionController.GetTaxiInfo(IdTaxi);
                    if (TransactionExtension.IsSuccess(result) && TransactionExtension.IsSuccess(result.Result) && result.Result.Result != null)
                    { 
                        // An empty list from the server shows a warning and leaves the labels and
                        // coordinates unset.
                        if (result.Result.Result.Count.Equals(0))
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error inesperado en el servidor.", Type.Warning, false));
                            return;
                        }
                    }
                    // From here on, the first record's first address, driver and vehicle are used.
                    // This indexing assumes each of those lists has at least one entry.
                    var informacion = result.Result.Result[0];
                    Latitud = informacion.direccion[0].latitud;
                    Longitud = informacion.direccion[0].longitud;
                    CodeQR = informacion.qr;


                    InformacionTaxi = new InformacionTaxi();
                    InformacionTaxi = informacion;

                    PrintDataTaxista(informacion.repartidor[0], informacion.vehiculos[0]);
                }
                else
                {
                    Latitud = InformacionTaxi.direccion[0].latitud;
                    Longitud = InformacionTaxi.direccion[0].longitud;

                    PrintDataTaxista(InformacionTaxi.repartidor[0], InformacionTaxi.vehiculos[0]);
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "AssignedDrive", nameof(ValidateData)));
            }
        }
    }
}
