/*
 * Starts the app from stored credentials. On construction it reads the saved email and the secure
 * password. If there is no network it shows the connection-error page. Otherwise it checks the
 * installed version with the server, logs out any previous session and logs in again, then fills
 * AppEnvironment and moves to Home. If credentials are missing or any step fails, it moves to
 * LoginPage instead. The navigatedToLogin flag is set by LogOut and checked by LogIn, so the two
 * routines never navigate twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.DAO;
using Velnobex.Interfaces;
using Velnobex.Models;
using Velnobex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashScreen : ContentPage
    {
        /// <summary>
        /// Credentials restored from Preferences and SecureStorage; they are reused by LogIn.
        /// </summary>
        private string email;
        private string pass;
        private bool ValidVersion;
        /// <summary>
        /// Set by LogOut when it has already replaced the page with LoginPage; LogIn then stops
        /// before sending a login request.
        /// </summary>
        private bool navigatedToLogin;
        public SplashScreen()
        {
            InitializeComponent();
            // LoadPreferences is async void, so the constructor returns at its first await and the
            // rest of the start-up runs later without being awaited.
            LoadPreferences();
        }

        private async void LoadConfiguracion()
        {
            try
            {
                Task<Transaction<Transaction<List<Socio>>>> socioInfo = null;
                if (AppEnvironment.SocioInfo == null)
                {
                    socioInfo = Controller.InformacionController.GetSocio();
                }
                var configuraciones = await Controller.InformacionController.GetConfiguracionesApp();
                if (configuraciones.IsSuccess() && configuraciones.Result.IsSuccess())
                {
                    var colores = configuraciones.Result.Result[0].listaColores;
                    var greenVelnobex = colores.Find(c => c.id_tipo_color_app == 1).color;
                    var blueVelnobex = colores.Find(c => c.id_tipo_color_app == 2).color;
                    Application.Current.Resources["GreenVelnobex"] = Color.FromHex(greenVelnobex);
                    Application.Current.Resources["NavyBlueVelnobex"] = Color.FromHex(blueVelnobex);
                    var exist = ConfiguracionesAppDAO.Instance.Collection.FindOne(x => x.ID == AppEnvironment.IdSocio);
                    if (exist == null)
                    {
                        ConfiguracionesAppDAO.Instance.Collection.Insert(configuraciones.Result.Result);
                    }
                    else
                    {
                        ConfiguracionesAppDAO.Instance.Collection.Update(configuraciones.Result.Result);
                    }
                    var lista = ConfiguracionesAppDAO.Instance.Collection.FindAll().ToList();
                }
                if (socioInfo != null)
                {
                    var socioInfo1 = await socioInfo;
                    if (socioInfo1.IsSuccess() && socioInfo1.Result.IsSuccess())
                    {

                        AppEnvironment.SocioInfo = socioInfo1.Result.Result[0];
                    }
                }
            }
            catch
            { }
        }


        async void LoadPreferences()
        {
            try
            {
                // Both the email preference and a non-null secure "pass" entry must exist; if
                // either is missing, the user is sent to the manual login page.
                if (Preferences.ContainsKey("email") && await SecureStorage.GetAsync("pass") != null)
                {
                    email = Preferences.Get("email", string.Empty);
                    pass = await SecureStorage.GetAsync("pass");
                    if (Connectivity.NetworkAccess == NetworkAccess.None)
                    {
                        // The splash page stays underneath, and no version check or login is
                        // attempted while offline.
                        await Navigation.PushAsync(new NoConnectionPage(ERROR_CONNECTION.INTERNET));

                        return;

                    }

                    // Only a false result stops here; in that case IsValidVersionApp has already
                    // pushed the API error page.
                    if (!await IsValidVersionApp())
                    {
                        return;
                    }
                    LogIn(email, pass);
                    return;
                }
                else
                {
                    // The app's main page is replaced with a new navigation root holding
                    // LoginPage, and this page's own stack also gets a LoginPage before the splash
                    // page is removed from it.
                    Application.Current.MainPage = new NavigationPage(new LoginPage());
                    await Navigation.PushAsync(new LoginPage());
                    Navigation.RemovePage(this);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 1 es Android
        /// 2 es Ios
        /// </summary>
        /// <returns></returns>
        private async Task<bool> IsValidVersionApp()
        {
            try
            {
                // Any platform other than Android is sent as "2", not only iOS.
                string plataforma = Device.RuntimePlatform == "Android" ? "1" : "2";
                string version = AppInfo.VersionString;
                var result = await Controller.InformacionController.GetVersionApp(plataforma, version);
                if (result.IsSuccess())
                {
                    // The server's verdict is stored in ValidVersion, but it does not change the
                    // returned value.
                    ValidVersion = result.Result.Result;
                }
                else if (result.StatusCode == 400)
                {
                    await Navigation.PushAsync(new NoConnectionPage(ERROR_CONNECTION.API));
                    // Only an HTTP 400 reply returns false; other failed replies and any exception
                    // fall through to true, so start-up continues.
                    return false;
                }
            }
            catch (Exception ex)
            {
            }

            return true;
        }

        private async void LogIn(string correo, string contraseña)
        {
            try
            {
                // The device token is read once here; it is sent in the login request and later
                // registered against the user id.
                var tokenFireBase = DependencyService.Get<IGetDeviceId>().GetID();
                LogInParametros parametros = new LogInParametros
                {
                    correo = correo,
                    contraseña = contraseña,
                    socketId = HubManager.Instance.SocketConnection.ConnectionId,
                    tokenDispositivo = tokenFireBase,
                    latitud = "0",
                    longitud = "0"
                };
                // The previous session is closed first with the same credentials. If that call
                // navigates to LoginPage, the flag below ends this method so a second navigation
                // does not happen.
                await LogOut(correo, contraseña);
                if (navigatedToLogin)
                {
                    return;
                }
                // A stored "AppleUser" preference marks the account as Apple-based; otherwise
                // AccountType keeps its default.
                if (Preferences.ContainsKey("AppleUser"))
                {
                    parametros.AccountType = AccountType.Apple;
                }
                var resultLogin = await Controller.UsuariosController.LoginCliente(parametros, AppEnvironment.IdSocio);
                if (resultLogin.IsSuccess()
                    && resultLogin.Result.IsSuccess())
                {
                    var loginCliente = resultLogin.Result.Result;
                    AppEnvironment.LogInCliente = loginCliente;
                    AppEnvironment.MiUsuario = loginCliente.MiUsuario;
                    // Copies the registroManual value from the outer user object onto the nested
                    // Usuario record.
                    AppEnvironment.MiUsuario.Usuario.registroManual = AppEnvironment.MiUsuario.registroManual;
                    AppEnvironment.LogInCliente.MisTarjetas = loginCliente.MisTarjetas;
                    var direccionCliente = await Controller.InformacionController.GetAdress(AppEnvironment.MiUsuario.id_usuario);
                    // If the address request fails, Direcciones is left unchanged and login still
                    // succeeds.
                    if (direccionCliente.IsSuccess())
                    {
                        AppEnvironment.MiUsuario.Direcciones = direccionCliente.Result;
                    }
                    DependencyService.Get<IGetDeviceId>().SetIdFirebase(tokenFireBase, loginCliente.MiUsuario.id_usuario);
                    SavePreferences();
                    // Home is pushed before the splash page is removed, so the navigation stack is
                    // never empty.
                    await Navigation.PushAsync(new Redesign.Home());

                    Navigation.RemovePage(this);
                    return;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged to the server, then control falls through to the
                // LoginPage fallback below.
                await Controller.CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "SplashCreen.xaml.cs", "Login"));
            }
            // Reached on any failed login reply or exception; a successful login returns before
            // this point.
            Application.Current.MainPage = new NavigationPage(new LoginPage());
            await Navigation.PushAsync(new LoginPage());

            Navigation.RemovePage(this);
        }

        private async Task LogOut(string email, string pass)
        {
            try
            {
                var resultlogOut = await Controller.UsuariosController.LogOut(new UsuarioLogOut { correo = email, contraseña = pass });
                // Navigation happens only when the outer call failed, an inner result exists and
                // that inner result also failed; a failure with a null inner result is ignored.
                if (!resultlogOut.IsSuccess() && resultlogOut.Result != null && !resultlogOut.Result.IsSuccess())
                {
                    navigatedToLogin = true;
                    Application.Current.MainPage = new NavigationPage(new LoginPage());
                    await Navigation.PushAsync(new LoginPage());

                    Navigation.RemovePage(this);
                }
            }
            catch (Exception ex)
            {
            }
        }

        async void SavePreferences()
        {
            try
            {
                // Only entries that already exist are overwritten, and the values come from the
                // server's user record rather than from the typed credentials; because the method
                // is async void, LogIn does not wait for it.
                if (Preferences.ContainsKey("email"))
                {
                    Preferences.Set("email", AppEnvironment.MiUsuario.Usuario.correo);
                }
                if (await SecureStorage.GetAsync("pass") != null)
                {
                    await SecureStorage.SetAsync("pass", AppEnvironment.MiUsuario.Usuario.contraseña);
                }
            }
            catch (Exception ex)
            {
                await Controller.CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "SplashScreen.xaml.cs", "SavePreferences"));
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The base result is inverted, so when the base handler reports false, this override
            // returns true and the back press is treated as handled instead of leaving the splash
            // page.
            return !base.OnBackButtonPressed();
        }
    }
}
