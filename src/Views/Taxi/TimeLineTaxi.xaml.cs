/*
 * Shows a taxi service's timeline as a popup page. The view model loads it from the id given to
 * the constructor, and it reloads whenever a "TaxistaCambioEstatusTL" message arrives. Tapping an
 * active timeline entry fetches the taxi list again, finds the service that matches the entry, and
 * opens a follow-up popup chosen by the entry's status. For one status that means scanning a QR
 * code, which is then checked with the server. A chat tap loads the service's chat and opens it,
 * and when child pages close, App.Vista is set back to this page's name. Boolean flags stop
 * repeated taps from starting the same action twice.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Interfaces;
using Velnobex.Models;
using Velnobex.ViewModels;
using Velnobex.ViewModels.Taxi;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Essentials;
using Velnobex.Services;
using static Velnobex.Services.HubManager;
using System.Threading.Tasks;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeLineTaxi : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Set as the BindingContext. LoadTimeline is called on it with a service id at creation,
        /// on each status message and after the chat page closes.
        /// </summary>
        private TimeLineTaxiViewModel _ViewModel;
        private ICommand backCommand;
        private ICommand actionTimelineCommand;
        /// <summary>
        /// Set on the first Back and never cleared, so a second tap cannot try to remove the page
        /// twice.
        /// </summary>
        private bool BackAction;
        /// <summary>
        /// Guard for ActionTimeline. It is cleared on every exit path, including the catch, so a
        /// failure does not lock out later taps.
        /// </summary>
        private bool TimelineAction;
        /// <summary>
        /// True while the scanner is open or the permission request is running.
        /// ScannerPage_Disappearing clears it when the scanner closes.
        /// </summary>
        private bool OpenScanAction;
        /// <summary>
        /// Guards the scan callback so that only one scanned result is validated at a time.
        /// </summary>
        private bool IsScanning;
        private bool OpenChatAction;
        /// <summary>
        /// Constructor id. It is used to reload the timeline after chat, to look up the chat, and
        /// as the argument for the QR confirmation and rejection pages.
        /// </summary>
        int IdTaxi;
        /// <summary>
        /// The setter raises OnPropertyChanged only when a different command instance is assigned.
        /// </summary>
        public ICommand BackCommand
        {
            get { return backCommand; }
            set
            {
                if (this.BackCommand != value)
                {
                    backCommand = value;
                    OnPropertyChanged("BackCommand");
                }

            }
        }

        public ICommand ActionTimelineCommand
        {
            get { return actionTimelineCommand; }
            set
            {
                if (this.ActionTimelineCommand != value)
                {
                    actionTimelineCommand = value;
                    OnPropertyChanged("ActionTimelineCommand");
                }

            }
        }

        /// <summary>
        /// The message subscription made here is removed in OnDisappearing. Without that, a closed
        /// page would keep reloading its view model.
        /// </summary>
        public TimeLineTaxi(int idTaxi)
        {
            InitializeComponent();
            IdTaxi = idTaxi;
            this.BackCommand = new Xamarin.Forms.Command(Back);
            this.ActionTimelineCommand = new Xamarin.Forms.Command(ActionTimeline);
            this.BindingContext = _ViewModel = new TimeLineTaxiViewModel();
            _ViewModel.LoadTimeline(idTaxi);
            MessagingCenter.Subscribe<InfoEstatus>(this, "TaxistaCambioEstatusTL", TaxistaCambioEstatus);
        }

        /// <summary>
        /// Reloads using the service id carried by the message, not the constructor id, so the
        /// timeline follows the service named in the status change.
        /// </summary>
        private void TaxistaCambioEstatus(InfoEstatus info)
        {
            _ViewModel.LoadTimeline(info.id_servicio);
        }

        private async void Back(object obj)
        {
            if (BackAction == false)
            {
                BackAction = true;
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        private async void ActionTimeline(object obj)
        {
            try
            {
                if (TimelineAction == false)
                {
                    TimelineAction = true;
                    // A parameter that is not an EstatusTimeline skips the whole action, and the
                    // flag is cleared further down.
                    if (obj is EstatusTimeline infoTaxi)
                    {
                        if (!infoTaxi.Activo)
                        {
                            TimelineAction = false;
                            return;
                        }

                        // The result is a nested transaction, so both the outer call and the inner
                        // payload must report success before the list is read.
                        Transaction<Transaction<List<InformacionTaxi>>> transInfoTaxi = await InformacionController.GetTaxis(1);

                        if (!transInfoTaxi.IsSuccess() || !transInfoTaxi.Result.IsSuccess())
                        {
                            await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Ocurrió un error inesperado en el servidor.", Popups.Type.Warning, false));
                            TimelineAction = false;
                            return;
                        }

                        // Finds the service matching the tapped entry. A missing match is handled
                        // like a server error.
                        InformacionTaxi item = transInfoTaxi.Result.Result.Find(i => i.id == infoTaxi.idServicio);

                        if (item == null)
                        {
                            await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Ocurrió un error inesperado en el servidor.", Popups.Type.Warning, false));
                            TimelineAction = false;
                            return;
                        }

                        // Statuses 2, 3, 5 and 6 each open a different flow, and any other status
                        // does nothing. For example, status 3 opens the on-the-way page centered
                        // on the first address's coordinates.
                        switch (infoTaxi.idEstatus)
                        {
                            case 2:
                                AssignedDriver dataDriverPage = new AssignedDriver(item.id, item, true, "");
                                await PopupNavigation.Instance.PushAsync(dataDriverPage);
                                // The handler is attached after the push completes. When the child
                                // page closes, it restores App.Vista to this page's name.
                                dataDriverPage.Disappearing += DataDriverPage_Disappearing;
                                break;
                            case 3:
                                TaxiDriverOnTheWay driverInProgressPage = new TaxiDriverOnTheWay(item.direccion[0].latitud, item.direccion[0].longitud, item.id, item.qr);
                                await PopupNavigation.Instance.PushAsync(driverInProgressPage);
                                driverInProgressPage.Disappearing += DataDriverPage_Disappearing;
                                break;
                            case 5:
                                // ValidateQR is async void and not awaited, so TimelineAction
                                // resets right away. Repeated scans are instead held off by
                                // OpenScanAction.
                                ValidateQR(item.qr, item.id);
                                break;
                            case 6:
                                TripInProgress tripInProgressPage = new TripInProgress(item.id, item);
                                await PopupNavigation.Instance.PushAsync(tripInProgressPage);
                                tripInProgressPage.Disappearing += DataDriverPage_Disappearing;
                                break;
                        }
                    }
                    TimelineAction = false;
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "TimeLineTaxi", "ActionTimeline"));
                TimelineAction = false;
            }
        }

        private void DataDriverPage_Disappearing(object sender, EventArgs e)
        {
            // Shared by every child page opened from the timeline, so closing any of them marks
            // this page as the current view again.
            App.Vista = "TimeLineTaxi";
        }

        private async void ValidateQR(string qr, int idTaxi)
        {
            Rg.Plugins.Popup.Pages.PopupPage loader = null;
            try
            {
                // The loader is created before the guard check and captured by the scan callback,
                // which pushes and removes it around validation.
                loader = Methods.Loader();

                if (OpenScanAction == false)
                {
                    OpenScanAction = true;
                    var camera = await Methods.RequestAsync_Fixed<Permissions.Camera>();
                    if (camera != PermissionStatus.Granted)
                    {
                        // The settings hint names the platform: "iPhone" on iOS and "Android"
                        // otherwise.
                        string strText = "Android";
                        if (Device.RuntimePlatform == "iOS")
                            strText = "iPhone";
                        // Accepting the alert opens the app's system settings. Either choice
                        // clears the flag so the user can try again.
                        if (await Application.Current.MainPage.DisplayAlert("Esta función requiere acceso a la cámara.", "En la configuración de " + strText + ", selecciona Velnobex y activa la cámara.", "Ir a Configuración", "Ahora no"))
                            DependencyService.Get<IAppSettings>().OpenAppSettings();

                        OpenScanAction = false;
                        return;
                    }

                    ScannerPage scannerPage = new ScannerPage();
                    await PopupNavigation.Instance.PushAsync(scannerPage);
                    scannerPage.Disappearing += ScannerPage_Disappearing;

                    // The callback runs once per scan result. IsScanning makes results that arrive
                    // while one is being validated get ignored.
                    scannerPage.scanResult += async (resultText) =>
                    {
                        if (IsScanning == false)
                        {
                            IsScanning = true;
                            PopupNavigation.Instance.RemovePageAsync(scannerPage);
                            await PopupNavigation.Instance.PushAsync(loader);
                            // Validates the scanned text against the service id passed in, which
                            // ActionTimeline takes from the matched taxi item.
                            var transCodeIsValid = await InformacionController.ValidateCodeQRTaxi(resultText, idTaxi);

                            if (transCodeIsValid.IsSuccess() && transCodeIsValid.Result.IsSuccess())
                            {
                                // On a successful round trip, this timeline is removed before the
                                // outcome page is pushed. The boolean result then picks
                                // confirmation (true) or rejection (false).
                                await PopupNavigation.Instance.RemovePageAsync(this);
                                if (transCodeIsValid.Result.Result)
                                {
                                    await PopupNavigation.Instance.PushAsync(new QRConfirmation(IdTaxi));
                                }
                                else
                                {
                                    await PopupNavigation.Instance.PushAsync(new QrRejected(IdTaxi));
                                }
                            }
                            else
                            {
                                // On a failed request, only an error alert is shown and the
                                // timeline stays open, so the user can scan again.
                                await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Ocurrió un error al validar el código QR, intentalo de nuevo", Popups.Type.Error, false));
                            }
                            // Both branches reach this point, so the flag is cleared and the
                            // loader closed whatever the outcome.
                            IsScanning = false;
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                        }

                    };
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "TimeLineTaxi", "ValidateQR"));
                OpenScanAction = false;
            }
        }

        private void ScannerPage_Disappearing(object sender, EventArgs e)
        {
            OpenScanAction = false;
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
        }

        /// <summary>
        /// OpenChatAction is cleared both here after the push and in ChatPage_Disappearing. A null
        /// chat from GetChatTaxi just clears it with nothing opened.
        /// </summary>
        private async void OpenChat_Tapped(object sender, EventArgs e)
        {
            if (OpenChatAction == false)
            {
                OpenChatAction = true;

                ViewCellChat viewCellChat = await GetChatTaxi();

                if (viewCellChat != null)
                {
                    Views.Chat.Chat chat = new Views.Chat.Chat(viewCellChat, false);
                    chat.Disappearing += ChatPage_Disappearing;
                    await PopupNavigation.Instance.PushAsync(chat);
                }
                OpenChatAction = false;
            }
        }

        private void ChatPage_Disappearing(object sender, EventArgs e)
        {
            try
            {
                App.Vista = "TimeLineTaxi";
                // Reloads with the constructor id so the timeline reflects anything that changed
                // while the chat was open.
                _ViewModel.LoadTimeline(IdTaxi);
                OpenChatAction = false;
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "TimeLineTaxi", "ChatPage_Disappearing"));
            }

        }

        /// <summary>
        /// Shows a loader, fetches the chat for IdTaxi and maps it into a ViewCellChat. It returns
        /// null on a failed request, an empty result, missing or empty members, or an exception. An
        /// alert is shown in every case except an empty result or an exception.
        /// </summary>
        private async Task<ViewCellChat> GetChatTaxi()
        {
            var loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader);
                ViewCellChat viewChat = null;
                var transaction = await InformacionController.GetChatTaxi(IdTaxi);
                if (transaction.IsSuccess() && transaction.Result.IsSuccess())
                {
                    ChatInfo result = transaction.Result.Result;
                    if (result != null)
                    {
                        // The creation date is cast to DateTime and converted to local time. The
                        // title is built from the service id, for example id_servicio 42 gives
                        // "Taxi 42".
                        viewChat = new ViewCellChat
                        {
                            id_chat = result.ID,
                            ultimoMensaje = result.ultimoMensaje,
                            mensajesNuevos = result.mensajesNuevos,
                            fechaCreacion = ((DateTime)result.fechaCreacion).ToLocalTime(),
                            id_pedido = result.id_pedido,
                            activo = result.activo,
                            id_servicio = result.id_servicio,
                            id_tipo_servicio = result.id_tipo_servicio,
                            TituloChat = string.Format("Taxi {0}", result.id_servicio)
                        };

                        if (result.Integrantes == null)
                        {
                            PopupNavigation.Instance.RemovePageAsync(loader);
                            await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Se produjo un error al descargar chats, contacte a soporte", Popups.Type.Error, false));
                            return null;
                        }
                        else if (result.Integrantes.Count > 0)
                        {
                            viewChat.integrantes = result.Integrantes;

                            foreach (var i in viewChat.integrantes)
                            {
                                // Both "Administrador Negocio" and "Administrador" write to admin,
                                // so the later one in the list wins. Other user types stay only in
                                // integrantes.
                                switch (i.tipoUsuario)
                                {
                                    case "Administrador Negocio":
                                        viewChat.admin = i;
                                        break;
                                    case "Repartidor":
                                        viewChat.repartidor = i;
                                        break;
                                    case "Administrador":
                                        viewChat.admin = i;
                                        break;
                                }

                                // Turns each member's photo path into a full URL, for example
                                // "img/a.png" becomes APIService.URL + "/img/a.png".
                                i.foto = APIService.URL + "/" + i.foto;
                            }

                            PopupNavigation.Instance.RemovePageAsync(loader);
                            return viewChat;
                        }
                        else
                        {
                            PopupNavigation.Instance.RemovePageAsync(loader);
                            await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Se produjo un error al descargar chats, contacte a soporte", Popups.Type.Error, false));
                            return null;
                        }
                    }
                }
                else
                {
                    PopupNavigation.Instance.RemovePageAsync(loader);
                    PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Se produjo un error al descargar chats, contacte a soporte", Popups.Type.Error, false));
                    return null;

                }
            }
            catch (Exception ex) { CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "TimeLineTaxi", "GetChatTaxi")); }
            // Reached after an exception or when the inner result is null. The loader is closed
            // and null is returned without an alert.
            PopupNavigation.Instance.RemovePageAsync(loader);
            return null;
        }

        protected override void OnAppearing()
        {
            // Marks this page as the current view each time it appears, including when it shows
            // again after a child page closes.
            App.Vista = "TimeLineTaxi";
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<InfoEstatus>(this, "TaxistaCambioEstatusTL");
            base.OnDisappearing();
        }
    }
}
