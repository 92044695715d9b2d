/*
 * Shows a popup timeline of a service's status and lets the user open that service's chat. The
 * constructor stores the service id and type, loads the status through the view model, and starts
 * listening both for network changes and for "UpdateStatusService" messages, each of which reloads
 * the status. Network events switch between the main content and a no-internet panel. Tapping the
 * chat fetches chat data for the service type under a loader popup, builds a ViewCellChat from it
 * and pushes the Chat page. OnAppearing re-attaches the network handler, and OnDisappearing
 * detaches it along with the status subscription.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Velnobex.Controller;
using Velnobex.Clases;
using Velnobex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velnobex.ViewModels.Favors;
using Velnobex.Services;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Pages;
using Velnobex.Views.Chat;
using Velnobex.ViewModels;
using static Velnobex.Services.HubManager;
using Newtonsoft.Json;

namespace Velnobex.Views.Favors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeLineFavors : PopupPage
    {
        /// <summary>
        /// Raises the change notification only when a different command is assigned, so bindings
        /// refresh only on a real change.
        /// </summary>
        public ICommand BackCommand { get { return backCommand; } set { if (object.Equals(backCommand, value)) return; backCommand = value; OnPropertyChanged("BackCommand"); } }
        private ICommand backCommand;
        public ICommand ShakeCommand { get { return shakeCommand; } set { if (object.Equals(shakeCommand, value)) return; shakeCommand = value; OnPropertyChanged("ShakeCommand"); } }
        private ICommand shakeCommand;
        private NetworkService NetworkService;
        private TimeLineFavorsViewModel _ViewModel;
        /// <summary>
        /// Tap guards: BackAction is set once and never cleared because the page is being removed,
        /// while OpenChatAction is cleared after each chat attempt.
        /// </summary>
        bool BackAction, OpenChatAction;
        /// <summary>
        /// The service type picks the chat endpoint and the chat title: 2 uses GetChatEnvio and the
        /// title "Envío", and 3 uses GetChatFavor and the title "Favor".
        /// </summary>
        int TipoServicio, IdServicio;
        public TimeLineFavors(int idServicio, int tipoServicio)
        {
            InitializeComponent();
            TipoServicio = tipoServicio;
            IdServicio = idServicio;
            BackCommand = new Command(Back);
            // The view model becomes the binding context before the first status load, so the
            // bound views show what it loads.
            BindingContext = _ViewModel = new TimeLineFavorsViewModel();
            _ViewModel.GetInfoEstatus(idServicio, tipoServicio);
            NetworkService = NetworkService.Instance;
            // OnAppearing removes this handler and then adds it again, so it stays attached only
            // once even though it is also added here.
            NetworkService.NetworkListenerEvent += new NetworkService.NetworkListener(NetworkService_NetworkListenerEvent);
            UpdateStatusServiceListener();
        }

        private async void UpdateStatusServiceListener()
        {
            try
            {
                // The message payload is ignored, and each message reloads the status with the
                // stored id and type. Subscribing with this page as the subscriber lets
                // OnDisappearing unsubscribe with the same key.
                MessagingCenter.Subscribe<InfoEstatus>(this, "UpdateStatusService", (info) =>
                {
                    _ViewModel.GetInfoEstatus(IdServicio, TipoServicio);
                });
            }
            catch (Exception e)
            {
                await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("No se pudo actualizar el estatus del servicio.", Popups.Type.Error), true);
            }
        }

        private void NetworkService_NetworkListenerEvent()
        {
            // Any access level other than full Internet, such as constrained or local access, is
            // treated as offline.
            if (NetworkService.NetworkStatus != NetworkAccess.Internet)
            {
                ContentMain.IsVisible = false;
                NoInternet.IsVisible = true;
            }
            else
            {
                ContentMain.IsVisible = true;
                NoInternet.IsVisible = false;
            }
        }

        private void TryConnection_Clicked(object sender, EventArgs e)
        {
            if (NetworkService.NetworkStatus != NetworkAccess.Internet)
            {
                // The shake only plays while still offline. When the connection is back, the
                // network listener has already swapped the panels, so nothing happens here.
                ShakeCommand.Execute(null);
            }
        }

        private void Back(object obj)
        {
            if (!BackAction)
            {
                BackAction = true;
                // The removal is not awaited, and the flag stops a second tap from removing the
                // page twice.
                PopupNavigation.Instance.RemovePageAsync(this, true);
            }
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
        }

        private async void OpenChat_Tapped(object sender, EventArgs e)
        {
            if (!OpenChatAction)
            {
                OpenChatAction = true;
                // A null result means an error alert has already been shown or no chat came back,
                // so nothing is pushed.
                var chat = await GetChatFavor();
                if (chat != null)
                    await PopupNavigation.Instance.PushAsync(new Chat.Chat(chat, false), true);
                OpenChatAction = false;
            }
        }

        private async Task<ViewCellChat> GetChatFavor()
        {
            // The loader stays on screen for the whole fetch, and every exit path, including the
            // catch, removes it before returning or showing an alert.
            var loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader, true);
                ViewCellChat item = null;
                Transaction<Transaction<ChatInfo>> getInfo = null;
                if (TipoServicio.Equals(2))
                {
                    getInfo = await InformacionController.GetChatEnvio(IdServicio);
                }
                else if (TipoServicio.Equals(3))
                {
                    getInfo = await InformacionController.GetChatFavor(IdServicio);
                }
                // Both the outer transport result and the inner API result must report success
                // before the chat data is read.
                if (getInfo.IsSuccess() && getInfo.Result.IsSuccess())
                {
                    var chat = getInfo.Result.Result;
                    if (chat != null)
                    {
                        item = new ViewCellChat
                        {
                            id_chat = chat.ID,
                            ultimoMensaje = chat.ultimoMensaje,
                            mensajesNuevos = chat.mensajesNuevos,
                            fechaCreacion = chat.fechaCreacion.Value.ToLocalTime(),
                            id_pedido = chat.id_pedido,
                            activo = chat.activo,
                            id_servicio = chat.id_servicio,
                            id_tipo_servicio = chat.id_tipo_servicio,
                            TituloChat = TipoServicio.Equals(2) ? $"Envío {chat.id_servicio}" : $"Favor {chat.id_servicio}"
                        };
                        if (chat.Integrantes != null)
                        {
                            if (chat.Integrantes.Count > 0)
                            {
                                item.integrantes = chat.Integrantes;
                                foreach (var integrante in item.integrantes)
                                {
                                    // Both admin roles go into item.admin, so if both appear, the
                                    // later one in the list wins. Other user types only get their
                                    // photo path rewritten.
                                    switch (integrante.tipoUsuario)
                                    {
                                        case "Administrador Negocio":
                                            item.admin = integrante;
                                            break;
                                        case "Repartidor":
                                            item.repartidor = integrante;
                                            break;
                                        case "Administrador":
                                            item.admin = integrante;
                                            break;
                                    }
                                    // Turns the relative photo path into a full URL. For example,
                                    // "img/a.png" becomes APIService.URL + "/img/a.png".
                                    integrante.foto = APIService.URL + "/" + integrante.foto;
                                }
                                // A chat item is returned only when it has at least one member. A
                                // null or empty member list is reported as an error.
                                PopupNavigation.Instance.RemovePageAsync(loader, true);
                                return item;
                            }
                            else
                            {
                                PopupNavigation.Instance.RemovePageAsync(loader, true);
                                await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Se produjo un error al descargar chats, contacte a soporte", Popups.Type.Error), true);
                                return null;
                            }
                        }
                        else
                        {
                            PopupNavigation.Instance.RemovePageAsync(loader, true);
                            await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Se produjo un error al descargar chats, contacte a soporte", Popups.Type.Error), true);
                            return null;
                        }
                    }
                }
                else
                {
                    PopupNavigation.Instance.RemovePageAsync(loader, true);
                    await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Se produjo un error al descargar chats, contacte a soporte", Popups.Type.Error), true);
                    return null;
                }
            }
            catch (Exception e)
            {
                PopupNavigation.Instance.RemovePageAsync(loader, true);
                await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Se produjo un error al descargar chats, contacte a soporte", Popups.Type.Error), true);
                return null;
            }
            // Reached when both results succeed but the chat is null. The loader is closed and
            // null is returned without an alert.
            PopupNavigation.Instance.RemovePageAsync(loader, true);
            return null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing before adding keeps a single handler attached across repeated appearances,
            // and removing a handler that is not attached has no effect.
            NetworkService.NetworkListenerEvent -= new NetworkService.NetworkListener(NetworkService_NetworkListenerEvent);
            NetworkService.NetworkListenerEvent += new NetworkService.NetworkListener(NetworkService_NetworkListenerEvent);
        }

        protected override void OnDisappearing()
        {
            // Drops the status subscription so messages no longer reload this page. OnAppearing
            // does not subscribe it again.
            MessagingCenter.Unsubscribe<InfoEstatus>(this, "UpdateStatusService");
            NetworkService.NetworkListenerEvent -= new NetworkService.NetworkListener(NetworkService_NetworkListenerEvent);
            base.OnDisappearing();
        }
    }
}
