/*
 * Recovery screen for a lost internet connection or a failed API call: it shows the matching panel
 * and, when the user retries with internet available, signs in again from stored credentials. A
 * retry runs LoadPreferences, which checks connectivity and the app version, asks the API what
 * kind of account the stored email is, and then calls LogIn. LogIn first calls LogOut to end the
 * session on other devices, and the two share the navigatedToLogin flag so a failed logout stops
 * the login. Without stored credentials the page is replaced by LoginPage.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.ViewModels;
using Velnobex.Views.Password;
using Velnobex.Views.Popups;
using Type = Velnobex.Views.Popups.Type;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;



namespace Velnobex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoConnectionPage : ContentPage
    {
        public delegate void TryLogin();
        /// <summary>
        /// Chooses which panel ShowUI makes visible; it is set once, in the constructor.
        /// </summary>
        private ERROR_CONNECTION ERROR_CONNECTION;

        public const int SIN_REDES_SOCIALES = 0;
        public const int CON_REDES_SOCIALES = 1;
        public const int CORREO_INEXISTENTE = 2;
        public const int UNDEFINED = 3;

        string email;

        string pass;

        bool ValidVersion;
        /// <summary>
        /// Set by LogOut when it has already sent the user to LoginPage, so LogIn returns instead
        /// of posting the login.
        /// </summary>
        bool navigatedToLogin;

        /// <summary>
        /// Starts null and is only filled through the ShakeCommand setter.
        /// </summary>
        ICommand shakeCommand = null;

        LoginVM vm;

        public NoConnectionPage(ERROR_CONNECTION ERROR_CONNECTION)
        {
            this.ERROR_CONNECTION = ERROR_CONNECTION;
            // The binding context is set before InitializeComponent so the XAML bindings resolve
            // against the shared LoginVM instance.
            BindingContext = LoginVM.Instance;
            vm = BindingContext as LoginVM;
            InitializeComponent();
            // Runs after InitializeComponent because ApiUI and InternetUI exist only once the XAML
            // is loaded.
            ShowUI();
        }

        /* Muestra la interfaz que corresponde ya sea que se haya perdido la conexión a internet
         * o bien un error de la api.
         */
        private void ShowUI()
        {
            // Any value other than API or INTERNET returns without changing either panel, so the
            // XAML visibility stays as it is.
            if (ERROR_CONNECTION == ERROR_CONNECTION.API)
            {
                ApiUI.IsVisible = true;
                InternetUI.IsVisible = false;
                return;
            }

            if (ERROR_CONNECTION == ERROR_CONNECTION.INTERNET)
            {
                InternetUI.IsVisible = true;
                ApiUI.IsVisible = false;
            }
        }

        //Carga las preferencias del usuario para poder loguearlo automaticamente
        async void LoadPreferences()
        {
            // The loader popup stays up until each branch below removes it, and each removal first
            // checks the popup stack.
            var loader = Methods.Loader();
            await PopupNavigation.Instance.PushAsync(loader, true);

            // An automatic login needs both the email key in Preferences and the password in
            // SecureStorage; missing either one leads to LoginPage.
            if (Preferences.ContainsKey(nameof(email)) && await SecureStorage.GetAsync(nameof(pass)) != null)
            {
                email = Preferences.Get(nameof(email), string.Empty);
                pass = await SecureStorage.GetAsync(nameof(pass));

                if (Connectivity.NetworkAccess == NetworkAccess.None)
                {
                    // If the network is gone again, a new NoConnectionPage for INTERNET is pushed
                    // on top instead of trying to log in.
                    await Navigation.PushAsync(new NoConnectionPage(ERROR_CONNECTION.INTERNET));
                    if (PopupNavigation.Instance.PopupStack.Contains(loader))
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                    return;
                }

                // A false result means the version request failed, so the loader is removed and no
                // login is made.
                var validVersion = await IsValidVersionApp();
                if (!validVersion)
                {
                    if (PopupNavigation.Instance.PopupStack.Contains(loader))
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                    return;
                }

                AccountType account = AccountType.Velnobex;

                // The registration type from the API picks the account: 2 gives Google, 3 Facebook
                // and 1 Apple. A non-social result or any other type keeps Velnobex.
                var (is_social_velnobex, tipo_account) = await EmailIsSocialVelnobex(email);

                if (is_social_velnobex && tipo_account == CORREO_INEXISTENTE)
                {
                    account = AccountType.Google;
                }
                else if (is_social_velnobex && tipo_account == 3)
                {
                    account = AccountType.Facebook;
                }
                else if (is_social_velnobex && tipo_account == 1)
                {
                    account = AccountType.Apple;
                }
                
                // LogIn is async void and is not awaited, so the loader below is removed as soon
                // as the login starts.
                LogIn(email, pass, account);
            }
            else
            {
                await Navigation.PushAsync(new LoginPage());
                // The page is removed once LoginPage is pushed, so Back does not return here.
                Navigation.RemovePage(this);
            }
            if (PopupNavigation.Instance.PopupStack.Contains(loader))
                await PopupNavigation.Instance.RemovePageAsync(loader, true);
        }

        private async System.Threading.Tasks.Task<bool> IsValidVersionApp()
        {
            // Android is sent as platform "1" and every other platform as "2".
            string plataforma = Device.RuntimePlatform == Device.Android ? "1" : "2";
            string version = AppInfo.VersionString;
            var transaction = await InformacionController.GetVersionApp(plataforma, version);

            if (transaction.IsSuccess())
            {
                // On success the server's answer is stored in ValidVersion, and the method returns
                // true whatever that answer is.
                ValidVersion = transaction.Result.Result;
            }
            else if (transaction.StatusCode == 400)
            {
                // A 400 reply runs the shake animation and blocks the login.
                ShakeCommand.Execute(null);
                return false;
            }
            else
            {
                return false;
            }
            return true;
        }

        //Envía la solicitud de inicio de sesión a la api
        async void LogIn(string correo, string contraseña, AccountType accountType)
        {
            try
            {
                // The same device token is sent with the login and is later linked to the returned
                // user id.
                string tokenFireBase = DependencyService.Get<Interfaces.IGetDeviceId>().GetID();
                var parametros = new LogInParametros
                {
                    correo = correo ?? string.Empty,
                    contraseña = contraseña,
                    socketId = Services.HubManager.Instance.SocketConnection.ConnectionId,
                    tokenDispositivo = tokenFireBase,
                    AccountType = accountType,
                    latitud = "0",
                    longitud = "0",
                };
                // The session on other devices is closed before the login. If that fails, LogOut
                // has already navigated away and set navigatedToLogin.
                await LogOut(correo, contraseña);
                if (navigatedToLogin)
                {
                    return;
                }
                var transaccion = await UsuariosController.LoginCliente(parametros, AppEnvironment.IdSocio);
                if (transaccion.IsSuccess()) {

                    // The outer check covers the HTTP call and the inner one covers the API
                    // result; each has its own error log shown below.
                    if (transaccion.Result.IsSuccess()) {

                        LogInCliente login = transaccion.Result.Result;
                        AppEnvironment.LogInCliente = login;
                        AppEnvironment.MiUsuario = login.MiUsuario;
                        // The registroManual value is copied onto the nested Usuario object so
                        // both copies match.
                        AppEnvironment.MiUsuario.Usuario.registroManual = AppEnvironment.MiUsuario.registroManual;

                        DependencyService.Get<Interfaces.IGetDeviceId>().SetIdFirebase(tokenFireBase, login.MiUsuario.id_usuario);
                        SavePreferences();
                        Methods.SaveClient(AppEnvironment.MiUsuario);
                        await Application.Current.MainPage.Navigation.PushAsync(new Redesign.Home());
                        return;
                    }

                    // API status 23 sends the user to the security code screen with the same
                    // credentials instead of Home.
                    if (transaccion.Result.StatusCode == 23) {
                        await Application.Current.MainPage.Navigation.PushAsync(new CodeSecurityV2(correo, contraseña));
                        return;
                    }

                    await PopupNavigation.Instance.PushAsync(new AlertDialog(transaccion.Result.Log, Type.Error), true);
                    return;
                }

                await PopupNavigation.Instance.PushAsync(new AlertDialog(transaccion.Log, Type.Error), true);
            }
            catch (Exception ex) {

               // Exceptions are only reported to the API, so the user sees no message.
               await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "LoginPage.xaml.cs", "Login"));
            }
        }

        /// <summary>
        /// Returns (true, registration type) when the API finds a social account, (false,
        /// CORREO_INEXISTENTE) on a 404, and (false, UNDEFINED) on any other failure, including
        /// exceptions, which are swallowed.
        /// </summary>
        private async System.Threading.Tasks.Task<(bool, int)> EmailIsSocialVelnobex(string email) {
            try {
                var transaccion = await UsuariosController.ExisitCorreoClienteSocial(email);
                if (transaccion.IsSuccess()) {
                    if (transaccion.Result.IsSuccess()) {
                        return (true, transaccion.Result.Result.id_tipo_registro);
                    }
                    else if (transaccion.Result.StatusCode == 404) return (false, CORREO_INEXISTENTE);
                }
                else await PopupNavigation.Instance.PushAsync(new AlertDialog(transaccion.Log, Type.Error), true);
            }
            catch(Exception ) {
            }
            return (false, UNDEFINED);
        }

        //Nos deslogea en otro dispositivo e inicia sesion
        private async System.Threading.Tasks.Task LogOut(string email, string pass) {
            var transaccion = await UsuariosController.LogOut(new UsuarioLogOut { correo = email, contraseña = pass });
            // Navigation happens only when the call failed and carries a result that also reports
            // failure; a failure with a null result lets the login go ahead.
            if (!transaccion.IsSuccess() && transaccion.Result != null && !transaccion.Result.IsSuccess()) {
                navigatedToLogin = true;
                await Navigation.PushAsync(new LoginPage());
                Navigation.RemovePage(this);
            }
        }

        /// <summary>
        /// Only overwrites values that are already stored, so it refreshes saved credentials with
        /// the server's values but never creates them.
        /// </summary>
        private async void SavePreferences()
        {
            try
            {
                if (Preferences.ContainsKey(nameof(email)))
                {
                    Preferences.Set(nameof(email), AppEnvironment.MiUsuario.Usuario.correo);
                }
                if (await SecureStorage.GetAsync(nameof(pass)) != null)
                {
                    await SecureStorage.SetAsync(nameof(pass), AppEnvironment.MiUsuario.Usuario.contraseña);
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message,"SplashScreen.xaml.cs","SavePreferences"));
            }
        }



        public event TryLogin TryLogInEvent;

        private void btnTryConnection_Clicked(object sender, EventArgs e)
        {
            // Anything short of full internet access shakes the page instead of retrying.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                ShakeCommand.Execute(null);
            }
            else
            {
                LoadPreferences();
                // Not awaited, and it runs while LoadPreferences is still starting.
                PopupNavigation.Instance.PopAsync(true);
            }
        }

        string telefonoSoporte;
        public string Telefono
        {
            get => telefonoSoporte;
            set
            {
                // The comparison is ordinal, and OnPropertyChanged fires only when the value
                // really changes.
                if (string.Equals(telefonoSoporte, value, StringComparison.Ordinal))
                    return;

                telefonoSoporte = value;
                OnPropertyChanged(nameof(Telefono));
            }
        }


        public ICommand ShakeCommand
        {
            get => shakeCommand;
            set
            {
                // Setting the same command again raises no change notification.
                if (Equals(shakeCommand, value))
                {
                    return;
                }

                shakeCommand = value;
                OnPropertyChanged(nameof(ShakeCommand));
            }
        }


        protected override bool OnBackButtonPressed()
        {
            return !base.OnBackButtonPressed();
        }
    }
}
