/*
 * Runs Sign in with Apple, then either logs the user in or registers a new account, depending on
 * the CreateHelper passed to the command. The command handler gets the account from the platform
 * service resolved through DependencyService and fills a missing name with the email. It then
 * passes the name, email and Apple user id to LogIn or CreateAccount. Both steps show a loader
 * popup while calling UsuariosController and report failures in AlertDialog popups, and a
 * successful registration goes straight on to LogIn. A successful login stores the session in
 * AppEnvironment, saves the client and preferences, and pushes HomePage.
 */
using Acr.UserDialogs;
using BarcodeScanner.Mobile;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.ComponentModel;
using System.Net;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Interfaces;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.Views;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Velnobex.Clases.Methods;

namespace Velnobex.ViewModels
{
    public class AppleLoginVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Resolved once in the constructor; it is null when no implementation is registered for
        /// the running platform.
        /// </summary>
        private IAppleSignInService appleSignInService;

        /// <summary>
        /// False both when the service is missing and when it reports itself unavailable, so a
        /// binding can hide the Apple button without its own null check.
        /// </summary>
        public bool IsAppleSignInAvailable => appleSignInService?.IsAvailable ?? false;

        /// <summary>
        /// The parameter chooses between login and registration and carries the referral code that
        /// CreateAccount sends.
        /// </summary>
        public Command<CreateHelper> SignInWithAppleCommand { get; set; }

        public event EventHandler OnSignIn = delegate { };

        public event PropertyChangedEventHandler PropertyChanged;

        public AppleLoginVM()
        {
            appleSignInService = DependencyService.Get<IAppleSignInService>();

            SignInWithAppleCommand = new Command<CreateHelper>(OnAppleSignInRequest);
        }

        /// <summary>
        /// A null account ends the flow with no message. The availability check below uses the
        /// account's own IsAvailable, not the service's.
        /// </summary>
        private async void OnAppleSignInRequest(CreateHelper createHelper)
        {
            var account = await appleSignInService.SignInAsync();
            if (account != null)
            {

                // When the device OS cannot use Apple sign-in, the returned account says so here;
                // the warning ends the flow before any server call.
                if (!account.IsAvailable)
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog("La versión de iOS del dispositivo no es compatible con el inicio de sesión de apple.", Views.Popups.Type.Warning), true);
                    return;
                }

                // With no name returned, the email is used as the name so that CreateAccount's
                // non-empty check can pass. If the email is also null, the name stays empty.
                if (string.IsNullOrEmpty(account.Name) && account.Email != null)
                {
                    account.Name = account.Email;
                }

