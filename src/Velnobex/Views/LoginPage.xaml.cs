/*
 * Drives the login screen: email and password sign-in, Facebook, Google and Apple sign-in through
 * the shared LoginVM, account creation, password recovery and guest access. Each sign-in, sign-up
 * and recovery action first checks ConnectionAPI and ValidVersion. Both start false and are set
 * only by IsCorrectVersionApp, which runs on every OnAppearing and again when a connection or
 * no-internet popup reports a retry. Until that check succeeds, these actions show a popup instead
 * of proceeding. The Acountpage, Homepage and Emailpage flags keep repeated taps from starting the
 * same navigation or login twice. The guest button skips these gates and calls the guest endpoint
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Velnobex.Controller;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Velnobex.Models;
using Velnobex.Clases;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Velnobex.Services;
using System.Windows.Input;
using Plugin.Geolocator;
using System.Linq;
using Plugin.FacebookClient;
using System.Net;
using Plugin.FacebookClient.Abstractions;
using Plugin.GoogleClient;
using Plugin.GoogleClient.Shared;
using Velnobex.ViewModels;
using Velnobex.Views.Popups;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Velnobex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        bool businessQREnabled = true;

        #region Commands

        /// <summary>
        /// Bindable command properties. Each setter ignores a value equal to the current one and
        /// otherwise raises PropertyChanged so bindings pick up the new command.
        /// </summary>
        public ICommand CreateAccountCommand
        {
            get => createAccountCommand;
            set
            {
                if (Equals(createAccountCommand, value))
                {
                    return;
                }
                createAccountCommand = value;
                OnPropertyChanged(nameof(CreateAccountCommand));
            }
        }


        public ICommand FacebookLoginCommand
        {
            get => facebookLoginCommand;
            set
            {
                if (Equals(facebookLoginCommand, value))
                {
                    return;
                }
                facebookLoginCommand = value;
                OnPropertyChanged(nameof(FacebookLoginCommand));
            }
        }

        public ICommand GoogleLoginCommand
        {
            get => googleLoginCommand;
            set
            {
                if (Equals(googleLoginCommand, value))
                {
                    return;
                }
                googleLoginCommand = value;
                OnPropertyChanged(nameof(GoogleLoginCommand));
            }
        }

        public ICommand AppleLoginCommand
        {
            get => appleLoginCommand;
            set
            {
                if (Equals(appleLoginCommand, value))
                {
                    return;
                }
                appleLoginCommand = value;
                OnPropertyChanged(nameof(AppleLoginCommand));
            }
        }

        public ICommand BusinessQRCommand
        {
            get => businessQRCommand;
            set
            {
                if (Equals(businessQRCommand, value))
                {
                    return;
                }
                businessQRCommand = value;
                OnPropertyChanged(nameof(BusinessQRCommand));
            }
        }
        #endregion

        /// <summary>
        /// True once the version endpoint has answered successfully, false after a 400 or empty
        /// reply; every gated action shows PopUpActualizacionSC while this is false.
        /// </summary>
        bool connectionAPI;
        public bool ConnectionAPI
        {
            get { return connectionAPI; }
            // Private setter: only the version check and the connection popup's callback change
            // it, and PropertyChanged fires only on an actual change.
            private set
            {
                if (connectionAPI == value)
                    return;

                connectionAPI = value;
                OnPropertyChanged(nameof(ConnectionAPI));
            }
        }

        /// <summary>
        /// Re-entry guards: each is set true while its action is running and cleared when it
        /// finishes or fails, so a second tap during that time does nothing.
        /// </summary>
        bool Acountpage = false, Homepage = false, Emailpage = false, DataPage = false;
        List<Estado> estados = new List<Estado>();
        LoginFacebookVM vmfb;
        LoginGoogleVM vmgl;
        AppleLoginVM appleVm;
        ICommand createAccountCommand;
        ICommand facebookLoginCommand;
        ICommand googleLoginCommand;
        ICommand appleLoginCommand;
        ICommand businessQRCommand;
        string VersionApp = "";
        /// <summary>
        /// Result of the server's version check for this OS and app version; false (the default)
        /// blocks every gated action with the VERSION popup.
        /// </summary>
        bool ValidVersion;
        Models.ModelDeviceInfo.Log log;

        LoginVM vm;
        PopUpActualizacion PopUpActualizacionSC;

        public LoginPage()
        {
            InitializeComponent();
            // Records the current screen in the app-wide App.Vista.
            App.Vista = "login";
     
            // When no partner id is known yet, it is fetched in the background without awaiting,
            // so the constructor does not wait for the network.
            if (AppEnvironment.IdSocio == default(Guid))
                 _ = getIdSocAsync();



            // The page binds to the LoginVM singleton, so view-model state and its event
            // subscriptions survive across LoginPage instances.
            BindingContext = LoginVM.Instance;
            vm = BindingContext as LoginVM;
            CreateAccountCommand = new Command(CreateAccount);          
            FacebookLoginCommand = new Command(FacebookLogin);
            GoogleLoginCommand = new Command(GoogleLogin);
            AppleLoginCommand = new Command(AppleLogin);


            lblVersion.Text = $"Versión {AppInfo.VersionString}";
            // Pressing Next on the email entry moves focus to the password entry.
            entryUsuario.NextEntry = entrycontraseña;
            entryUsuario.ReturnType = ReturnType.Next;

            RenderUI();

            // Lets the view model prefill the email and jump to the password field.
            vm.GoToWritePasswordEvent += Vm_GoToWritePasswordEvent;
        }


        /// <summary>
        /// Asks the app-info service for records matching this package name and, when both the
        /// outer and inner transactions succeed, stores the first record's id_socio as the global
        /// partner id.
        /// </summary>
        private async Task getIdSocAsync()
        {
            var response = await InformacionController.GetAppInfo(AppInfo.PackageName);
            if (response.IsSuccess() && response.Result.IsSuccess())
            {
                var appInfo = response.Result.Result.FirstOrDefault();
                AppEnvironment.IdSocio = appInfo.id_socio;
            }
        }

        /// <summary>
        /// Called by LoginVM with an email: fills the user entry and focuses the password entry so
        /// the user only has to type the password.
        /// </summary>
        private void Vm_GoToWritePasswordEvent(string email)
        {
            entryUsuario.Text = email;
            entrycontraseña.Focus();
        }

        async void RenderUI()
        {
        }

        #region Overidde

        /// <summary>
        /// Inverts the base result; returning true tells Xamarin.Forms the back press was handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed() == false;
        }

        #endregion

        #region BtnClicked
        /// <summary>
        /// Opens the sign-up page. Unlike Login_Clicked, this rejects only NetworkAccess.None, so a
        /// local-only or unknown connection still passes this check.
        /// </summary>
        async void CreateAccount()
        {
            try
            {
                if (!Acountpage)
                {
                    if(Connectivity.NetworkAccess == NetworkAccess.None)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("No tienes conexión a internet, verifica tu conexión", Velnobex.Views.Popups.Type.Error, false));
                        Acountpage = false;
                        return;
                    }

                    // The guard is set only after the offline check, so an offline tap leaves the
                    // page ready for another attempt.
                    Acountpage = true;
                    if (!ConnectionAPI)
                    {
                        await PopupNavigation.Instance.PushAsync(PopUpActualizacionSC, true);
                        Acountpage = false;
                        return;
                    }

                    if (!ValidVersion)
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpActualizacion(PopUpActualizacion.ViewType.VERSION), true);
                        return;
                    }

                    await Navigation.PushAsync(new CreateAccountV2());
                }
            }
            catch (Exception e)
            {
                Acountpage = false;
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "LoginPage.xaml.cs", "CreateAccount"));
            }
            // Clears the guard after navigation returns or after an exception is logged.
            Acountpage = false;

        }

        /// <summary>
        /// Opens the password-recovery email page behind the Emailpage guard, with the same API and
        /// version gates as sign-up.
        /// </summary>
        async void GetPassword_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!Emailpage)
                {
                    Emailpage = true;
                    if (!ConnectionAPI)
                    {
                        await PopupNavigation.Instance.PushAsync(PopUpActualizacionSC, true);
                        Emailpage = false;
                        return;
                    }

                    if (!ValidVersion)
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpActualizacion(PopUpActualizacion.ViewType.VERSION), true);
                        return;
                    }

                    await Navigation.PushAsync(new Password.EmailPage());
                    Emailpage = false;

                }
            }
            catch (Exception m)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(m.Message, "LoginPage.xaml.cs", "GetPassword_Tapped"));
                Emailpage = false;
            }
        }

        /// <summary>
        /// Email and password sign-in. Steps run in this order: a diagnostic shortcut, field
        /// validation, an internet check, the Homepage guard, the API and version gates, and
        /// finally the view-model login command.
        /// </summary>
        async void Login_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Typing the literal GET_IP as the user shows the API URL, partner id and
                // environment in an alert and stops without logging in.
                if ("GET_IP".Equals(entryUsuario.Text))
                {
                    await DisplayAlert("IP conectada", 
                        $"Aplicación conectada a:\n{APIService.URL}, \nId_Socio = {AppEnvironment.IdSocio},\n Ambiente: {APIService.Ambiente}", "OK");
                    return; 
                }
                if (await IsValuesNull())
                    return;

                var networkAccess = Connectivity.NetworkAccess;

                // Only full or constrained internet access passes; None, Local and Unknown all
                // show the offline alert.
                if (networkAccess != NetworkAccess.Internet && networkAccess != NetworkAccess.ConstrainedInternet)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Sin conexión a Internet", Velnobex.Views.Popups.Type.Error, false));
                    return;
                }


                if (!Homepage)
                {
                    Homepage = true;
                    if (!ConnectionAPI)
                    {
                        await PopupNavigation.Instance.PushAsync(PopUpActualizacionSC, true);
                        Homepage = false;
                        return;
                    }

                    if (!ValidVersion)
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpActualizacion(PopUpActualizacion.ViewType.VERSION), true);
                        return;
                    }
                    // Passes the trimmed email and password as a tuple to the view model, which
                    // performs the actual login.
                    vm.OnLoginVelnobexCommand.Execute((entryUsuario.Text.Trim(), entrycontraseña.Text.Trim()));
                    // Homepage stays true until LoginVM raises LoginCompleteEvent, which blocks
                    // further taps while the login runs.
                    vm.LoginCompleteEvent += Vm_LoginCompleteEvent;
                    
                }
            }
            catch (Exception ex)
            {
                Homepage = false;
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "LoginPage.xaml.cs", "Login_Clicked"));
            }
        }

        /// <summary>
        /// Reopens the login button once the view model reports that login has finished.
        /// </summary>
        void Vm_LoginCompleteEvent()
        {
            Homepage = false;
        }


        /// <summary>
        /// Esta función me dice si la versión de la app esta actualizada
        /// </summary>
        async Task IsCorrectVersionApp()
        {
            // The check runs only when some network access exists; with none it shows the
            // NO_INTERNET popup, whose retry action calls this method again.
            var networkAccess = Connectivity.NetworkAccess;
            if (networkAccess != NetworkAccess.None)
            {
                PopupPage loader = Methods.Loader();
                await PopupNavigation.Instance.PushAsync(loader, true);
                try
                {
                    // The server identifies the platform by code: "1" for Android and "2" for
                    // every other runtime platform.
                    string OS = Device.RuntimePlatform == "Android" ? "1" : "2";
                    string versionApp = AppInfo.VersionString;

                    // The reply is a nested transaction. The outer one reports whether the HTTP
                    // call succeeded; the inner bool says whether this version is accepted.
                    Transaction<Transaction<bool>> appVersion = await InformacionController.GetVersionApp(OS, versionApp);
                    if (appVersion.IsSuccess())
                    {
                        // An outer success with an inner false still sets ConnectionAPI true, so
                        // the gated actions then show the VERSION popup rather than the connection
                        // popup.
                        ValidVersion = appVersion.Result.Result;
                        ConnectionAPI = true;
                    }
                    else if (appVersion.StatusCode.Equals(400) || appVersion.Result == null)
                    {
                        await PopupNavigation.Instance.PushAsync(PopUpActualizacionSC, true);
                        ConnectionAPI = false;
                    }
                }
                catch (Exception)
                {

                }

                // Removes the loader only if it is still on the popup stack, which avoids removing
                // a page that is already gone.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
            }
            else
            {
                PopUpActualizacion poupActualizacion = new PopUpActualizacion(PopUpActualizacion.ViewType.NO_INTERNET);
                await PopupNavigation.Instance.PushAsync(poupActualizacion, true);
                // The handler is attached after the popup is pushed; when the popup raises
                // actionInternet, the version check runs again.
                poupActualizacion.actionInternet += PoupActualizacion_actionInternet;
            }
        }

        private async void PoupActualizacion_actionInternet()
        {
            await IsCorrectVersionApp();
        }

        /// <summary>
        /// Facebook sign-in passes the same API and version gates and then runs the view model's
        /// command; the view model handles the rest of the flow.
        /// </summary>
        async void FacebookLogin()
        {
            try
            {
                if (!ConnectionAPI)
                {
                    await PopupNavigation.Instance.PushAsync(PopUpActualizacionSC, true);
                    // Clears the email-login guard as well, so a pending email login tap is not
                    // left blocked.
                    Homepage = false;
                    return;
                }

                if (!ValidVersion)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpActualizacion(PopUpActualizacion.ViewType.VERSION), true);
                    return;
                }
                vm.OnLoginFacebookCommand.Execute(null);
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "LoginPage.xaml.cs", "FacebookLogin"));
            }
        }

        /// <summary>
        /// Google sign-in, gated the same way as FacebookLogin.
        /// </summary>
        async void GoogleLogin()
        {
            try
            {
                if (!ConnectionAPI)
                {
                    await PopupNavigation.Instance.PushAsync(PopUpActualizacionSC, true);
                    Homepage = false;
                    return;
                }

                if (!ValidVersion)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpActualizacion(PopUpActualizacion.ViewType.VERSION), true);
                    return;
                }
                vm.OnLoginGoogleCommand.Execute(null);

            }
            catch (Exception e)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "LoginPage.xaml.cs", "GoogleLogin"));
            }
        }

        /// <summary>
        /// Apple sign-in, gated the same way as FacebookLogin.
        /// </summary>
        async void AppleLogin()
        {
            try
            {
                if (!ConnectionAPI)
                {
                    await PopupNavigation.Instance.PushAsync(PopUpActualizacionSC, true);
                    Homepage = false;
                    return;
                }

                if (!ValidVersion)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpActualizacion(PopUpActualizacion.ViewType.VERSION), true);
                    return;
                }
                vm.SignInWithAppleCommand.Execute(null);
                
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "LoginPage.xaml.cs", "AppleLogin"));
            }
        }
        #endregion

        #region Validaciones
        /// <summary>
        /// Returns true when input is missing or invalid, after showing the matching alert. Checks
        /// run in order: an empty or whitespace email, then the email format on the trimmed text,
        /// then an empty or whitespace password. Only the first failure is reported.
        /// </summary>
        async Task<bool> IsValuesNull()
        {
            try
            {
                if (string.IsNullOrEmpty(entryUsuario.Text) || string.IsNullOrWhiteSpace(entryUsuario.Text))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese un correo electrónico", Velnobex.Views.Popups.Type.Warning, false));
                    return true;
                }
                else
                if (!Methods.IsEmail(entryUsuario.Text.Trim()))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("El formato del correo electrónico no es valido", Velnobex.Views.Popups.Type.Error, false));
                    return true;
                }
                else
                if (string.IsNullOrEmpty(entrycontraseña.Text) || string.IsNullOrWhiteSpace(entrycontraseña.Text))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese la contraseña", Velnobex.Views.Popups.Type.Warning, false));
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "LoginPage.xaml.cs", "IsValuesNull"));
                // A failure inside validation is logged and returns false, so the login attempt
                // goes on.
                return false;
            }
        }

        /// <summary>
        /// Toggles password masking. While the text is masked the eye icon shows ic_visible_pass;
        /// while it is visible it shows ic_hidden_pass. The sender must be the Image, otherwise the
        /// Source assignment throws and is logged.
        /// </summary>
        async void Password_Tapped(object sender, EventArgs e)
        {
            try
            {
                Image OjoIcon = sender as Image;
                entrycontraseña.IsPassword = !entrycontraseña.IsPassword;
                if (entrycontraseña.IsPassword)
                    OjoIcon.Source = "ic_visible_pass";
                else
                    OjoIcon.Source = "ic_hidden_pass";
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "LoginPage.xaml.cs", "Password_Tapped"));
            }
        }
        #endregion
        #region PantallaCongelada

        protected override async void OnAppearing()
        {
            // A new no-connection popup is built on every appearance and used by all the gated
            // actions; it is created here rather than in the constructor.
            PopUpActualizacionSC = new PopUpActualizacion(PopUpActualizacion.ViewType.NO_CONEXION);

            PopUpActualizacionSC.actionConexion += PopUpActualizacionSC_actionConexion;

            App.Vista = "login";

            // The version and connection check finishes before base.OnAppearing runs, so the flags
            // are already set by then.
            await IsCorrectVersionApp();

            base.OnAppearing();
        }

        /// <summary>
        /// Retry callback from the no-connection popup: reruns the version check and then sets
        /// ConnectionAPI true whatever the check decided.
        /// </summary>
        private async void PopUpActualizacionSC_actionConexion(bool validVersion)
        {
            await IsCorrectVersionApp();
            ConnectionAPI = true;
        }
        #endregion

        /// <summary>
        /// Guest access: sends the platform and the hub socket connection id to the guest endpoint,
        /// stores the returned session and user as the current client, marks the user as a guest
        /// and opens the home page. When either transaction fails, nothing happens.
        /// </summary>
        async void Button_Clicked_1(object sender, EventArgs e)
        {
            // Any platform other than iOS is reported as Android.
            MobileOperatingSystemType os = Device.RuntimePlatform == Device.iOS ? MobileOperatingSystemType.IOS : MobileOperatingSystemType.Android;
            try
            {
                LoginInvitadoParametros parametros = new LoginInvitadoParametros()
                {
                    OS = os,
                    socketId = HubManager.Instance.SocketConnection.ConnectionId,
                };
                PopupPage loader = Methods.Loader();
                await PopupNavigation.Instance.PushAsync(loader, true);
                var trasnInvited = await UsuariosController.GetInvitado(parametros);
                await PopupNavigation.Instance.RemovePageAsync(loader, true);
                if (trasnInvited.IsSuccess() && trasnInvited.Result.IsSuccess())
                {
                    AppEnvironment.LogInCliente = new LogInCliente
                    {
                        MiSesion = trasnInvited.Result.Result.MiSesion,
                        MiUsuario = trasnInvited.Result.Result.MiUsuario
                    };
                    AppEnvironment.UserInvitado = true;
                    await Navigation.PushAsync(new Views.Redesign.Home());
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "LoginPage.xaml.cs", "Get Invitado"));
            }
        }

        /// <summary>
        /// On iOS only, focusing a field moves the page content up by 70 and unfocusing moves it
        /// back. Each focus is paired with an unfocus, so the offset returns to zero. For example,
        /// tapping email gives -70; moving to password gives +70 from the unfocus and -70 from the
        /// focus, still -70; dismissing the keyboard returns it to 0.
        /// </summary>
        void entrycontraseña_Focused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                Content.TranslationY -= 70;
            }
        }

        void entrycontraseña_Unfocused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                Content.TranslationY += 70;
            }
        }

        void entryUsuario_Focused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                Content.TranslationY -= 70;
            }
        }

        void entryUsuario_Unfocused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                Content.TranslationY += 70;
            }
        }
    }
}
