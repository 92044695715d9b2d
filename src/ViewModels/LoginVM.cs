/*
 * Runs every way a user can log in or sign up: email and password, Facebook, Google and Apple,
 * through one shared instance whose commands are bound once in the private constructor. Each
 * provider path first asks UsuariosController.ExisitCorreoClienteSocial how the email is
 * registered, then logs in, sends the user to the password screen, or registers the account and
 * then logs in. A successful login stores the server result in AppEnvironment, links the device
 * token to the user, saves preferences, pushes the pending phone number, saves the client and
 * opens the Home page. The code holds state across calls: the referral code from ValidateCode, the
 * phone in Telefono (which UpdatePhone uses and then clears), and two flags that stop a login from
 * starting again while one is running. The view follows progress through GoToWritePasswordEvent
 * and LoginCompleteEvent.
 */
using Acr.UserDialogs;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using Velnobex.Clases;
using Velnobex.Controller;
using Xamarin.Forms;
using Velnobex.Views;
using Plugin.FacebookClient;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Plugin.GoogleClient;
using System.Collections.Generic;
using Velnobex.Models;
using Rg.Plugins.Popup.Services;
using Velnobex.Views.Popups;
using System.Linq;
using MonkeyCache.FileStore;
using LiteDB;
using Xamarin.Essentials;
using Velnobex.DAO;
using Plugin.GoogleClient.Shared;
using Velnobex.Interfaces;
using Velnobex.Views.Popups.Tasks;
using Velnobex.Services;
using Sharpnado.Presentation.Forms.CustomViews;
using Type = Velnobex.Views.Popups.Type;

namespace Velnobex.ViewModels
{
    public class LoginVM : BaseViewModel
    {
        /// <summary>
        /// Codes returned as the second item by EmailIsSocial. CORREO_INEXISTENTE comes paired with
        /// false, and the others are matched together with the first item, so handlers always test
        /// both.
        /// </summary>
        public const int SIN_REDES_SOCIALES = 0;
        public const int CON_REDES_SOCIALES = 1;
        public const int CORREO_INEXISTENTE = 2;
        public const int UNDEFINED = 3;

        public delegate void GoToWritePassword(string email);
        public delegate void LoginComplete();
        /// <summary>
        /// Single shared instance; the private constructor means the commands and the Apple service
        /// are set up exactly once.
        /// </summary>
        public static LoginVM Instance { get; } = new LoginVM();
        /// <summary>
        /// Registration type ids that EmailIsSocialVelnobex passes through unchanged from
        /// id_tipo_registro. They share numbers with the codes above (GOOGLE and CORREO_INEXISTENTE
        /// are both 2), so only the bool in the tuple tells a missing email (false, 2) from a
        /// Google account (true, 2).
        /// </summary>
        const int GOOGLE = 2;
        const int FACEBOOK = 3;
        const int APPLE = 1;
        const int VELNOBEX = 0;

        #region Atributos
        private string telefono;
        /// <summary>
        /// Phone number entered with an email login. UpdatePhone sends it after a successful login
        /// and then sets it back to null, so each value is applied to one login at most.
        /// </summary>
        public string Telefono
        {
            get => telefono;
            set
            {
                var _value = value;
                if (string.Equals(telefono, _value, StringComparison.Ordinal)) return;
                telefono = _value;
                OnPropertyChanged(nameof(Telefono));
            }
        }

        /// <summary>
        /// Facebook client, the permissions it asks for, and the profile fields it requests. The
        /// Completed handler reads email, id, name and picture.data.url from these fields.
        /// </summary>
        private IFacebookClient facebookService = CrossFacebookClient.Current;
        private string[] facebookPermisions = new string[] { "email", "public_profile" };
        private string[] facebookRequestFields = new string[] { "id", "name", "email", "picture", "cover", "friends" };

        // GOOGLE SESION
        private IGoogleClientManager googleService = CrossGoogleClient.Current;

