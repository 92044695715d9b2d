/*
 * Handles sign-up, login and leaving the account-creation page. Login checks connectivity and
 * shows a loader popup. It logs the account out, then calls the login endpoint with the device
 * token and the hub connection id. On success it stores the returned user in AppEnvironment, saves
 * the stored credentials and the client, and opens the home page. Registration calls the register
 * endpoint and, on success, passes the new email and password to the view model's login command.
 * The privacy and terms taps open a URL from Links, each falling back to the other's id.
 */
using Rg.Plugins.Popup.Services;
using System;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Helpers;
using Velnobex.Interfaces;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.Views.Password;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views
{
    public partial class CreateAccountV2 : ContentPage
    {

        /// <summary>
        /// Async void, so callers cannot await it; exceptions raised inside the try are only
        /// logged.
        /// </summary>
        async void LogIn(string correo, string contraseña)
        {
            // Checked before the loader exists, so the offline path has no popup to remove.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                await PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog("No tienes conexión a internet, verifica tu conexión", Views.Popups.Type.Error), true);
                return;
            }
            // Created outside the try so the removal after the catch runs both on success and
            // after a logged exception.
            var loader = Clases.Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader, true);

                // The same token is later tied to the user id through SetIdFirebase once login
                // succeeds.
                string tokenFireBase = DependencyService.Get<IGetDeviceId>().GetID();
                LogInParametros parametros = new LogInParametros
                {
                    correo = correo,
                    contraseña = contraseña,
                    socketId = HubManager.Instance.SocketConnection.ConnectionId,
                    tokenDispositivo = tokenFireBase,
                    AccountType = AccountType.Velnobex,
                    longitud = "0",
                    latitud = "0"
                };

                // Runs before LoginCliente with the same credentials, and its result is not
                // inspected; if it throws, login is skipped and the catch runs.
                await Controller.UsuariosController.LogOut(new UsuarioLogOut
                {
                  correo = correo,
                 contraseña = contraseña
                });

                var response = await Controller.UsuariosController.LoginCliente(parametros, AppEnvironment.IdSocio);
                // Success is checked at two levels: an outer failure shows response.Log, and an
                // inner failure shows response.Result.Log unless the status code is 23.
                if (response.IsSuccess())
                {
                    if (response.Result.IsSuccess())
                    {
                        var result = response.Result.Result;

                        AppEnvironment.LogInCliente = result;
                        AppEnvironment.MiUsuario = result.MiUsuario;

                        // The openpay id is saved only when the server returned one.
                        if (AppEnvironment.MiUsuario.openpayId != null)
                        {
                            Singleton.SingletonClass.getInstance.SaveIDOP(AppEnvironment.MiUsuario.openpayId);
                        }

                        // Copies registroManual from MiUsuario onto its nested Usuario object.
                        AppEnvironment.MiUsuario.Usuario.registroManual = AppEnvironment.MiUsuario.registroManual;

                        AppEnvironment.LogInCliente.MisTarjetas = result.MisTarjetas;

                        DependencyService.Get<IGetDeviceId>().SetIdFirebase(tokenFireBase, result.MiUsuario.id_usuario);

                        // SavePreferences is async void, so Home can be pushed before the email
                        // and password are written.
                        SavePreferences();
                        Clases.Methods.SaveClient(AppEnvironment.MiUsuario);
                        await Navigation.PushAsync(new Redesign.Home());
                    }
                    else
                    {
                        if (response.Result.StatusCode == 23)
                        {
                            // Uses the text in the entry fields, not the correo and contraseña
                            // parameters passed to LogIn.
                            await Navigation.PushAsync(new CodeSecurityV2(entryCorreo.Text, entrycontraseña.Text));
                        }
                        else
                            await PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog(response.Result.Log, Views.Popups.Type.Error), true);
                    }
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog(response.Log, Views.Popups.Type.Error), true);
                }

            }
            catch (Exception e)
            {
                // The user sees no message here; the loader is still removed below.
                await CoreController.SendLogError(Clases.Methods.GetInfoDevice(e.Message, "LoginPage.xaml.cs", "Login"));
            }
            await PopupNavigation.Instance.RemovePageAsync(loader, true);
        }

        /// <summary>
        /// Writes the email and password only when no value is stored yet, so a later login with
        /// another account keeps the first account's values.
        /// </summary>
        async void SavePreferences()
        {
            try
            {
                if (!Preferences.ContainsKey("email"))
                {
                    Preferences.Set("email", AppEnvironment.MiUsuario.Usuario.correo);
                }
                if (await SecureStorage.GetAsync("pass") == null)
                {
                    await SecureStorage.SetAsync("pass", AppEnvironment.MiUsuario.Usuario.contraseña);
                }
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(Clases.Methods.GetInfoDevice(e.Message, "LoginPage.xaml.cs", "SavePreferences"));
            }
        }

        async void CreateAccountAsync(NuevoCliente cliente)
        {
            var loader = Clases.Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader, true);
                var response = await Controller.UsuariosController.Register(cliente, AppEnvironment.IdSocio);
                if (response.IsSuccess())
                {
                    if (response.Result.IsSuccess())
                    {
                        // Login then goes through the view model's command with the same
                        // credentials just registered.
                        vm.OnLoginVelnobexCommand.Execute((cliente.correo, cliente.contraseña));
                    }
                    else
                    {
                        // Only the inner failure is shown; an outer failure shows nothing before
                        // the loader is removed.
                        Clases.Methods.Toast(response.Result.Log);
                    }
                }
            }
            catch (Exception e)
            {
                // The logging task is discarded rather than awaited.
                _ = CoreController.SendLogError(Clases.Methods.GetInfoDevice(e.Message, "CreateAccountV2.xaml.cs", "CreateAccountAsync"));
            }
            await PopupNavigation.Instance.RemovePageAsync(loader, true);
        }

         async void Cancel_Tapped(object sender, EventArgs e)
        {
            // Pushing LoginPage before removing this page leaves LoginPage on the stack in this
            // page's place.
            await Navigation.PushAsync(new LoginPage());
            Navigation.RemovePage(this);
        }

        void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // Only right swipes on iOS remove the page; no LoginPage is pushed here.
            if (e.Direction == SwipeDirection.Right && Device.RuntimePlatform == "iOS")
            {
                Navigation.RemovePage(this);
            }
        }

        async void TapGestureRecognizer_Tapped_Privacidad(object sender, EventArgs e)
        {
            try
            {
                // Privacy prefers link id 6 and falls back to id 5. If Links is null or has
                // neither id, nothing opens.
                var privacidad =
                        Links?.Find(x => x.id_link == 6) ??
                        Links?.Find(x => x.id_link == 5);
                if (privacidad != null)
                {
                    await Utils.OpenBrowser(privacidad.link);
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Clases.Methods.GetInfoDevice(ex.Message, "CreateAccount.xaml.cs", "TapGestureRecognizer_Tapped_Privacidad"));
            }
        }
        async void TapGestureRecognizer_Tapped_Terminos(object sender, EventArgs e)
        {
            try
            {
                // Terms uses the reverse order: id 5 first, then id 6.
                var terminos =
                Links?.Find(x => x.id_link == 5) ??
                Links?.Find(x => x.id_link == 6);
                if (terminos != null)
                {
                    await Utils.OpenBrowser(terminos.link);
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Clases.Methods.GetInfoDevice(ex.Message, "CreateAccount.xaml.cs", "TapGestureRecognizer_Tapped_Terminos"));
            }
        }

        protected override bool OnBackButtonPressed()
        {
            Back();
            // Back runs without being awaited, and the method returns the negation of the base
            // result.
            return !base.OnBackButtonPressed();
        }

        public async void Back()
        {
            await Navigation.PushAsync(new LoginPage());
            Navigation.RemovePage(this);
        }
    }
}
