/*
 * Drives sign-in and sign-up with a Google account. A bound command starts the Google client's
 * login, and a one-shot event handler receives the Google user. That user goes either to a server
 * login or to account registration, and a successful registration leads into the same login. Both
 * paths use the Google user's email as the account email and its Id as the account password. A
 * successful login stores the client in AppEnvironment, saves local preferences, registers the
 * device token and opens the home page, while failures end in popup alerts or the remote error
 * log.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.GoogleClient;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Interfaces;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.Views;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Type = Velnobex.Views.Popups.Type;

namespace Velnobex.ViewModels
{
    public class LoginGoogleVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Google client singleton taken from CrossGoogleClient.Current in the constructor; its
        /// OnLogin event, not the return of LoginAsync, carries the signed-in user.
        /// </summary>
        IGoogleClientManager _googleService;
        Command<CreateHelper> _onLoginCommand;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Filled by serializing the plugin's GoogleUser to JSON and reading it back, so properties
        /// are matched by name and any without a matching source property stay null.
        /// </summary>
        public class UserGoogle
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string GivenName { get; set; }
            public string Family { get; set; }
            public string Email { get; set; }
            public string Picture { get; set; }
        }
        public Command<CreateHelper> OnLoginCommand
        {
            get => _onLoginCommand;
            set
            {
                // Raises PropertyChanged only when a different command is assigned, so rebinding
                // the same instance notifies nothing.
                if (Equals(OnLoginCommand, value))
                {
                    return;
                }
                _onLoginCommand = value;
                OnPropertyChanged(nameof(OnLoginCommand));
            }
        }
        
        public LoginGoogleVM()
        {
            _googleService = CrossGoogleClient.Current;
            OnLoginCommand = new Command<CreateHelper>(LoginGoogle);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

		/// <summary>
		/// Runs as the command handler; createHelper.IsLogin picks login or registration once the
		/// Google user arrives, and createHelper also supplies the phone number and reference code
		/// for registration.
		/// </summary>
		async void LoginGoogle(CreateHelper createHelper)
		{
            try
			{
                // A stored access token means an earlier session exists; logging out first makes
                // the client start a fresh sign-in rather than reuse it.
                if (!string.IsNullOrEmpty(_googleService.AccessToken))
				{
                    _googleService.Logout();
                }

                // Declared as null before it is assigned so the lambda can refer to itself and
                // unsubscribe from inside its own body.
                EventHandler<GoogleClientResultEventArgs<Plugin.GoogleClient.Shared.GoogleUser>> userLoginDelegate = null;

                userLoginDelegate = async (object sender, GoogleClientResultEventArgs<Plugin.GoogleClient.Shared.GoogleUser> e) =>
                {
                    switch (e.Status)
                    {
                        case GoogleActionStatus.Completed:
                            
                            // The JSON round trip copies GoogleUser into the local UserGoogle
                            // shape without mapping each field by hand.
                            UserGoogle userGoogle = JsonConvert.DeserializeObject<UserGoogle>(JsonConvert.SerializeObject(e.Data));

                            if (createHelper.IsLogin)
                                LogIn(userGoogle);
                            else
                                CreateAccount(userGoogle, createHelper);

                            break;
                        case GoogleActionStatus.Canceled:
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Operación cancelada. Intente de nuevo.", Type.Error));
                            break;
                        case GoogleActionStatus.Error:
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al descargar usuario. Intente de nuevo.", Type.Error));
                            break;
                    }
                    // Runs after every status, including Canceled and Error, so each command run
                    // leaves no handler attached and a later login cannot trigger an older run's
                    // callback.
                    _googleService.OnLogin -= userLoginDelegate;
                    return;
                };

                _googleService.OnLogin += userLoginDelegate;
                try
                {
                    await _googleService.LoginAsync();
                }
                catch
                {
                    // If LoginAsync throws, the event will not arrive, so the handler is removed
                    // here before the exception is rethrown to the outer catch for logging.
                    _googleService.OnLogin -= userLoginDelegate;
                    throw;
                }
            }
			catch (Exception er)
			{
                await CoreController.SendLogError(Methods.GetInfoDevice(er.Message, "LoginGoogleVM.cs", nameof(LoginGoogle)));
            }
        }

        /// <summary>
        /// Also reached from CreateAccount after a successful registration, so it must work from
        /// the same UserGoogle data with no extra input.
        /// </summary>
        async void LogIn(UserGoogle userGoogle)
        {
            Rg.Plugins.Popup.Pages.PopupPage loader = null;
            try
            {
                // Email and Id become the login credentials, so a missing value stops the flow
                // before any loader or server call.
                if (string.IsNullOrEmpty(userGoogle.Email) || string.IsNullOrEmpty(userGoogle.Id))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema al descargar su información de Google", Type.Error));
                    return;
                }

                loader = Methods.Loader();
                await PopupNavigation.Instance.PushAsync(loader);

                // The device id is sent with the login and, after success, linked to the user id
                // through SetIdFirebase.
                var tokenFirebase = DependencyService.Get<IGetDeviceId>().GetID();
                var parametros = new LogInParametros()
                {
                    correo = userGoogle.Email,
                    contraseña = userGoogle.Id,
                    socketId = HubManager.Instance.SocketConnection.ConnectionId,
                    latitud = string.Empty,
                    longitud = string.Empty,
                    tokenDispositivo = tokenFirebase,
                    AccountType = AccountType.Google
                };

                // On iOS the coordinates are sent as "0"; elsewhere LocationIsNull fills them, and
                // they stay empty strings when no position is available.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    parametros.latitud = 0.ToString();
                    parametros.longitud = 0.ToString();
                }
                else
                    await LocationIsNull(parametros);

                // The server is told to log this account out before logging it in; if that call
                // fails, an alert is shown and the login page is pushed without trying to log in.
                var respuesta = await UsuariosController.LogOut(new UsuarioLogOut() { correo = parametros.correo, contraseña = parametros.contraseña });

                if (!respuesta.IsSuccess())
                {
                    PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error en el servidor, intentálo de nuevo", Type.Error));
                    await Application.Current.MainPage.Navigation.PushAsync(new LoginPage());
                    return;
                }

                // The response has two levels: the outer IsSuccess covers the call itself, and
                // Result.IsSuccess covers the server's answer, and each failure shows its own Log
                // text.
                var loginResponse = await UsuariosController.LoginCliente(parametros, AppEnvironment.IdSocio);

                if (loginResponse.IsSuccess())
                {
                    if (loginResponse.Result.IsSuccess())
                    {
                        var loginCliente = loginResponse.Result.Result;

                        // Overrides the stored photo with the Google picture so the local user
                        // shows it; UpdatePhoto later sends it to the server.
                        loginCliente.MiUsuario.foto = userGoogle.Picture;

                        AppEnvironment.LogInCliente = loginCliente;
                        AppEnvironment.MiUsuario = loginCliente.MiUsuario;

                        Methods.SaveClient(AppEnvironment.MiUsuario);

                        DependencyService.Get<IGetDeviceId>().SetIdFirebase(tokenFirebase, loginCliente.MiUsuario.id_usuario);

                        SavePreferences();

                        // The loader is removed before UpdatePhoto and navigation, so neither of
                        // those runs under it.
                        PopupNavigation.Instance.RemovePageAsync(loader);

                        UpdatePhoto(loginCliente);

                        await Application.Current.MainPage.Navigation.PushAsync(new HomePage());
                    }

                    else
                    {
                        PopupNavigation.Instance.RemovePageAsync(loader);
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(loginResponse.Result.Log, Type.Error));
                    }
                }

                else
                {
                    PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(loginResponse.Log, Type.Error));
                }
            }
            catch (Exception er)
            {
                // The loader is removed only if it was created and is still on the popup stack,
                // since a failure can happen before it is pushed or after it was removed.
                if (loader != null && PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                await CoreController.SendLogError(Methods.GetInfoDevice(er.Message, "LoginGoogleVM.cs", nameof(LogIn)));
            }
        }

        /// <summary>
        /// Sends the account with the Google photo to the server; the other fields are copied from
        /// the login result so the update carries the current values, and any failure is caught
        /// without being logged.
        /// </summary>
        async void UpdatePhoto(LogInCliente loginCliente)
        {
            try
            {
                var account = new ConfiguracionCuentaCliente
                {
                    contraseña = loginCliente.MiUsuario.Usuario.contraseña,
                    fechaNacimiento = loginCliente.MiUsuario.fechaNacimiento,
                    id_usuario = loginCliente.MiUsuario.id_usuario,
                    foto = loginCliente.MiUsuario.foto,
                    celular = loginCliente.MiUsuario.Usuario.celular
                };

                await CoreController.UpdateAccount(account);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Writes the email and password only when nothing is stored yet, so values saved by an
        /// earlier login are kept.
        /// </summary>
        async void SavePreferences()
        {
            try
            {
                if (!Preferences.ContainsKey("email"))
                    Preferences.Set("email", AppEnvironment.MiUsuario.Usuario.correo);

                if (await SecureStorage.GetAsync("pass") == null)
                    await SecureStorage.SetAsync("pass", AppEnvironment.MiUsuario.Usuario.contraseña);
            }
            catch (Exception er)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(er.Message, "LoginGoogleVM.cs", nameof(SavePreferences)));
            }
        }

        /// <summary>
        /// Registers the Google user as a new client and then logs in; an already-registered email
        /// stops with an alert rather than logging in.
        /// </summary>
        async void CreateAccount(UserGoogle userGoogle, CreateHelper createHelper)
        {
            Rg.Plugins.Popup.Pages.PopupPage loader = null;
            try
            {
                if (string.IsNullOrEmpty(userGoogle.Email) || string.IsNullOrEmpty(userGoogle.Id))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema al descargar su información de Google", Type.Error));
                    return;
                }

                loader = Methods.Loader();
                await PopupNavigation.Instance.PushAsync(loader);

                // Names come from splitting Name on spaces, and only when GivenName is non-empty.
                // For example, "Ana Maria Lopez" gives nombre "Ana" and apellidos "Maria", "Ana"
                // alone gives an empty apellidos, and an empty GivenName leaves both empty.
                var nuevoCliente = new NuevoCliente
                {
                    correo = userGoogle.Email,
                    contraseña = userGoogle.Id,
                    nombre = string.IsNullOrEmpty(userGoogle.GivenName) ? string.Empty : userGoogle.Name.Split(' ')[0],
                    apellidos = string.IsNullOrEmpty(userGoogle.GivenName) || userGoogle.Name.Split(' ').Length < 2 ? string.Empty : userGoogle.Name.Split(' ')[1],
                    foto = userGoogle.Picture,
                    celular = createHelper.Celular,
                    codigoVelnobex = createHelper.CodeReference
                };

                // Assigned only on the success branch; the else branch returns, so existsEmail is
                // set wherever it is read.
                bool existsEmail;
                var exists = await UsuariosController.ExistsEmail(nuevoCliente.correo, AppEnvironment.IdSocio);

                if (exists.IsSuccess())
                    existsEmail = exists.Result;

                else
                {
                    PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(exists.Log, Type.Error));
                    return;
                }

                if (!existsEmail)
                {
                    var result = await UsuariosController.Register(nuevoCliente, AppEnvironment.IdSocio);

                    // On full success LogIn is called without being awaited, because it is async
                    // void; it shows its own loader, and the loader of this method is removed just
                    // after.
                    if (result.IsSuccess())
                    {
                        if (!result.Result.IsSuccess())
                        {
                            // A 403 inside a successful response is treated as an account that
                            // already exists; other server refusals show the server's Log in a
                            // toast.
                            if (result.Result.StatusCode == 403)
                                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ya existe una cuenta con esos datos, inicia sesión.", Type.Error));
                            else
                                Methods.Toast(result.Result.Log);
                        }

                        else
                            LogIn(userGoogle);
                    }
                    else await PopupNavigation.Instance.PushAsync(new AlertDialog(result.Log, Type.Error));
                }

                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Tu cuenta de Google ya está registrada.", Type.Error));
                }

                // Reached after registration, an error alert or an existing-email alert; the early
                // return for a failed email check removes the loader itself.
                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
            catch (Exception er)
            {
                if (loader != null && PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                await CoreController.SendLogError(Methods.GetInfoDevice(er.Message, "LoginGoogleVM.cs", nameof(CreateAccount)));
            }
        }

        /// <summary>
        /// Fills the coordinates when a position is available and returns true when none is, in
        /// which case the parameters are left as they were.
        /// </summary>
        async Task<bool> LocationIsNull(LogInParametros parametros)
        {
            var location = await CoordinatesService.GetCurrentPosition();

            if (location is null)
                return true;

            parametros.latitud = location.Latitude.ToString();
            parametros.longitud = location.Longitude.ToString();
            return false;
        }
    }
}