        public event EventHandler OnSignIn = delegate { };
        public event GoToWritePassword GoToWritePasswordEvent;
        public event LoginComplete LoginCompleteEvent;
        /// <summary>
        /// Guards against re-entry. ExcecuteLoginGoolge blocks a second Google prompt until
        /// LoginAsync returns. ExcecuteLogin blocks a second LogIn until the first one has finished
        /// its whole sequence.
        /// </summary>
        private bool ExcecuteLoginGoolge = true;
        private bool ExcecuteLogin = true;

        private Command<(string, string)> onLoginVelnobexCommand;
        public Command<(string, string)> OnLoginVelnobexCommand
        {
            get { return onLoginVelnobexCommand; }
            set
            {
                var _value = value;
                if (object.Equals(OnLoginVelnobexCommand, _value)) return;
                onLoginVelnobexCommand = _value;
                OnPropertyChanged(nameof(OnLoginVelnobexCommand));
            }
        }

        private Command<(string, string, string)> onLoginVelnobexUpdatePhoneCommand;
        public Command<(string, string, string)> OnLoginVelnobexUpdatePhoneCommand
        {
            get { return onLoginVelnobexUpdatePhoneCommand; }
            set
            {
                var _value = value;
                if (object.Equals(OnLoginVelnobexUpdatePhoneCommand, _value)) return;
                onLoginVelnobexUpdatePhoneCommand = _value;
                OnPropertyChanged(nameof(OnLoginVelnobexUpdatePhoneCommand));
            }
        }
        private Command onLoginFacebookCommand;
        public Command OnLoginFacebookCommand 
        {
            get { return onLoginFacebookCommand; }
            set
            {
                var _value = value;
                if (object.Equals(onLoginFacebookCommand, _value)) return;
                onLoginFacebookCommand = _value;
                OnPropertyChanged(nameof(OnLoginFacebookCommand));
            }
        }

        private Command onLogoutFacebookCommand;
        public Command OnLogoutFacebookCommand
        {
            get { return onLogoutFacebookCommand; }
            set
            {
                var _value = value;
                if (object.Equals(onLogoutFacebookCommand, _value)) return;
                onLogoutFacebookCommand = _value;
                OnPropertyChanged(nameof(OnLogoutFacebookCommand));
            }
        }

        private Command onLoginGoogleCommand;
        public Command OnLoginGoogleCommand
        {
            get { return onLoginGoogleCommand; }
            set
            {
                var _value = value;
                if (object.Equals(onLoginGoogleCommand, _value)) return;
                onLoginGoogleCommand = _value;
                OnPropertyChanged(nameof(OnLoginGoogleCommand));
            }
        }
        private Command onLogoutGoogleCommand;
        public Command OnLogoutGoogleCommand
        {
            get { return onLogoutGoogleCommand; }
            set
            {
                var _value = value;
                if (object.Equals(onLogoutGoogleCommand, _value)) return;
                onLogoutGoogleCommand = _value;
                OnPropertyChanged(nameof(OnLogoutGoogleCommand));
            }
        }

        // Apple
        string code = null;
        IAppleSignInService appleSignInService;
        /// <summary>
        /// False when no IAppleSignInService is registered for the platform, because the service is
        /// then null.
        /// </summary>
        public bool IsAppleSignInAvailable => appleSignInService?.IsAvailable ?? false;

        Command signInWithAppleCommand;
        public Command SignInWithAppleCommand
        {
            get => signInWithAppleCommand;
            set
            {
                var _value = value;
                if (object.Equals(SignInWithAppleCommand, _value)) return;
                signInWithAppleCommand = _value;
                OnPropertyChanged(nameof(SignInWithAppleCommand));
            }
        }
        #endregion
        /// <summary>
        /// Resolves the platform Apple service and binds each command to its handler. The Velnobex
        /// commands take (email, password) and (email, password, phone) tuples.
        /// </summary>
        private LoginVM()
        {
            appleSignInService = DependencyService.Get<IAppleSignInService>();
            SignInWithAppleCommand = new Command(OnAppleSignInRequest);
            OnLoginFacebookCommand = new Command(GetUserFacebookData);
            OnLogoutFacebookCommand = new Command(LogOutFacebook);
            OnLoginGoogleCommand = new Command(GetUserGoogleData);
            OnLogoutGoogleCommand = new Command(LogOutGoogle);
            OnLoginVelnobexCommand = new Command<(string, string)>(LoginVelnobex);
            OnLoginVelnobexUpdatePhoneCommand = new Command<(string, string, string)>(LoginUpdateVelnobex);
        }

