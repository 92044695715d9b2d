/*
 * Signs a user in or up with Facebook and then with the app's server. OnLoginCommand runs
 * LoginAsync, which closes any Facebook session, logs in through CrossFacebookClient and on
 * success hands off to LoadData. LoadData reads the profile into a NuevoCliente and chooses LogIn
 * or CreateAccount by the IsLogin flag, and a successful registration also ends in LogIn. LogIn
 * ends the server session, gathers the device token, socket id and coordinates, and calls the
 * login endpoint. On success it stores the user in AppEnvironment, preferences and secure storage,
 * then opens HomePage. The chained methods are async void, so no caller awaits them and each
 * catches its own exceptions.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Plugin.FacebookClient;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using Velnobex.Models;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Xamarin.Essentials;
using Velnobex.Interfaces;
using Velnobex.Services;
using Plugin.Geolocator.Abstractions;
using System.Diagnostics;
using Velnobex.Views.Popups;

namespace Velnobex.ViewModels
{
    public class LoginFacebookVM : INotifyPropertyChanged
    {
        private string[] permisions = new string[] { "email", "public_profile" };

        private FacebookProfile profile;
        private Command<CreateHelper> onLoginCommand;
        private Command onLogoutCommand;
        private bool isLoggedIn;

        public FacebookProfile Profile
        {
            get => profile;
            set
            {
                if (object.Equals(profile, value))
                    return;
                profile = value;
                OnPropertyChanged();
            }
        }
        public Command<CreateHelper> OnLoginCommand
        {
            get => onLoginCommand;
            set
            {
                if (object.Equals(OnLoginCommand, value))
                    return;
                onLoginCommand = value;
                OnPropertyChanged();
            }
        }
        public Command OnLogoutCommand
        {
            get => onLogoutCommand;
            set
            {
                if (object.Equals(onLogoutCommand, value))
                    return;
                onLogoutCommand = value;
                OnPropertyChanged();
            }
        }
        public bool IsLoggedIn
        {
            get => isLoggedIn;
            set
            {
                if (isLoggedIn == value)
                    return;
                isLoggedIn = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public LoginFacebookVM()
        {
            // Login takes a CreateHelper whose IsLogin, CodeReference and Celular values are
            // passed on to LoadData. Logout only acts when the Facebook client reports a logged-in
            // session, so running it with no session does nothing.
            OnLoginCommand = new Command<CreateHelper>(LoginAsync);
            OnLogoutCommand = new Command(() =>
            {
                if (CrossFacebookClient.Current.IsLoggedIn)
                {
                    CrossFacebookClient.Current.Logout();
                    this.IsLoggedIn = false;
                }
            });
        }

        public async void LoginAsync(CreateHelper createHelper)
        {
            try
            {
                // Runs the logout command first, so an open Facebook session is closed before the
                // new login is requested.
                OnLogoutCommand.Execute(null);
                var response = await CrossFacebookClient.Current.LoginAsync(permisions, FacebookPermissionType.Read);

                // Completed marks the view model logged in and continues in LoadData, which is not
                // awaited. Unauthorized and Error show the message Facebook returned, and any
                // other status is ignored.
                switch (response.Status)
                {
                    case FacebookActionStatus.Completed:
                        IsLoggedIn = true;
                        LoadData(createHelper.IsLogin, createHelper.CodeReference, createHelper.Celular);
                        break;
                    case FacebookActionStatus.Unauthorized:
                        await Application.Current.MainPage.DisplayAlert("Unauthorized", response.Message, "Ok");
                        break;
                    case FacebookActionStatus.Error:
                        await Application.Current.MainPage.DisplayAlert("Error", response.Message, "Ok");
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Failures are only reported through SendLogError with the file and method name,
                // and the user sees nothing.
                await Controller.CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "LoginFacebookVM.cs", "LoginAsync"));
            }
        }
        public async void LoadData(bool IsLoggin, string codeReference, string celular)
        {
            try
            {
                // The result's Data is parsed as JSON. A field Facebook did not return gives a
                // null token, so ToString on it throws and the error is logged instead.
                var response = await CrossFacebookClient.Current.RequestUserDataAsync(new string[] { "id", "name", "email", "picture", "cover", "friends" }, new string[0], FacebookPermissionType.Read);
                var data = JObject.Parse(response.Data);

                string email = data["email"].ToString();
                string id = data["id"].ToString();
                string name = data["name"].ToString();
                string imgLink = $"{data["picture"]["data"]["url"]}";

                // The Facebook user id serves as the account password. The name is split on
                // spaces: "Ana María López" gives nombre Ana and apellidos María, while a one-word
                // name leaves apellidos empty.
                var cliente = new NuevoCliente
                {
                    correo = data["email"].ToString(),
                    contraseña = data["id"].ToString(),
                    nombre = string.IsNullOrEmpty(data["name"].ToString()) ? string.Empty : data["name"].ToString().Split(' ')[0],
                    apellidos = data["name"].ToString().Split(' ').Length < 2 ? string.Empty : data["name"].ToString().Split(' ')[1],
                    foto = $"{data["picture"]["data"]["url"]}",
                    codigoVelnobex = codeReference,
                };
                // IsLoggin picks the path: true signs in an existing account and false registers
                // first. Neither call is awaited.
                if (IsLoggin)
                    LogIn(cliente);
                else
                    CreateAccount(cliente);
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Clases.Methods.GetInfoDevice(ex.Message, "LoginFacebookVM.cs", "LoadData"));
            }
        }

        private async void LogIn(NuevoCliente nuevoCliente)
        {
            // The loader is created outside the try so that the catch can remove it if it is still
            // shown.
            var loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader);
                // The device token is read once and used both in the login request and, after
                // success, to link it to the user id.
                var tokenFirebase = DependencyService.Get<IGetDeviceId>().GetID();
                LogInParametros logInParametros = new LogInParametros
                {
                    correo = nuevoCliente.correo,
                    contraseña = nuevoCliente.contraseña,
                    socketId = HubManager.Instance.SocketConnection.ConnectionId,
                    latitud = string.Empty,
                    longitud = string.Empty,
                    tokenDispositivo = tokenFirebase,
                    AccountType = AccountType.Facebook
                };
                // Ends any existing server session for these credentials before logging in. A
                // failed logout only shows an alert, and login still goes ahead.
                await LogOut(nuevoCliente.correo, nuevoCliente.contraseña);
                // On iOS the coordinates are sent as "0". Elsewhere they are filled from the
                // current position when one is found, and stay empty strings otherwise.
                if (Device.RuntimePlatform == "iOS")
                {
                    logInParametros.latitud = "0";
                    logInParametros.longitud = "0";
                }
                else
                {
                    await LocationIsNull(logInParametros);
                }
                // The response nests two results: the outer one reports the request itself and the
                // inner one the login outcome. Each failure shows its own Log text.
                Transaction<Transaction<LogInCliente>> response = await UsuariosController.LoginCliente(logInParametros, AppEnvironment.IdSocio);
                if (response.IsSuccess())
                {
                    var parameter = response.Result;

                    if (parameter.IsSuccess())
                    {
                        var loginCliente = parameter.Result;

                        // The Facebook picture replaces the server's photo before the user is
                        // stored, and UpdatePhoto below sends it back to the server.
                        loginCliente.MiUsuario.foto = nuevoCliente.foto;
                        AppEnvironment.LogInCliente = loginCliente;
                        AppEnvironment.MiUsuario = loginCliente.MiUsuario;
                        Methods.SaveClient(AppEnvironment.MiUsuario);
                        DependencyService.Get<IGetDeviceId>().SetIdFirebase(tokenFirebase, loginCliente.MiUsuario.id_usuario);
                        SavePreferences();
                        // The loader removal is not awaited, so navigation to HomePage can begin
                        // while the popup is closing.
                        PopupNavigation.Instance.RemovePageAsync(loader);
                        UpdatePhoto(loginCliente);
                        await Application.Current.MainPage.Navigation.PushAsync(new Views.HomePage());
                    }
                    else
                    {
                        PopupNavigation.Instance.RemovePageAsync(loader);
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(response.Result.Log, Views.Popups.Type.Error, false));
                    }
                }
                else
                {
                    PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(response.Log, Views.Popups.Type.Error, false));
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "LoginFacebookVM.cs", "LogIn"));
                // The success path may already have removed the loader, so it is removed here only
                // if it is still on the popup stack.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }

        private async void UpdatePhoto(LogInCliente loginCliente)
        {
            try
            {
                // The update resends the stored password, the birth date without its time part,
                // the id and the phone, together with the new photo. A failure is only written to
                // debug output.
                var account = new ConfiguracionCuentaCliente
                {
                    contraseña = loginCliente.MiUsuario.Usuario.contraseña,
                    fechaNacimiento = loginCliente.MiUsuario.fechaNacimiento.Date,
                    id_usuario = loginCliente.MiUsuario.id_usuario,
                    foto = loginCliente.MiUsuario.foto,
                    celular = loginCliente.MiUsuario.Usuario.celular
                };
                await Controller.CoreController.UpdateAccount(account);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        private async void SavePreferences()
        {
            try
            {
                // Values from an earlier login are kept: the email is written only when no email
                // key exists, and the password only when secure storage holds none.
                if (!Preferences.ContainsKey("email"))
                    Preferences.Set("email", AppEnvironment.MiUsuario.Usuario.correo);
                if (await SecureStorage.GetAsync("pass") == null)
                    await SecureStorage.SetAsync("pass", AppEnvironment.MiUsuario.Usuario.contraseña);
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "LoginFacebookVM.cs", "LogIn"));
            }
        }

        private async void CreateAccount(NuevoCliente nuevoCliente)
        {
            try
            {
                var loader = Methods.Loader();
                await PopupNavigation.Instance.PushAsync(loader);
                bool exitsEmail;
                // If the email check itself fails, the loader is closed and the method returns
                // without telling the user.
                Transaction<bool> responseEmail = await UsuariosController.ExistsEmail(nuevoCliente.correo, AppEnvironment.IdSocio);
                if (responseEmail.IsSuccess())
                {
                    exitsEmail = responseEmail.Result;
                }
                else
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    return;
                }
                if (!exitsEmail)
                {
                    Transaction<Transaction<bool>> response = await UsuariosController.Register(nuevoCliente, AppEnvironment.IdSocio);
                    if (response.IsSuccess())
                    {
                        if (!response.Result.IsSuccess())
                        {
                            // Status 403 from registration is treated as an existing account and
                            // gets an alert. Other registration failures show the server's Log as
                            // a toast.
                            if (response.Result.StatusCode == 403)
                                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ya existe una cuenta con esos datos, inicia sesión.", Views.Popups.Type.Error, false), true);
                            else
                                Methods.Toast(response.Result.Log);
                        }
                        else
                        {
                            // LogIn is not awaited and opens its own loader, so this method's
                            // loader is removed below while login continues.
                            LogIn(nuevoCliente);
                        }
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(response.Log, Views.Popups.Type.Error, false), true);
                    }
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Tu cuenta de Facebook ya está registrada.", Views.Popups.Type.Error, false), true);
                }
                // All outcomes after a successful email check close the loader here.
                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "LoginFacebookVM.cs", "CreateAccount"));
            }
        }

        private async Task LogOut(string correo, string contraseña)
        {
            // The server logout is sent with the same email and Facebook-id password used for
            // login.
            var logOut = new UsuarioLogOut { correo = correo, contraseña = contraseña };
            var response = await Controller.UsuariosController.LogOut(logOut);
            if (!response.IsSuccess())
            {
                await PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog("Ocurrió un error en el servidor, intentálo de nuevo", Views.Popups.Type.Error, false));                
            }
        }
        /// <summary>
        /// Returns true and leaves the parameters untouched when no position is available.
        /// Otherwise it writes latitude and longitude as strings and returns false.
        /// </summary>
        private async Task<bool> LocationIsNull( LogInParametros parametros)
        {
            Debug.WriteLine("Comienza localizacion");
            var position = await CoordinatesService.GetCurrentPosition();
            Debug.WriteLine("Termina localizacion");
            if (position is null)
            {
                return true;
            }
            parametros.latitud = position.Latitude.ToString();
            parametros.longitud = position.Longitude.ToString();
            return false;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters above pass
        /// nothing.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