                // LogIn and CreateAccount are async void, so this handler returns without waiting
                // for them.
                if (createHelper.IsLogin)
                {
                    LogIn(account.Name, account.Email, account.UserId);
                }
                else
                {
                    CreateAccount(account.Name, account.Email, account.UserId, createHelper);
                }
            }
        }

        /// <summary>
        /// Logs in with AccountType.Apple, sending the Apple user id from pass as the password;
        /// nombre is not read. The result is checked on two levels: the outer response's IsSuccess
        /// and its Log, then the inner Result's IsSuccess and its own Log. Latitude and longitude
        /// are sent as "0".
        /// </summary>
        private async void LogIn(string nombre, string email, string pass)
        {
            var loader = Methods.Loader();

            try
            {
                // Checked before the loader is pushed, so this return has no popup to remove.
                if (string.IsNullOrEmpty(pass))
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog("Ocurrió un problema al descargar su información de Apple", Views.Popups.Type.Error), true);
                    return;
                }


                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader, true);


                // The same device token is sent with the login and, on success, linked to the
                // user's id through SetIdFirebase.
                var tokenFirebase = DependencyService.Get<IGetDeviceId>().GetID();
                //PARA VALIDAR SI EL USUARIO YA EXISTE....
                var logInResponse = await UsuariosController.LoginCliente(new LogInParametros
                {
                    correo = string.IsNullOrEmpty(email) ? "" : email,
                    contraseña = pass,
                    socketId = HubManager.Instance.SocketConnection.ConnectionId,
                    tokenDispositivo = tokenFirebase,
                    AccountType = AccountType.Apple,
                    latitud = "0",
                    longitud = "0"
                }, AppEnvironment.IdSocio);

                // Outer level: the call itself. Its Log is shown when it fails.
                if (logInResponse.IsSuccess())
                {
                    if (logInResponse.Result.IsSuccess())
                    {
                        // AppEnvironment.MiUsuario has to be set before SaveClient and
                        // SavePreferences, which read the user from there.
                        var logIn = logInResponse.Result.Result;
                        AppEnvironment.LogInCliente = logIn;
                        AppEnvironment.MiUsuario = logIn.MiUsuario;
                        Methods.SaveClient(AppEnvironment.MiUsuario);
                        DependencyService.Get<IGetDeviceId>().SetIdFirebase(tokenFirebase, logIn.MiUsuario.id_usuario);
                        // SavePreferences is async void and not awaited, so navigation can start
                        // before the stored values are written.
                        SavePreferences();

                        // Loader removal is not awaited, so HomePage is pushed right away.
                        _ = Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                        await Application.Current.MainPage.Navigation.PushAsync(new HomePage());
                    }
                    else
                    {
                        _ = Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog(logInResponse.Result.Log, Views.Popups.Type.Error), true);
                    }
                }
                else
                {
                    _ = Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog(logInResponse.Log, Views.Popups.Type.Error), true);
                }
            }
            catch (Exception ex)
            {
                // Removes the loader, then only logs the error to the server; the user sees no
                // message.
                _ = Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "LoginGoogleVM.cs", "LogIn"));
            }
        }

        /// <summary>
        /// Checks that the email is free, then registers with the Apple user id as password and
        /// CreateHelper.CodeReference as the referral code. If the email is taken, an alert is
        /// shown. A 403 rejection shows an "already exists" alert, any other rejection shows a
        /// toast with the server log, and success calls LogIn with the same values.
        /// </summary>
        private async void CreateAccount(string nombre, string email, string pass, CreateHelper createHelper)
        {
            try
            {
                // Checked before the loader exists, so no popup cleanup is needed on this return.
                if (string.IsNullOrEmpty(nombre) || string.IsNullOrEmpty(email))
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog("Ocurrió un problema al descargar su información de Apple", Views.Popups.Type.Error), true);
                    return;
                }


                var Login = Methods.Loader();

                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(Login, true);

                NuevoCliente nuevoCliente = new NuevoCliente
                {
                    correo = email,
                    contraseña = pass, //password
                    nombre = string.IsNullOrEmpty(nombre) ? string.Empty : nombre,
                    apellidos = "",
                    foto = "",
                    codigoVelnobex = createHelper.CodeReference
                };


                // True when ExistsEmail says the email already has an account; registration runs
                // only when it is false.
                bool flag;

                var emailResponse = await UsuariosController.ExistsEmail(nuevoCliente.correo, AppEnvironment.IdSocio);

                if (emailResponse.IsSuccess())
                {
                    flag = emailResponse.Result;
                }
                else
                {
                    // This early return skips the shared removal at the end, so it removes the
                    // loader itself.
                    _ = Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(Login, true);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog(emailResponse.Log, Views.Popups.Type.Error), true);
                    return;
                }



                if (!flag)
                {
                    var register = await UsuariosController.Register(nuevoCliente, AppEnvironment.IdSocio);
                    if (register.IsSuccess())
                    {
                        if (!register.Result.IsSuccess())
                        {
                            // A 403 from Register is taken to mean the account already exists.
                            if (register.Result.StatusCode == (int)HttpStatusCode.Forbidden)
                            {
                                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog("Ya existe una cuenta con esos datos, inicia sesión.", Views.Popups.Type.Error), true);
                            }
                            else
                            {
                                Toast(register.Result.Log);
                            }
                        }
                        else
                        {
                            // LogIn is async void and not awaited. It pushes its own second loader
                            // while this one is still shown, and the removal below runs right
                            // after.
                            LogIn(nombre, email, pass);
                        }
                    }
                    else
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog(register.Log, Views.Popups.Type.Error), true);
                    }
                }
                else
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog("Tu cuenta de Apple ya está registrada.", Views.Popups.Type.Error), true);
                }
                // Shared loader removal for every outcome of the existence check and the
                // registration.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(Login, true);
            }
            catch (Exception ex)
            {
                // Only logs the error to the server.
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "LoginGoogleVM.cs", "CreateAccount"));
            }
        }

        /// <summary>
        /// Stores login values only when they are absent, so an existing email, password or
        /// AppleUser flag is never overwritten. The password goes to SecureStorage and the rest to
        /// Preferences, all read from AppEnvironment.MiUsuario.Usuario.
        /// </summary>
        private async void SavePreferences()
        {
            try
            {
                if (!Preferences.ContainsKey("email"))
                {
                    Preferences.Set("email", AppEnvironment.MiUsuario.Usuario.correo);
                }

                // SecureStorage.GetAsync returns null for a missing key, and that is the test for
                // whether one is stored.
                if (await SecureStorage.GetAsync("pass") == null)
                {
                    await SecureStorage.SetAsync("pass", AppEnvironment.MiUsuario.Usuario.contraseña);
                }

                if (!Preferences.ContainsKey("AppleUser"))
                {
                    Preferences.Set("AppleUser", true);
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "LoginGoogleVM.cs", "SavePreferences"));
            }
        }
       
    }
}
