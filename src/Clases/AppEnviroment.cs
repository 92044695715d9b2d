/*
 * Holds the app's session state in static members and decides the first screen at startup. Init
 * checks network access, loads the app info for this package into IdSocio and idApple, then tries
 * to log back in with the email kept in Preferences and the password kept in SecureStorage. A
 * successful LogIn fills LogInCliente, MiUsuario and its addresses, registers the device token and
 * rewrites the stored credentials. Other code reads these statics afterwards, and IdSocio must be
 * loaded before LogIn or LogOut send it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Enums;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Velnobex.Clases
{
    public class AppEnvironment
    {
        static Guid pft;
        public static Guid IdSocio
        {
            get { return pft; }
            set { pft = value; }
        }
        static Guid pfu;
        public static Guid IdSuc
        {
            get { return pfu; }
            set { pfu = value; }
        }
        public delegate void UpdatedSesion();
        /// <summary>
        /// Raised from the LogInCliente setter on every assignment, null included, so subscribers
        /// refresh whenever the session object changes.
        /// </summary>
        public static event UpdatedSesion UpdatedSesionEvent;
        public static Socio SocioInfo { get; set; }
        public static bool UserInvitado { get; set; } = false;
        private static LogInCliente logInCliente { get; set; }
        public static LogInCliente LogInCliente {
            get { return logInCliente; }
            set
            {
                logInCliente = value;
                UpdatedSesionEvent?.Invoke();
            }
        }
        public static Cliente MiUsuario { get; set; }
        public static DireccionCliente UbicacionActual { get; set; }
        public static SucursalInfo Sucursal { get; set; }
        public static PedidoResumenCliente TimelinePedido { get; set; }
        public static ViewModels.GoogleApiViewModel.RouteHelper routeHelper { get; set; }
        public static DateTime HourLastSearch { get; set; }
        public static string idApple = "1606758119";
        public static bool IsFirstTimeSearch { get; set; } = true;

        public enum StartAppStatus
        {
            CONNECTION_PROBLEM,
            INVALID_APP_VERSION,
            HOME_PAGE,
            LOGIN_PAGE
        }

        /// <summary>
        /// Runs before any AppEnvironment member is first used, so APIService.URL points at API_URL
        /// before Init makes its first request.
        /// </summary>
        static AppEnvironment()
        {
            APIService.URL = APIService.API_URL;
        }

        /// <summary>
        /// Without network access it returns CONNECTION_PROBLEM and calls no server. Any
        /// LoadPreferences result other than HOME_PAGE, INVALID_APP_VERSION included, comes out as
        /// LOGIN_PAGE.
        /// </summary>
        public static async Task<StartAppStatus> Init()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
                return StartAppStatus.CONNECTION_PROBLEM;

            await LoadSocioInfo(AppInfo.PackageName);

            if (await LoadPreferences() == StartAppStatus.HOME_PAGE)
                return StartAppStatus.HOME_PAGE;

            return StartAppStatus.LOGIN_PAGE;
        }

        static async Task LoadSocioInfo(string packageName)
        {
            var appInfo = await InformacionController.GetAppInfo(packageName);

            // Both the outer call and the nested result must report 200, otherwise IdSocio and
            // idApple keep their previous values. Only the first record returned is used.
            if (appInfo.IsSuccess() && appInfo.Result.IsSuccess())
            {
                var infoSocio = appInfo.Result.Result.FirstOrDefault();

                IdSocio = infoSocio.id_socio;

                AppEnvironment.idApple = infoSocio.appleId;
            }
        }

        static async Task<StartAppStatus> LoadPreferences()
        {
            try
            {
                // On Android, a user already held in memory skips the stored-credential login.
                if (Device.RuntimePlatform == "Android" && MiUsuario != null)
                    return StartAppStatus.HOME_PAGE;

                // Both the stored email and the stored password must exist; if either is absent
                // the method falls through to LOGIN_PAGE.
                if (Preferences.ContainsKey("email") && await SecureStorage.GetAsync("pass") != null)
                {
                    var email = Preferences.Get("email", string.Empty);
                    var pass = await SecureStorage.GetAsync("pass");

                    // The version check runs before any login attempt, so a build rejected by the
                    // server never sends credentials.
                    if (!await IsValidVersionApp())
                        return StartAppStatus.INVALID_APP_VERSION;

                    var logIn = await LogIn(email, pass);

                    var homePage = new Views.Redesign.Home();

                    // The greeting leaves out apellidos when it is null or already part of nombre:
                    // nombre "A B" with apellidos "B" gives "Hola, A B".
                    if (MiUsuario.Usuario.apellidos == null || MiUsuario.Usuario.nombre.Contains(MiUsuario.Usuario.apellidos))
                        homePage.vm.NombreUsuario = "Hola, " + MiUsuario.Usuario.nombre;
                    else
                        homePage.vm.NombreUsuario = "Hola, " + MiUsuario.Usuario.nombre + " " + MiUsuario.Usuario.apellidos;

                    return logIn ? StartAppStatus.HOME_PAGE : StartAppStatus.LOGIN_PAGE;
                }
            }
            catch (Exception)
            {
            }
            // Reached when the credentials are missing or when any step above threw an exception.
            return StartAppStatus.LOGIN_PAGE;
        }

        static async Task<bool> IsValidVersionApp()
        {
            try
            {
                // "1" is sent for Android and "2" for every other platform, together with the
                // installed version string.
                string idAppStatus = Device.RuntimePlatform == "Android" ? "1" : "2";

                string versionApp = AppInfo.VersionString;

                var serverInfo = await InformacionController.GetVersionApp(idAppStatus, versionApp);

                // A 200 response returns the server's verdict and a 400 counts as invalid; any
                // other status, or an exception, lets the app go on as if the version were valid.
                if (serverInfo.IsSuccess())
                    return serverInfo.Result.Result;

                if (serverInfo.StatusCode == 400)
                    return false;
            }
            catch (Exception)
            {
            }
            return true;
        }

        static async Task<bool> LogIn(string correo, string contraseña)
        {
            try
            {
                var tokenFireBase = DependencyService.Get<Interfaces.IGetDeviceId>().GetID();

                // Coordinates are sent as "0" here. The socket id is read from the HubManager
                // connection, so that connection must exist before login.
                var parametros = new LogInParametros
                {
                    correo = correo,
                    contraseña = contraseña,
                    socketId = HubManager.Instance.SocketConnection.ConnectionId,
                    tokenDispositivo = tokenFireBase,
                    latitud = "0",
                    longitud = "0"
                };

                // Any session for these credentials is ended first; the result of LogOut is not
                // checked, so login goes ahead either way.
                await LogOut(correo, contraseña);

                // An "AppleUser" preference switches this request's account type to Apple.
                if (Preferences.ContainsKey("AppleUser"))
                {
                    parametros.AccountType = AccountType.Apple;
                }

                var result = await UsuariosController.LoginCliente(parametros, AppEnvironment.IdSocio);

                if (result.IsSuccess() && result.Result.IsSuccess())
                {
                    var loginCliente = result.Result.Result;

                    // Assigning LogInCliente raises UpdatedSesionEvent before MiUsuario is set, so
                    // handlers that read MiUsuario at that moment still see the previous value.
                    AppEnvironment.LogInCliente = loginCliente;
                    AppEnvironment.MiUsuario = loginCliente.MiUsuario;
                    AppEnvironment.MiUsuario.Usuario.registroManual = loginCliente.MiUsuario.registroManual;
                    AppEnvironment.LogInCliente.MisTarjetas = loginCliente.MisTarjetas;

                    // A failed address lookup is tolerated; Direcciones then stays as the login
                    // response gave it.
                    var direcciones = await InformacionController.GetAdress(AppEnvironment.MiUsuario.id_usuario);
                    if (direcciones.IsSuccess())
                        AppEnvironment.MiUsuario.Direcciones = direcciones.Result;

                    DependencyService.Get<Interfaces.IGetDeviceId>().SetIdFirebase(tokenFireBase, loginCliente.MiUsuario.id_usuario);

                    // Runs without being awaited, because SavePreferences is async void.
                    SavePreferences();

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged to the server and the method returns false.
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "SplashCreen.xaml.cs", "Login"));
            }
            return false;
        }

        /// <summary>
        /// Only refreshes values that already exist: the email is overwritten only if its key is
        /// present, and the password only if one is stored, so a login never creates them.
        /// </summary>
        static async void SavePreferences()
        {
            try
            {
                if (Preferences.ContainsKey("email"))
                    Preferences.Set("email", AppEnvironment.MiUsuario.Usuario.correo);

                if (await SecureStorage.GetAsync("pass") != null)
                    await SecureStorage.SetAsync("pass", AppEnvironment.MiUsuario.Usuario.contraseña);
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "SplashScreen.xaml.cs", "SavePreferences"));
            }
        }

        static async Task<bool> LogOut(string email, string pass)
        {
            try
            {
                var logOut = await UsuariosController.LogOut(new UsuarioLogOut { correo = email, contraseña = pass, id_socio = IdSocio });

                // Returns the nested result only when the outer transaction is not a 200 yet still
                // carries a Result; every other case, exceptions included, yields false.
                if (!logOut.IsSuccess() && logOut.Result != null)
                    return logOut.Result.IsSuccess();
            }
            catch (Exception) { }

            return false;
        }
    }
}