        #region Apple
        /// <summary>
        /// Entry point for Apple sign-in. A null account ends the flow with no message. An account
        /// without an email goes straight to LoginApple by Apple id, because registration in
        /// SignInApple needs the email. Errors are only logged.
        /// </summary>
        private async void OnAppleSignInRequest()
        {
            try
            {
                var appleUser = await appleSignInService.SignInAsync();

                if (appleUser is null)
                {
                    return;
                }

                if (!appleUser.IsAvailable)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("La versión de iOS del dispositivo no es compatible con el inicio de sesión de apple.",Type.Warning));
                    return;
                }

                if (appleUser.Email == null)
                {
                    LoginApple(appleUser);
                }
                else
                {
                    SignInApple(appleUser);
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message + ex.StackTrace, nameof(LoginVM), nameof(OnAppleSignInRequest)));
            }
        }

        /// <summary>
        /// Registers an Apple user by email, unless the lookup shows the email already belongs to
        /// an Apple account (type 1), in which case it logs in instead. The referral code prompt is
        /// awaited before the loader is pushed, so the code popup is not covered by the loader. The
        /// new account uses the Apple UserId as its password and the email as its name.
        /// </summary>
        private async void SignInApple(AppleAccount appleUser)
        {
            var loader = Methods.Loader();
            try
            {
                var reponse = await EmailIsSocialVelnobex(appleUser.Email);
                if (reponse.Item1 && reponse.Item2 == APPLE)
                {
                    LoginApple(appleUser);
                    return;
                }

                await ValidateCode();
                await PopupNavigation.Instance.PushAsync(loader);

                var data = new ClienteSignUpApple
                {
                    apellidos = string.Empty,
                    appleID = appleUser.UserId,
                    celular = string.Empty,
                    codigoVelnobex = code ?? null,
                    contraseña = appleUser.UserId,
                    correo = appleUser.Email,
                    foto = string.Empty,
                    nombre = appleUser.Email
                };

                var response = await UsuariosController.RegisterAppleUser(data, AppEnvironment.IdSocio);
                // The outer check covers the transport call and the inner check covers the
                // server's own result. Each failure shows its Log and removes the loader before
                // returning.
                if (!response.IsSuccess())
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(response.Log, Type.Error));
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    return;
                }

                if (!response.Result.IsSuccess())
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(response.Result.Log, Type.Error));
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    return;
                }
                await PopupNavigation.Instance.RemovePageAsync(loader);
                LoginApple(appleUser);
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message + ex.StackTrace, nameof(LoginVM), nameof(SignInApple)));
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
            }
        }

        /// <summary>
        /// Logs in by Apple id. Any existing Apple session for that id is logged out on the server
        /// first. LoginApple and SignInApple can call each other: a missing account sends the user
        /// here to SignInApple, and a successful registration there comes back here.
        /// </summary>
        private async void LoginApple(AppleAccount appleUser)
        {
            var loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader);
                string tokenFireBase = DependencyService.Get<IGetDeviceId>().GetID();
                var logInParametros = new LogInApple()
                {
                    appleID = appleUser.UserId,
                    socketId = HubManager.Instance.SocketConnection.ConnectionId,
                    tokenDispositivo = tokenFireBase,
                    version = AppInfo.VersionString
                };

                await UsuariosController.LogoutAppleUser(logInParametros.appleID);

                var response = await UsuariosController.LoginAppleUser(logInParametros, AppEnvironment.IdSocio);

                if (!response.IsSuccess())
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(response.Log, Type.Error));
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    return;
                }

                if (!response.Result.IsSuccess())
                {
                    // This exact server message is the only sign that no account exists. Any other
                    // wording is shown as a plain error and does not start registration.
                    if (response.Result.Log == "No existe una cuenta creada con este correo, créala ahora.")
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        SignInApple(appleUser);
                        return;
                    }
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(response.Result.Log, Type.Error));
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    return;
                }

                var result = response.Result.Result;

                AppEnvironment.LogInCliente = result;
                AppEnvironment.MiUsuario = result.MiUsuario;
                // Copies the registroManual flag from MiUsuario onto the nested Usuario object, so
                // code that reads Usuario sees the same value.
                AppEnvironment.MiUsuario.Usuario.registroManual = AppEnvironment.MiUsuario.registroManual;

                // Links the device token to the user id that was just returned.
                DependencyService.Get<IGetDeviceId>().SetIdFirebase(tokenFireBase, result.MiUsuario.id_usuario);
                SavePreferences();
                // UpdatePhone is awaited before SaveClient, so the saved client already holds the
                // updated celular. SavePreferences is async void and runs without being awaited.
                await UpdatePhone();
                Methods.SaveClient(AppEnvironment.MiUsuario);

                await PopupNavigation.Instance.RemovePageAsync(loader);
                await Application.Current.MainPage.Navigation.PushAsync(new Views.Redesign.Home());
            }
            catch(Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message + ex.StackTrace, nameof(LoginVM), nameof(LoginApple)));
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
            }
        }

        private void SaveDataCache(AppleAccount appleUser)
        {
            try
            {
                Barrel.Current.Add("AppleDataUser", appleUser, TimeSpan.FromDays(30));
            }
            catch (Exception)
            {
            }
        }

        private void SaveData(AppleAccount appleUser)
        {
            if (AppleAccountDAO.Instance.Collection.FindOne(x => x.UserId == appleUser.UserId) == null)
            {
                AppleAccountDAO.Instance.Collection.Insert(appleUser);
            }
        }

        private AppleAccount GetUserByAppleUserID(string appleUserID)
        {
            var account = AppleAccountDAO.Instance.Collection.FindOne(x => x.UserId.Equals(appleUserID));
            return account;
        }
        #endregion

        #region Facebook
        /// <summary>
        /// Logs out of Facebook first, then subscribes the handler before asking for data. The
        /// handler unsubscribes itself in its finally block, so one request gets one handler call.
        /// </summary>
        private async void GetUserFacebookData()
        {
            OnLogoutFacebookCommand.Execute(null);
            facebookService.OnUserData += FacebookService_OnUserData;
            await facebookService.RequestUserDataAsync(facebookRequestFields, facebookPermisions);
        }

        /// <summary>
        /// Handles the Facebook profile result. On Completed, the email's registration code picks
        /// the branch: log in, go to the password screen, or register with the Facebook id as the
        /// password.
        /// </summary>
        private async void FacebookService_OnUserData(object sender, FBEventArgs<string> e)
        {
            try
            {
                if (e == null) return;

                switch (e.Status)
                {
                    case FacebookActionStatus.Completed:
                        var facebookProfile = JObject.Parse(e.Data);
                        var email = facebookProfile["email"].ToString();
                        var id = facebookProfile["id"].ToString();
                        var nombre = facebookProfile["name"].ToString();
                        var picture = string.Format("{0}", facebookProfile["picture"]["data"]["url"]);
                        var response = await EmailIsSocial(email);

                        if (response.Item1 && response.Item2 == CON_REDES_SOCIALES)
                        {
                            LogIn(email, id, AccountType.Facebook);
                        }
                        else if(response.Item1 && response.Item2 == SIN_REDES_SOCIALES)
                        {
                            // The password dialog opens only when no DialogTask is already on the
                            // popup stack, so repeated callbacks do not stack dialogs. The
                            // password screen is opened through GoToWritePasswordEvent after the
                            // dialog closes.
                            if (PopupNavigation.Instance.PopupStack.FirstOrDefault(page => page.GetType() == typeof(DialogTask)) == null)
                            {
                                await new DialogTask("Tu correo ya está registrado. Ingresa la contraseña para acceder a tu cuenta", "Aceptar", DialogTask.Tasks.WRITE_PASSWORD).ShowDialog();
                                GoToWritePasswordEvent?.Invoke(email);
                            }
                        }
                        else if (!response.Item1 && response.Item2 == CORREO_INEXISTENTE)
                        {
                            SignIn(email, id, nombre, picture, AccountType.Facebook);
                        }
                        else if (response.Item1 && response.Item2 == UNDEFINED)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Error inserperado. Intente de nuevo.", Type.Error));
                        }
                        
                        break;
                    case FacebookActionStatus.Unauthorized:
                        await Application.Current.MainPage.DisplayAlert("Unauthorized", e.Message, "Ok");
                        break;
                    case FacebookActionStatus.Error:
                        await Application.Current.MainPage.DisplayAlert("Error", e.Message, "Ok");
                        break;
                    case FacebookActionStatus.Canceled:
                        break;
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message + ex.StackTrace, nameof(LoginVM), nameof(FacebookService_OnUserData)));
            }
            finally
            {
                // Runs for every status and for exceptions too, so the next GetUserFacebookData
                // starts with only its own subscription.
                facebookService.OnUserData -= FacebookService_OnUserData;
            }
        }

        /// <summary>
        /// Uses CrossFacebookClient.Current directly, the same source the facebookService field was
        /// set from.
        /// </summary>
        private void LogOutFacebook()
        {
            if (CrossFacebookClient.Current.IsLoggedIn)
                CrossFacebookClient.Current.Logout();
        }
        #endregion

        #region Google
        /// <summary>
        /// Starts Google login once at a time. The flag is set back to true after LoginAsync
        /// returns or throws. On an exception the handler is unsubscribed here, because
        /// GoogleService_OnLogin would not run.
        /// </summary>
        private async void GetUserGoogleData()
        {
            if (ExcecuteLoginGoolge == false)
            {
                return;
            }
            ExcecuteLoginGoolge = false;
            try
            {
                OnLogoutGoogleCommand.Execute(null);
                googleService.OnLogin += GoogleService_OnLogin;
                await googleService.LoginAsync();
            }
            catch (Exception ex)
            {
                googleService.OnLogin -= GoogleService_OnLogin;
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "LoginVM.cs", "GetUserGoogleData"));
            }
            ExcecuteLoginGoolge = true;
        }

        private async void GoogleService_OnLogin(object sender, GoogleClientResultEventArgs<GoogleUser> e)
        {
            switch (e.Status)
            {
                case GoogleActionStatus.Completed:
                    // Serializes GoogleUser and reads the values back through JObject by their
                    // property names (Id, Email, Name, Picture, FamilyName). ToString throws if a
                    // key is missing.
                    var googleProfile = JObject.Parse(JsonConvert.SerializeObject(e.Data));
                    var id = googleProfile["Id"].ToString();
                    var email = googleProfile["Email"].ToString();
                    var nombre = googleProfile["Name"].ToString();
                    var picture = googleProfile["Picture"].ToString();
                    var familyName = googleProfile["FamilyName"].ToString();
                    var response = await EmailIsSocial(email);

                    if (response.Item1 && response.Item2 == CON_REDES_SOCIALES)
                    {
                        LogIn(email, id, AccountType.Google);
                    }
                    else if (response.Item1 && response.Item2 == SIN_REDES_SOCIALES)
                    {
                        if (PopupNavigation.Instance.PopupStack.FirstOrDefault(page => page.GetType() == typeof(DialogTask)) == null)
                        {
                            await new DialogTask("Tu correo ya está registrado. Ingresa la contraseña para acceder a tu cuenta", "Aceptar", DialogTask.Tasks.WRITE_PASSWORD).ShowDialog();
                            GoToWritePasswordEvent?.Invoke(email);
                        }
                    }
                    else if (!response.Item1 && response.Item2 == CORREO_INEXISTENTE)
                    {
                        // Same branching as the Facebook handler. The Google id becomes the
                        // password, and FamilyName is passed on so it fills apellidos in the
                        // registration.
                        SignIn(email, id, nombre, picture, AccountType.Google, familyName);
                    }
                    else if (response.Item1 && response.Item2 == UNDEFINED)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Error inserperado. Intente de nuevo.", Type.Error));
                    }
                    
                    break;
                case GoogleActionStatus.Canceled:
                    break;
                case GoogleActionStatus.Unauthorized:
                    break;
                case GoogleActionStatus.Error:
                    break;
            }
            // Unsubscribes after every status, so each LoginAsync gets exactly one handled result.
            googleService.OnLogin -= GoogleService_OnLogin;
        }

        /// <summary>
        /// The command parameter is ignored. Logout happens only when a Google session is active.
        /// </summary>
        private void LogOutGoogle(object obj)
        {
            if (googleService.IsLoggedIn)
            {
                googleService.Logout();
            }
        }
        #endregion

        // Methods

        private async Task ValidateCode()
        {
            // Stores the referral popup's result in code, which both SignIn and SignInApple send
            // as codigoVelnobex. The value stays until the next call replaces it.
            code = await new PopUpCodeReference().ShowDialog();
        }

        /// <summary>
        /// Tuple is (email, password, phone). The phone goes into Telefono first so that
        /// UpdatePhone can send it once the login succeeds.
        /// </summary>
        private void LoginUpdateVelnobex((string, string, string) obj)
        {
            try
            {
                Telefono = obj.Item3;
                LoginVelnobex((obj.Item1, obj.Item2));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Email/password login. The email's registration type decides what happens. If the email
        /// belongs to a social provider, the user is offered that provider's login.
        /// LoginCompleteEvent is raised in these branches, because only the Velnobex branch reaches
        /// LogIn, which raises the event itself.
        /// </summary>
        private async void LoginVelnobex((string, string) data)
        {
            try
            {

                var response = await EmailIsSocialVelnobex(data.Item1);
                if (response.Item1 && response.Item2 == GOOGLE)
                {
                    int option = await new DialogTask("Tu correo ya fue registrado con Google.", "Iniciar Sesión", DialogTask.Tasks.LOGIN).ShowDialog();
                    // The provider login starts only when the dialog returns the LOGIN option. Any
                    // other result just finishes the attempt.
                    if (option == (int)DialogTask.Tasks.LOGIN)
                    {
                        OnLoginGoogleCommand.Execute(null);
                    }
                    LoginCompleteEvent?.Invoke();
                }
                else if (response.Item1 && response.Item2 == FACEBOOK)
                {
                    int option = await new DialogTask("Tu correo ya fue registrado con Facebook.", "Iniciar Sesión", DialogTask.Tasks.LOGIN).ShowDialog();
                    if (option == (int)DialogTask.Tasks.LOGIN)
                    {
                        OnLoginFacebookCommand.Execute(null);
                    }
                    LoginCompleteEvent?.Invoke();
                }else if (response.Item1 && response.Item2 == APPLE)
                {
                    int option = await new DialogTask("Tu correo ya fue registrado con Apple ID.", "Iniciar Sesión", DialogTask.Tasks.LOGIN).ShowDialog();
                    if (option == (int)DialogTask.Tasks.LOGIN)
                    {
                        SignInWithAppleCommand.Execute(null);
                    }
                    LoginCompleteEvent?.Invoke();
                }
                else if (!response.Item1)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("El correo ingresado no esta registrado.", Type.Error));
                    LoginCompleteEvent?.Invoke();
                }
                else if (response.Item1 && response.Item2 == VELNOBEX)
                {
                    LogIn(data.Item1, data.Item2, AccountType.Velnobex);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Consulta el tipo de registro del correo
        /// </summary>
        /// <param name="email"></param>
        /// <returns>
        /// 0. no tiene registro social
        /// 1. tiene registro social
        /// 2. El correo puede ser registrado
        /// 3. Indefinido
        /// </returns>
        async Task<(bool, int)> EmailIsSocial(string email)
        {
            try
            {
                // Trace: a transport failure shows the Log and falls through to (false,
                // UNDEFINED). An inner failure with StatusCode 404 gives (false,
                // CORREO_INEXISTENTE). Any other inner failure also gives (false, UNDEFINED). On
                // success, registroManual false gives CON_REDES_SOCIALES and true gives
                // SIN_REDES_SOCIALES.
                var response = await UsuariosController.ExisitCorreoClienteSocial(email);
                if (response.IsSuccess())
                {
                    if (response.Result.IsSuccess())
                    {
                        if (!response.Result.Result.registroManual)
                        {
                            return (true, CON_REDES_SOCIALES);
                        }
                        else
                        {
                            return (true, SIN_REDES_SOCIALES);
                        }
                        
                    }
                    else if(response.Result.StatusCode == 404)
                    {
                        return (false, CORREO_INEXISTENTE);
                    }
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(response.Log, Type.Error));
                }
            }
            catch (Exception)
            {
            }
            return (false, UNDEFINED);
        }

        /// <summary>
        /// Same lookup as EmailIsSocial, but on success it returns the raw id_tipo_registro, which
        /// is compared with VELNOBEX, APPLE, GOOGLE and FACEBOOK. The not-found and fallback
        /// results are the same as in EmailIsSocial.
        /// </summary>
        async Task<(bool, int)> EmailIsSocialVelnobex(string email)
        {
            try
            {
                var response = await UsuariosController.ExisitCorreoClienteSocial(email);
                if (response.IsSuccess())
                {
                    if (response.Result.IsSuccess())
                    {
                        return (true, response.Result.Result.id_tipo_registro);
                    }
                    else if (response.Result.StatusCode == 404)
                    {
                        return (false, CORREO_INEXISTENTE);
                    }
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(response.Log, Type.Error));
                }
            }
            catch (Exception)
            {
            }
            return (false, UNDEFINED);
        }
        /// <summary>
        /// Registers a social account and then logs in with the same email and password. For
        /// Facebook and Google the password is the provider id. The referral prompt comes before
        /// the loader. The loader is removed whether or not registration throws, because the catch
        /// ends the error there. LogIn runs only when both the outer and inner results succeed.
        /// </summary>
        private async void SignIn(string email, string password, string name, string image, AccountType accountType, string familyName = null)
        {
            await ValidateCode();
            var Loader = Methods.Loader();
            await PopupNavigation.Instance.PushAsync(Loader);
            try
            {
                var data = new NuevoCliente
                {
                    correo = email,
                    contraseña = password,
                    nombre = name,
                    apellidos = familyName ?? string.Empty,
                    foto = image,
                    id_tipo_registro = accountType,
                    codigoVelnobex = code ?? null
                };
                var response = await UsuariosController.Register(data, AppEnvironment.IdSocio);

                if (response.IsSuccess() && response.Result.IsSuccess())
                {
                    LogIn(email, password, accountType);
                }
            }
            catch (Exception)
            {
            }
            await PopupNavigation.Instance.RemovePageAsync(Loader);
        }
        /// <summary>
        /// Common login step for every account type except Apple. The ExcecuteLogin flag drops any
        /// call made while one is running. After any outcome, success, server error or exception,
        /// the loader is removed, the flag is reset and LoginCompleteEvent is raised.
        /// </summary>
        private async void LogIn(string correo, string contraseña, AccountType accountType)
        {
            if (ExcecuteLogin == false)
            {
                return;
            }
            ExcecuteLogin = false;
            var Loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(Loader);

                string tokenFireBase = DependencyService.Get<IGetDeviceId>().GetID();
                // Builds a one-item list, and only its first entry is sent. Latitude and longitude
                // are sent as "0".
                var logInParametros = new List<LogInParametros>()
                {
                    new LogInParametros()
                    {
                        correo = correo ?? string.Empty,
                        contraseña = contraseña,
                        socketId = HubManager.Instance.SocketConnection.ConnectionId,
                        tokenDispositivo = tokenFireBase,
                        AccountType =  accountType,
                        latitud = "0",
                        longitud = "0"
                    },
                };

                var res = await UsuariosController.GetSessionLogout(correo, contraseña, 2, AppEnvironment.IdSocio);
                // When the session check result is true, the existing session for these
                // credentials is logged out before the new login.
                if (res.Result.Result)
                {
                    await LogOut(correo, contraseña);
                }

                var response = await UsuariosController.LoginCliente(logInParametros.First(), AppEnvironment.IdSocio);

                if (response.IsSuccess())
                {
                    if (response.Result.IsSuccess())
                    {
                        var result = response.Result.Result;

                        AppEnvironment.LogInCliente = result;
                        AppEnvironment.MiUsuario = result.MiUsuario;
                        AppEnvironment.MiUsuario.Usuario.registroManual = AppEnvironment.MiUsuario.registroManual;

                        DependencyService.Get<IGetDeviceId>().SetIdFirebase(tokenFireBase, result.MiUsuario.id_usuario);
                        SavePreferences();
                        await UpdatePhone();
                        Methods.SaveClient(AppEnvironment.MiUsuario);

                        await Application.Current.MainPage.Navigation.PushAsync(new Views.Redesign.Home());
                    }
                    else
                    {
                        // This exact server message opens the inactive-delivery popup. Any other
                        // inner failure message is shown in an error dialog.
                        if (response.Result.Log == "La delivery está inactiva")
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpDeliveryNotActive());
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog(response.Result.Log, Type.Error));
                        }
                    }
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(response.Log, Type.Error));
                }
            }
            catch (Exception ee)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ee.Message, "LoginPage.xaml.cs", "Login"));
            }
            await PopupNavigation.Instance.RemovePageAsync(Loader);
            ExcecuteLogin = true;
            LoginCompleteEvent?.Invoke();
        }

        /// <summary>
        /// Sends a logout for the given email and password. LogIn calls it when an existing session
        /// is found.
        /// </summary>
        async Task LogOut(string correo, string pass)
        {
            var logout = new UsuarioLogOut()
            {
                correo = correo,
                contraseña = pass
            };
            await UsuariosController.LogOut(logout);
        }

        /// <summary>
        /// Sends the account settings with the phone. A non-empty Telefono is trimmed and used, for
        /// example " 5551234 " becomes "5551234". If Telefono is null or empty, the phone already
        /// on the user is sent again. Telefono is cleared before the request, and the local celular
        /// changes only when the update succeeds.
        /// </summary>
        private async Task UpdatePhone()
        {
            try
            {
                var cuentaCliente = new ConfiguracionCuentaCliente()
                {
                    contraseña = AppEnvironment.MiUsuario.Usuario.contraseña,
                    fechaNacimiento = AppEnvironment.MiUsuario.fechaNacimiento,
                    id_usuario = AppEnvironment.LogInCliente.MiUsuario.id_usuario,
                    foto = AppEnvironment.LogInCliente.MiUsuario.foto,
                    celular = string.IsNullOrEmpty(Telefono) ? AppEnvironment.MiUsuario.Usuario.celular : Telefono.Trim()
                };
                Telefono = null;

                var response = await CoreController.UpdateAccount(cuentaCliente);
                if (response.IsSuccess())
                {
                    AppEnvironment.MiUsuario.Usuario.celular = cuentaCliente.celular;
                }
            }
            catch (Exception ee)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ee.Message, "UpdatePhone.xaml.cs", "UpdatePhone"));
            }
        }

        /// <summary>
        /// Saves the email in Preferences and the password in SecureStorage. Callers do not await
        /// it, so a storage error is only logged and does not stop the login.
        /// </summary>
        private async void SavePreferences()
        {
            try
            {
                Xamarin.Essentials.Preferences.Set("email", AppEnvironment.MiUsuario.Usuario.correo);
                await Xamarin.Essentials.SecureStorage.SetAsync("pass", AppEnvironment.MiUsuario.Usuario.contraseña);
            }
            catch (Exception ee)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ee.Message, "LoginPage.xaml.cs", "SavePreferences"));
            }
        }
    }
}
