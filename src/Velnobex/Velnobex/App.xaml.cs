/*
 * Bootstraps the application and holds static state that other pages read and write. The
 * constructor sets the API address, the es-MX culture, OpenPay and the hub singleton, then pushes
 * the first page onto an empty NavigationPage root. That page is Home when AppEnvironment already
 * has a user, otherwise a credential check on iOS or LoginPage elsewhere. OnStart resolves the
 * partner id from the package name before loading configuration. LogIn logs out, reads the
 * location, logs in, fills AppEnvironment and persists the credentials, in that order.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Helpers;
using Velnobex.Interfaces;
using Velnobex.Models;
using Velnobex.OpenPay;
using Velnobex.Services;
using Velnobex.Views;
using Velnobex.Views.Popups;
using Velnobex.Views.Redesign;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Console = System.Diagnostics.Debug;

namespace Velnobex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        //General
        public const bool PRODUCTION = true;
        /// <summary>
        /// Snapshot taken once in the constructor from DeviceDisplay; nothing in this class
        /// refreshes it afterwards.
        /// </summary>
        public static DisplayInfo DisplayInfo;
        public static Action AppLoaded;
        public static bool isPageOpen;
        /// <summary>
        /// Set true in OnStart and OnResume and false in OnSleep, so it tracks whether the app is
        /// in the foreground.
        /// </summary>
        public static bool AppIsRunning { get; set; }
        public static CultureInfo AppCulture;
        public static string CodePage { get; set; }
        public static string Image { get; set; }
        public static string TitleNotif { get; set; }
        /// <summary>
        /// Defaults of 0, empty string and Guid.Empty mark these values as not yet set.
        /// </summary>
        public static int IdPedido { get; set; } = 0;
        public static int IdNotificacion { get; set; }
        public static string IdCupon { get; set; } = String.Empty;
        public static Guid IdSucursal { get; set; } = Guid.Empty;
        public static Guid IdSocio { get; set; } = Guid.Empty;
        public static bool IsLogediOS { get; set; } = false;
        public static Guid SocioOpen { get; set; } = Guid.Empty;

        //Anuncios
        public static string TipoAnuncio { get; set; } = String.Empty;
        /// <summary>
        /// Created at the end of the constructor, so it is null while the first page is being
        /// pushed.
        /// </summary>
        public static TimerHelper TimerHelper { get; set; }
        public static string SubtituloAnuncio { get; set; } = String.Empty;
        public static string DescripcionAnuncio { get; set; } = String.Empty;
        public static string VigenciaAnuncio { get; set; } = String.Empty;

        //Carrito
        public static CarritoButtonData carritoButtonData;

        //Login Data
        private string email;
        private string pass;

        //Info versión
        private string VersionApp = "";
        /// <summary>
        /// Holds the server's verdict on the installed version; it is written by both version-check
        /// methods.
        /// </summary>
        private bool ValidVersion;

        public App()
        {
            InitializeComponent();
            // Must run before any controller call so requests go to the configured address.
            APIService.URL = APIService.API_URL;

            carritoButtonData = new CarritoButtonData();

            // Set before pages are built, so number and date formatting on this thread uses es-MX.
            SetLocale(new CultureInfo("es-MX"));
            OpenPayController.Init(PRODUCTION);
            // The discard forces the hub singleton to be created now; LogIn later reads its
            // SocketConnection.ConnectionId.
            _ = HubManager.Instance;

            DisplayInfo = DeviceDisplay.MainDisplayInfo;
            // Starts as an empty navigation stack; one of the branches below pushes the first
            // visible page.
            MainPage = new NavigationPage();

            // A user already in AppEnvironment skips login and goes straight to Home.
            if (AppEnvironment.MiUsuario != null)
                MainPage.Navigation.PushAsync(new Home());
            else
            {
                // Only iOS checks stored credentials; other platforms always show LoginPage.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    LoadPreferences();
                }
                else
                {
                    MainPage.Navigation.PushAsync(new LoginPage());
                }             
            }
                
            MonkeyCache.FileStore.Barrel.ApplicationId = "Velnobex";
            TimerHelper = new TimerHelper();
        }
    

        /// <summary>
        /// Both the "email" preference and the "pass" secure-storage entry must exist. When they
        /// do, they are loaded into the fields and NoConnectionPage opens with APP_INIT. Otherwise
        /// LoginPage is pushed, wrapped in its own NavigationPage.
        /// </summary>
        private async void LoadPreferences()
        {
            if (Preferences.ContainsKey("email") && await SecureStorage.GetAsync("pass") != null)
            {
                email = Preferences.Get("email", null);
                pass = await SecureStorage.GetAsync("pass");
                await MainPage.Navigation.PushAsync(new NoConnectionPage(ERROR_CONNECTION.APP_INIT));
            }
            else
            {
                var detailsPage = new NavigationPage(new LoginPage());
                await MainPage.Navigation.PushAsync(detailsPage);
            }

        }

        /// <summary>
        /// Returns false only on a 400 status, after pushing NoConnectionPage with API. Success,
        /// any other failure and any exception all return true. The platform is sent as "1" for
        /// Android and "2" for anything else.
        /// </summary>
        private async Task<bool> IsValidVersionApp()
        {
            try
            {
                string Device = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ? "1" : "2";
                string version = AppInfo.VersionString;
                var transaction = await InformacionController.GetVersionApp(Device, version);
                if (transaction.IsSuccess())
                {
                    ValidVersion = transaction.Result.Result;
                    return true;
                }

                if(transaction.StatusCode == 400)
                {
                    await MainPage.Navigation.PushAsync(new NoConnectionPage(ERROR_CONNECTION.API));
                    return false;
                }

            }catch(Exception)
            {

            }
            return true;
        }


        /// <summary>
        /// An ExceptionObject that is not an Exception is ignored. Otherwise the message and stack
        /// trace, joined by a line break, are sent with device info.
        /// </summary>
        private async void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            if (ex == null)
                return;

            await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message+"\n\r"+ ex.StackTrace, "App.xaml.cs", "Unhandled"));
        }

        /// <summary>
        /// Sets both formatting and resource cultures on the current thread and keeps the value in
        /// AppCulture.
        /// </summary>
        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            AppCulture = ci;        
        }

        /// <summary>
        /// The partner id is loaded before configuration, so configuration loading can rely on
        /// AppEnvironment.IdSocio.
        /// </summary>
        protected async override void OnStart()
        {

            
            await LoadSocioInfo();
            // Handle when your app starts
            await LoadConfiguracion();

            AppIsRunning = true;
            VersionTracking.Track();
        }

        /// <summary>
        /// Only when both the outer and inner results succeed, the first entry's id_socio becomes
        /// AppEnvironment.IdSocio; otherwise the previous value stays.
        /// </summary>
        private async Task LoadSocioInfo()
        {
            var transactionApp = await InformacionController.GetAppInfo(AppInfo.PackageName);
            if (transactionApp.IsSuccess() && transactionApp.Result.IsSuccess())
            {
                AppEnvironment.IdSocio = transactionApp.Result.Result.FirstOrDefault().id_socio;
            }
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
            AppIsRunning = false;
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
            AppIsRunning = true;
        }

        /// <summary>
        /// Returns the server verdict itself, and false for any failed request, so a failure reads
        /// as an invalid version.
        /// </summary>
        private async Task<bool> IsCorrectVersionApp()
        {
            string Device = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ? "1" : "2";
            string version = AppInfo.VersionString;
            var transaction = await InformacionController.GetVersionApp(Device, version);
            if (transaction.IsSuccess())
            {
                ValidVersion = transaction.Result.Result;
                return ValidVersion;
            }
            return false;
        }

        /// <summary>
        /// Shows the loader and builds parameters from the hub connection id and the device id. It
        /// then logs out, reads the location and logs in. Every failure path pushes LoginPage
        /// again.
        /// </summary>
        private async void LogIn(string correo, string contraseña)
        {
            try
            {
                Methods.Loader();

                LogInParametros parametros = new LogInParametros
                {
                    correo = correo,
                    contraseña = contraseña,
                    socketId = HubManager.Instance.SocketConnection.ConnectionId,
                    tokenDispositivo = DependencyService.Get<IGetDeviceId>().GetID()
                };

                // Logs out with the same credentials before logging in; if that request fails, the
                // login is not attempted.
                var transLogOut = await UsuariosController.LogOut(new UsuarioLogOut()
                {
                    correo = parametros.correo,
                    contraseña = parametros.contraseña
                });

                if (!transLogOut.IsSuccess())
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error en el servidor, intentálo de nuevo", Views.Popups.Type.Error, false));
                    await Application.Current.MainPage.Navigation.PushAsync(new LoginPage());
                    return;
                }

                // Also writes latitude and longitude into the parameters when a position is found.
                if (await LocationIsNull(parametros))
                {
                    PopupNavigation.Instance.PushAsync(new AlertDialog("Error al obtener tu ubicación", Views.Popups.Type.Error, false));
                    await Application.Current.MainPage.Navigation.PushAsync(new LoginPage());
                    return;
                }

                
                var transLogin = await UsuariosController.LoginCliente(parametros, AppEnvironment.IdSocio);

                if (transLogin.IsSuccess())
                {
                    if (transLogin.Result.IsSuccess())
                    {
                        var login = transLogin.Result.Result;

                        AppEnvironment.LogInCliente = login;
                        AppEnvironment.MiUsuario = login.MiUsuario;
                        // Copies the manual-registration flag from the outer user object onto its
                        // nested Usuario.
                        AppEnvironment.MiUsuario.Usuario.registroManual = AppEnvironment.MiUsuario.registroManual;
                        AppEnvironment.LogInCliente.MisTarjetas = login.MisTarjetas;

                        // Finds the first entry in the navigation stack, so Home is pushed only
                        // when the stack is not empty.
                        var login2 = Current.MainPage.Navigation.NavigationStack.ToList().Find(x => x is Page);

                        if (login2 != null)
                        {
                            await Application.Current.MainPage.Navigation.PushAsync(new Home());
                        }

                        // Credentials are saved only after a fully successful login.
                        SavePreferences();
                        Methods.SaveClient(AppEnvironment.MiUsuario);
                    }
                    else
                    {
                        PopupNavigation.Instance.PushAsync(new AlertDialog(transLogin.Result.Log, Views.Popups.Type.Error, false));
                        await Application.Current.MainPage.Navigation.PushAsync(new LoginPage());
                    }
                }
                else
                {
                    // A transport-level failure shows transLogin.Log; the rejected-login branch
                    // above shows the inner Result.Log instead.
                    await Application.Current.MainPage.Navigation.PushAsync(new LoginPage());
                    PopupNavigation.Instance.PushAsync(new AlertDialog(transLogin.Log, Views.Popups.Type.Error, false));
                }
            }
            catch (Exception e)
            {
                // Any exception is logged under the Login tag and the user is sent back to
                // LoginPage.
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "LoginPage.xaml.cs", "Login"));
                await Application.Current.MainPage.Navigation.PushAsync(new LoginPage());
            }
        }

        /// <summary>
        /// Returns true when no position is available. Otherwise the coordinates are written as
        /// strings formatted with the thread culture set in SetLocale.
        /// </summary>
        private async Task<bool> LocationIsNull(LogInParametros parametros)
        {
            var position = await CoordinatesService.GetCurrentPosition();
            if (position == null)
            {
                return true;
            }

            parametros.latitud = position.Latitude.ToString();
            parametros.longitud = position.Longitude.ToString();
            return false;
        }

        /// <summary>
        /// Each value is written only when it is missing, so credentials already stored are never
        /// replaced by a later login.
        /// </summary>
        private async void SavePreferences()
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
    }
}
