/*
 * Keeps one SignalR connection to the server's hub and turns the hub's events into app actions.
 * The singleton's constructor builds the connection, starts it with retries, registers handlers
 * for named server events and restarts the connection when it closes. Once connected, a repeating
 * four-second timer sends the session token and shows or removes a no-connection popup based on
 * the connection state. Most events go to pages through MessagingCenter on the main thread,
 * filtered by the page name in App.Vista. Logout events clear the stored session and return the
 * app to the login page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LiteDB;
using Microsoft.AspNetCore.SignalR.Client;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Views;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Velnobex.Services
{
    public class HubManager
    {
        /// <summary>
        /// Created on first access to the class, and the constructor starts connecting, so reading
        /// Instance is what opens the socket.
        /// </summary>
        public static HubManager Instance { get; } = new HubManager();
        

        /// <summary>
        /// Callers can read State or invoke hub methods on it directly, but it is null until
        /// Connect has built it.
        /// </summary>
        public HubConnection SocketConnection;
        
        /// <summary>
        /// Reason codes that can arrive with LogOutUser; each one selects the alert text shown
        /// after logout.
        /// </summary>
        const string DISABLED_CLIENT = "DISABLED_CLIENT";
        const string DISABLED_DELIVERY = "DISABLED_DELIVERY";

        /// <summary>
        /// Connect is async void and is not awaited, so the constructor returns before the
        /// connection is up. This catch sees only errors thrown before Connect's first await.
        /// </summary>
        private HubManager()
        {
            try
            {
                Connect();
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Build must run before StartConnection. Handlers are registered only after the first
        /// StartConnection returns, and the Closed handler restarts the same connection object each
        /// time it drops.
        /// </summary>
        async void Connect()
        {
            try
            {
                SocketConnection = new HubConnectionBuilder()
                    .WithUrl($"{APIService.URL}/ToogleHub")
                    .Build();
                
                await StartConnection();
                SocketEvents();
                
                SocketConnection.Closed += async (error) =>
                {
                    await StartConnection();
                };
            }
            catch (Exception ex)
            {
                // Retries the start after any error above; on this path SocketEvents may not have
                // run, so the handlers may not be registered.
                await StartConnection();
                var m = ex.Message;
            }
        }

        /// <summary>
        /// Retries every three seconds, by recursion rather than a loop, until StartAsync leaves
        /// the state Connected. An InvalidOperationException, which StartAsync raises when the
        /// connection is not Disconnected, ends the retries without another attempt.
        /// </summary>
        public async Task StartConnection()
        {
            try
            {
                await SocketConnection.StartAsync();
                if (SocketConnection.State == HubConnectionState.Connected)
                {
                    // Each successful start schedules its own four-second timer through Ping.
                    Ping();
                }
                else
                {
                    await Task.Delay(3000);
                    await StartConnection();
                }
            }
            catch (InvalidOperationException)
            {
                
            }
            catch (Exception ex)
            {
                await Task.Delay(3000);
                var m = ex.Message;
                await StartConnection();
            }
        }

        /// <summary>
        /// The Ping call is not awaited, so the returned state is the one at the moment of the
        /// call, not the outcome of this ping. The token argument is null when no client is logged
        /// in.
        /// </summary>
        public HubConnectionState ValidatePing()
        {
            SocketConnection.InvokeAsync("Ping", AppEnvironment.LogInCliente?.MiSesion.Token.ToString());
            return SocketConnection.State;
        }

        void Ping()
        {
            // Returning true keeps the timer repeating, and every path in the callback returns
            // true, so the timer never stops once started.
            Device.StartTimer(TimeSpan.FromSeconds(4), () =>
            {
                try
                {
                    // While logged out or offline, the tick skips both the ping and the popup
                    // update, but the timer keeps firing.
                    if (AppEnvironment.LogInCliente == null)
                    {
                        return true;
                    }
                        
                    if (Connectivity.NetworkAccess == NetworkAccess.None)
                    {
                        return true;
                    }
                    
                    // Not awaited, so errors from sending the ping do not reach the catch below.
                    SocketConnection.InvokeAsync("Ping", AppEnvironment.LogInCliente.MiSesion.Token.ToString());

                    // The Connecting and Reconnecting states leave the popup as it is.
                    if (SocketConnection.State == HubConnectionState.Disconnected)
                    {
                        ShowPageNoConnection();
                    }
                    else if (SocketConnection.State == HubConnectionState.Connected)
                    {
                        HidePageNoConnection();
                    }
                }
                catch (Exception e)
                {
                    var m = e.Message;
                }
                
                return true;
            });
        }

        /// <summary>
        /// Removes the first PopUpActualizacion found on the popup stack, whatever view type it was
        /// created with.
        /// </summary>
        private async void HidePageNoConnection()
        {
            var popup = PopupNavigation.Instance.PopupStack.ToList().Find(x => x.GetType() == typeof(PopUpActualizacion));
                
            if (popup != null)
            {
                await PopupNavigation.Instance.RemovePageAsync(popup);
            }
        }

        /// <summary>
        /// Pushes a NO_CONEXION popup only when no PopUpActualizacion is already shown, so repeated
        /// ticks while disconnected do not stack popups.
        /// </summary>
        private async void ShowPageNoConnection()
        {
            var popup = PopupNavigation.Instance.PopupStack.ToList().Find(x => x.GetType() == typeof(PopUpActualizacion));
            
            if (popup == null)
            {
                var poup = new PopUpActualizacion(PopUpActualizacion.ViewType.NO_CONEXION);
                await PopupNavigation.Instance.PushAsync(poup);
            }
        }
        
        public void SocketEvents()
        {
            SocketConnection.On("LogOut", () =>
            {
                LogOut("Se ha iniciado sesión en otro dispositivo");
            });
            
            SocketConnection.On<string>("LogOutUser", (reason) =>
            {
                string message = null;

                // A null or unrecognised reason leaves message null, so LogOut still runs but
                // shows no alert.
                switch(reason)
                {
                    case DISABLED_CLIENT:
                        message = "Se ha deshabilitado tu usuario";
                        break;

                    case DISABLED_DELIVERY:
                        message = "Se ha deshabilitado la Delivery";
                        break;
                }

                LogOut(message);
            });

            SocketConnection.On("DisabledDelivery", () =>
            {
                LogOut("Se ha deshabilitado tu usuario");
            });
            
            // The general "mensaje" notice goes out on every Chats event, while a list refresh
            // goes only to the page named in App.Vista.
            SocketConnection.On("Chats", () =>
            {
                var mensaje = "Mensaje Recibido";
                Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send(mensaje, "mensaje"); });

                if (App.Vista.Equals("ChatList"))
                {
                    Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send(mensaje, "RefreshListChats"); });
                }

                if (App.Vista.Equals("Home"))
                {
                    Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send(mensaje, "RefreshListHome"); });
                }
            });

            SocketConnection.On("Pedidos", () =>
            {
                string status = "El pedido cambio de estatus";

                if (App.Vista.Equals("Timeline"))
                {
                    Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send(status, "status"); });
                }
            });

            SocketConnection.On<string>("TaxiServicioAceptado", (codeQR) =>
            {
                // Empty codes are ignored. Otherwise the code itself is sent as the message
                // sender, and only when SearchDriver is the current page.
                if (string.IsNullOrEmpty(codeQR)) return;
                
                var mensaje = codeQR;
                    
                if (App.Vista.Equals("SearchDriver"))
                {
                    Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send(mensaje, "TaxistaAceptado"); });
                }
            });
            
            SocketConnection.On<long>("TaxiServicioPosicion", (idServicio) =>
            {
                if (App.Vista.Equals("TaxiPosicion"))
                {
                    // The long id is cast to object, so only subscribers registered for sender
                    // type object receive it.
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send((object)idServicio, "TaxistaPosicion"));
                }
            });
            
            // Each page has its own message key. App.Vista can equal at most one of the three
            // names, so one update reaches at most one page.
            SocketConnection.On<InfoEstatus>("TaxiServicioEstatus", (info) =>
            {
                if (info == null) return;

                if (App.Vista.Equals("TimeLineTaxi"))
                {
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(info, "TaxistaCambioEstatusTL"));
                }
                
                if (App.Vista.Equals("TripInProgress"))
                {
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(info, "TaxistaCambioEstatusMAp"));
                }

                if (App.Vista.Equals("TaxistaAsignado"))
                {
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(info, "TaxistaCambioEstatusAsigned"));
                }
            });

            // Unlike the other handlers, this one forwards the update with no page check and no
            // null check.
            SocketConnection.On<InfoEstatus>("ServicioEstatus", (info) =>
            {
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(info, "UpdateStatusService"));
            });
        }
        
        /// <summary>
        /// Returns early while the login page is showing or when no user is set. Because MiUsuario
        /// is cleared synchronously below, a second logout event that arrives later returns here.
        /// </summary>
        protected async void LogOut(string message)
        {
            if (App.Vista.Equals("login")) return;
            if (AppEnvironment.MiUsuario == null) return;
                
            AppEnvironment.LogInCliente = null;
            AppEnvironment.MiUsuario = null;
                    
            // Empties both local collections so that no products or branches from the previous
            // session remain.
            ProductoDAO.Instance.Collection.Delete(Query.All());
            SucursalCarritoDAO.Instance.Collection.Delete(Query.All());
                    
            try
            {
                var login = new LoginPage();

                // Exceptions thrown inside this main-thread lambda are not caught by the
                // surrounding try, which covers only creating the page and queuing the work.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The login page is pushed first, so removing every other page leaves it as
                    // the only page on the stack.
                    await App.Current.MainPage.Navigation.PushAsync(login);
                    foreach (var page in App.Current.MainPage.Navigation.NavigationStack.ToList())
                    {
                        if (page != login)
                        {
                            try
                            {
                                App.Current.MainPage.Navigation.RemovePage(page);
                            }
                            catch (Exception)
                            {
                                                
                            }
                        }
                    }

                    await PopupNavigation.Instance.TryPopAllAsync();

                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        var popupAlerta = new AlertDialog(message, Velnobex.Views.Popups.Type.Warning, false);
                        await PopupNavigation.Instance.PushAsync(popupAlerta);
                    }
                    
                    // The saved email and password are removed last, after the alert has been
                    // pushed.
                    Preferences.Remove("email");
                    SecureStorage.Remove("pass");
                });
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, this.GetType().Name, "SocketsEvent"));
            }
        }

        /// <summary>
        /// Payload deserialized from the TaxiServicioEstatus and ServicioEstatus events.
        /// </summary>
        public class InfoEstatus
        {
            public int id_servicio { get; set; }
            
            public int id_status { get; set; }
        }
    }
}
