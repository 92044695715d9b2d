/*
 * A Xamarin.Forms page for signing up, either through a form of email, name and password or
 * through Facebook, Google or Apple sign-in. Either way, the user can attach an optional reference
 * code by typing it, scanning a QR code with the camera or decoding one from a gallery image. The
 * constructor binds the page to the shared LoginVM, decides from stored configuration whether the
 * reference-code button shows, wires the commands and starts loading links. For the form,
 * btnCreateAccount_Clicked validates the fields and asks EmailIsSocial whether the email is
 * already registered. A registered email leads to the matching provider's login offer; otherwise
 * the reference code is verified and CreateAccountAsync is called. The handlers share the fields
 * createAcc, isPageOpen, code, codeReference and ValidCode.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Models;
using Velnobex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velnobex.Controller;
using Velnobex.DAO;
using System.Linq;
using Velnobex.Views.Popups;
using Velnobex.Views.Popups.Tasks;
using System.IO;
using Velnobex.Interfaces;
using Plugin.Media;
using LeoJHarris.FormsPlugin.Abstractions;
using Rg.Plugins.Popup.Pages;

namespace Velnobex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateAccountV2 : ContentPage
    {
        #region VARIABLES

        /// <summary>
        /// Each command property follows the same pattern: assigning the instance already held
        /// returns early; otherwise the backing field is replaced and a change notification is
        /// raised so bindings pick up the new command.
        /// </summary>
        public ICommand OpenHelpCommand
        {
            get => open_help_command;
            set
            {
                if (Equals(open_help_command, value))
                    return;

                open_help_command = value;
                OnPropertyChanged(nameof(OpenHelpCommand));
            }
        }
        public ICommand FacebookLoginCommand
        {
            get => facebookLoginCommand;
            set
            {
                if (Equals(facebookLoginCommand, value))
                    return;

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
                    return;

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
                    return;

                appleLoginCommand = value;
                OnPropertyChanged(nameof(AppleLoginCommand));
            }
        }

        private ICommand open_help_command;
        private ICommand facebookLoginCommand;
        private ICommand googleLoginCommand;
        private ICommand appleLoginCommand;
        /// <summary>
        /// Set while the QR action sheet is being built and cleared again afterwards and when the
        /// scanner page disappears.
        /// </summary>
        private bool isPageOpen;

        /// <summary>
        /// Re-entry guard for btnCreateAccount_Clicked: while true, a second tap returns at once,
        /// so only one creation attempt runs at a time.
        /// </summary>
        private bool createAcc;
        /// <summary>
        /// Reference code returned by the PopUpCodeReference dialog, passed in the CreateHelper of
        /// each social sign-up.
        /// </summary>
        private string code;

        private AppleLoginVM appleVm;
        private LoginFacebookVM fbvm;
        private LoginGoogleVM glvm;
        LoginVM vm;

        /// <summary>
        /// Second values of the EmailIsSocial result. Only CORREO_INEXISTENTE and UNDEFINED are
        /// returned directly, and always paired with false; a registered email instead carries the
        /// server's id_tipo_registro with true. So a socialType of 3 from UNDEFINED never matches
        /// the Facebook branch, which also requires emailIsSocial.
        /// </summary>
        public const int SIN_REDES_SOCIALES = 0;
        public const int CON_REDES_SOCIALES = 1;
        public const int CORREO_INEXISTENTE = 2;
        public const int UNDEFINED = 3;

        /// <summary>
        /// Set by the QR and gallery paths: true only when the validation reply's StatusCode is
        /// 200, false for any other status.
        /// </summary>
        private bool ValidCode;
        /// <summary>
        /// Last decoded QR value; it is also copied into entryReferenceCode, so the form's create
        /// path uses it.
        /// </summary>
        private string codeReference;
        #endregion

        #region CONSTRUCTOR
        public CreateAccountV2()
        {
            InitializeComponent();

            // When no partner id is known yet, fetching it starts in the background and the
            // constructor continues without waiting, so the lookups below use whatever IdSocio
            // holds at that moment.
            if (AppEnvironment.IdSocio == default)
                getIdSocAsync();

            BindingContext = LoginVM.Instance;

            // Finds the stored configuration for the current partner id and its service entry of
            // type 5. The reference-code button is shown only when that entry exists and is
            // active, so a missing configuration row or entry hides it.
            var flagCode = ConfiguracionesAppDAO.Instance.Collection.FindOne(x => x.ID == AppEnvironment.IdSocio)?.listaServicios.Find(x => x.idTipoServicio == 5);
            buttonCodeReference.IsVisible = flagCode is null ? false : flagCode.activo;

            // vm is the same LoginVM instance as the binding context; the duplicate-email dialogs
            // in the create handler run its provider login commands.
            vm = BindingContext as LoginVM;

            OpenHelpCommand = new Command(OpenHelp);

            AppleLoginCommand = new Command(AppleCommand);
            GoogleLoginCommand = new Command(GoogleCommand);
            FacebookLoginCommand = new Command(FacebookCommand);

            // Runs as async void, so the constructor returns before the links arrive.
            GetLinks();
        }
        #endregion

        /// <summary>
        /// Requests app info for this package and, only when both the outer and inner transaction
        /// report success, stores the first entry's id_socio as the partner id.
        /// </summary>
        async Task getIdSocAsync()
        {
            Transaction<Transaction<List<ApplicationInfo>>> transaction = await InformacionController.GetAppInfo(AppInfo.PackageName);
            if (transaction.IsSuccess() && transaction.Result.IsSuccess())
                AppEnvironment.IdSocio = transaction.Result.Result.FirstOrDefault().id_socio;
        }

        #region METODOS REDES SOCIALES

        private List<SocioLinks> _LINKS;
        private List<SocioLinks> Links
        {
            get => _LINKS;
            set
            {
                if (Equals(_LINKS, value)) return;

                _LINKS = value;
                OnPropertyChanged(nameof(Links));
            }
        }

        /// <summary>
        /// Requests links with argument 2 and keeps only entries whose link has visible text. For
        /// example, entries with links "a" and " " leave one. Any exception is swallowed, so Links
        /// keeps its previous value and the page still loads.
        /// </summary>
        async void GetLinks()
        {
            try
            {
                Transaction<Transaction<List<SocioLinks>>> transaction = await InformacionController.GetLinks(2);

                if (transaction.IsSuccess() && transaction.Result.IsSuccess())
                {
                    var selec = transaction.Result.Result;
                    selec.RemoveAll(x => string.IsNullOrWhiteSpace(x.link));
                    Links = selec;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Shows the reference-code dialog before checking the terms checkbox, so the code is asked
        /// for even when the terms were not accepted. The view model is created on first use and
        /// reused; it receives a CreateHelper with IsLogin false, the dialog's code and an empty
        /// phone number.
        /// </summary>
        async void FacebookCommand(object obj)
        {
            await ValidateCode();

            if (!rbAvisos.IsChecked)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Primero debe aceptar términos y condiciones", Views.Popups.Type.Error));
                return;
            }

            if (fbvm == null)
                fbvm = new LoginFacebookVM();

            CreateHelper createHelper = new CreateHelper()
            {
                IsLogin = false,
                CodeReference = code,
                Celular = string.Empty,
            };

            fbvm.OnLoginCommand.Execute(createHelper);
        }

        /// <summary>
        /// Same order as the Facebook flow: code dialog first, then the terms check, then a lazily
        /// created Google view model gets the CreateHelper.
        /// </summary>
        async void GoogleCommand(object obj)
        {
            await ValidateCode();

            if (!rbAvisos.IsChecked)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Primero debe aceptar términos y condiciones", Views.Popups.Type.Error));
                return;
            }

            if (glvm == null)
                glvm = new LoginGoogleVM();

            CreateHelper createHelper = new CreateHelper()
            {
                IsLogin = false,
                CodeReference = code,
                Celular = string.Empty,
            };

            glvm.OnLoginCommand.Execute(createHelper);
        }

        /// <summary>
        /// Unlike the Facebook and Google flows, the terms check comes first, so declining the
        /// terms never opens the code dialog.
        /// </summary>
        async void AppleCommand(object obj)
        {
            if (!rbAvisos.IsChecked)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Primero debe aceptar términos y condiciones", Views.Popups.Type.Error));
                return;
            }

            await ValidateCode();

            if (appleVm == null)
                appleVm = new AppleLoginVM();

            CreateHelper createHelper = new CreateHelper()
            {
                IsLogin = false,
                CodeReference = code,
                Celular = string.Empty,
            };

            appleVm.SignInWithAppleCommand.Execute(createHelper);
        }

        #endregion

        /// <summary>
        /// Overwrites code with each dialog result, so every social attempt asks again and never
        /// reuses an earlier code.
        /// </summary>
        async Task ValidateCode()
        {
            code = await new PopUpCodeReference().ShowDialog();
        }

        async void OpenHelp(object obj)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopUpHelpVelnobexPoints(), true);
        }

        /// <summary>
        /// Toggles the reference-code input and recolours the button: the first colour while the
        /// input is hidden, the second while it is shown.
        /// </summary>
        void ShowInputCode_Clicked(object sender, EventArgs e)
        {
            if (stackCodeReference.IsVisible)
            {
                stackCodeReference.IsVisible = false;
                buttonCodeReference.BorderColor = Color.FromHex("#00916E");
                buttonCodeReference.TextColor = Color.FromHex("#00916E");
            }
            else
            {
                stackCodeReference.IsVisible = true;
                buttonCodeReference.BorderColor = Color.FromHex("#9BB9D3");
                buttonCodeReference.TextColor = Color.FromHex("#9BB9D3");
            }
        }

        /// <summary>
        /// The action sheet is shown without awaiting, so isPageOpen is cleared right after it
        /// appears. The guard only covers building it. Failures are sent to the error log rather
        /// than shown.
        /// </summary>
        async void ReaderQR_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!isPageOpen)
                {
                    isPageOpen = true;

                    var config = new ActionSheetConfig()
                      .SetUseBottomSheet(true);

                    config.Message = "Opciones";
                    config.Title = "Escoge una opción";
                    config.SetCancel("Cancelar");
                    // Choosing an option runs OpenQR or OpenGalery; cancelling runs neither.
                    config.Add("Cámara", OpenQR, icon: "camera_icon.png");
                    config.Add("Galería", OpenGalery, icon: "photo_icon.png");
                    UserDialogs.Instance.ActionSheet(config);

                    isPageOpen = false;
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "CreateAccountPage.xaml.cs", "ReaderQR_Tapped"));
            }
        }

        /// <summary>
        /// Without the photos permission, offers to open the app settings and stops. Otherwise it
        /// decodes barcodes from the picked image, puts the first value into the entry and
        /// validates it with the server. The server's log text is shown as a toast, and ValidCode
        /// records whether the status was 200. Cancelling the picker returns a null photo and does
        /// nothing.
        /// </summary>
        async void OpenGalery()
        {
            // status is the pending permission request; it is awaited in the comparison below.
            var status = Methods.RequestAsync_Fixed<Permissions.Photos>();
            if(await status != PermissionStatus.Granted)
            {
                string title = Xamarin.Forms.Device.RuntimePlatform == "iOS" ? "iPhone" : "Dispositivo";
                if(await DisplayAlert("Esta función requiere acceso a la geleria.", "En la configuración del " + title + ", selecciona Velnobex y activa la galeria.", "Ir a Configuración", "Ahora no"))
                {
                    DependencyService.Get<IAppSettings>().OpenAppSettings();
                }
                return;
            }

            var photo = await CrossMedia.Current.PickPhotoAsync();
            if (photo != null)
            {
                var stream = photo.GetStream();
                // Reads the whole image with a single Read of stream.Length bytes, then rewinds
                // the stream to its start.
                byte[] bArray = new byte[stream.Length];
                stream.Read(bArray, 0, bArray.Length);
                stream.Seek(0, SeekOrigin.Begin);

                var list = await GoogleVisionBarCodeScanner.Methods.ScanFromImage(bArray);

                int count = list.Count;
                if (count.Equals(0))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("El código QR es incorrecto", Views.Popups.Type.Error));
                    return;
                }

                // When several codes are found in the image, only the first one is used.
                codeReference = list[0].DisplayValue;
                entryReferenceCode.Text = codeReference;
                var transaction = await InformacionController.ValidateReferenceCode(entryReferenceCode.Text, AppEnvironment.IdSocio);
                if (transaction.IsSuccess())
                {
                    Methods.Toast(transaction.Result.Log);
                    count = transaction.Result.StatusCode;
                    if (count.Equals(200))
                    {
                        this.ValidCode = true;
                    }
                    else
                    {
                        this.ValidCode = false;
                    }
                }
                
            }
        }

        /// <summary>
        /// Without the camera permission, offers the settings, naming the device "iPhone" on iOS
        /// and "Android" elsewhere. Otherwise it pushes the scanner popup and subscribes to its
        /// result afterwards. On the main thread, the handler shows a loader, copies the scanned
        /// text into the entry, starts closing the scanner without awaiting and removes the loader.
        /// Validation happens when the scanner disappears.
        /// </summary>
        async void OpenQR()
        {
            var status = Methods.RequestAsync_Fixed<Permissions.Camera>();
            string title = "Android";
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                title = "iPhone";
            }
            if (await status != PermissionStatus.Granted)
            {
                if (await DisplayAlert("Esta función requiere acceso a la cámara.", "En la configuración de " + title + ", selecciona Velnobex y activa la cámara.", "Ir a Configuración", "Ahora no"))
                {
                    DependencyService.Get<IAppSettings>().OpenAppSettings();
                }

                return;
            }

            ScannerPage scannerPage = new ScannerPage();
            await PopupNavigation.Instance.PushAsync(scannerPage);
            scannerPage.scanResult += (resultText) => Device.BeginInvokeOnMainThread(async () =>
            {
                var barcodeLoader = Methods.Loader();
                await PopupNavigation.Instance.PushAsync(barcodeLoader);
                codeReference = resultText;
                entryReferenceCode.Text = codeReference;
                _ = PopupNavigation.Instance.RemovePageAsync(scannerPage);
                await PopupNavigation.Instance.RemovePageAsync(barcodeLoader);
            });

            scannerPage.Disappearing += ScannerPage_Disappearing;
        }

        /// <summary>
        /// Runs whenever the scanner popup closes, scanned or cancelled, and validates whatever
        /// text the entry holds at that moment. It shows the server's log as a toast and sets
        /// ValidCode from the status, true only for 200.
        /// </summary>
        async void ScannerPage_Disappearing(object sender, EventArgs e)
        {
            isPageOpen = false;

            var transaction = await InformacionController.ValidateReferenceCode(entryReferenceCode.Text, AppEnvironment.IdSocio);
            if (transaction.IsSuccess())
            {
                Methods.Toast(transaction.Result.Log);
                var count = transaction.Result.StatusCode;
                if (count.Equals(200))
                {
                    this.ValidCode = true;
                }
                else
                {
                    this.ValidCode = false;
                }
            }
        }

        /// <summary>
        /// Toggles password masking; the ic_visible_pass icon shows while the text is masked and
        /// ic_hidden_pass while it is visible.
        /// </summary>
        void Password_Tapped(object sender, EventArgs e)
        {
            var image = sender as Image;
            entrycontraseña.IsPassword = !entrycontraseña.IsPassword;
            if (entrycontraseña.IsPassword)
            {
                image.Source = "ic_visible_pass";
            }
            else
            {
                image.Source = "ic_hidden_pass";
            }
        }

        /// <summary>
        /// The loader is created before the guard check; it is only pushed once the form passes
        /// validation.
        /// </summary>
        async void btnCreateAccount_Clicked(object sender, EventArgs e)
        {
            var loader = Methods.Loader();
            if (this.createAcc) return;

            try
            {
                this.createAcc = true;
                // IsDataValid shows its own error popup, so this only resets the guard and leaves.
                if (!IsDataValid())
                {
                    this.createAcc = false;
                    return;
                }

                await PopupNavigation.Instance.PushAsync(loader);

                (bool emailIsSocial, int socialType) = await EmailIsSocial(entryCorreo.Text.Trim());

                // The provider branches follow the dialog texts: type 2 Google, 3 Facebook, 1
                // Apple, and 0 registered without a provider. A dialog result of 1 runs the shared
                // view model's login command for that provider.
                if (emailIsSocial && socialType == 2)
                {
                    var dialog = new DialogTask("Tu correo ya está registrado con Google. Pulsa para iniciar sesión", "Iniciar Sesión", DialogTask.Tasks.LOGIN);
                    int result = await dialog.ShowDialog();
                    if (result == 1)
                        vm.OnLoginGoogleCommand.Execute(null);                    
                }
                else if (emailIsSocial && socialType == 3)
                {
                    var dialog = new DialogTask("Tu correo ya está registrado con Facebook. Pulsa para iniciar sesión", "Iniciar Sesión", DialogTask.Tasks.LOGIN);
                    int result = await dialog.ShowDialog();
                    if (result == 1)
                        vm.OnLoginFacebookCommand.Execute(null);                    
                }
                else if (emailIsSocial && socialType == 1)
                {
                    var dialog = new DialogTask("Tu correo ya está registrado con Apple. Pulsa para iniciar sesión", "Iniciar Sesión", DialogTask.Tasks.LOGIN);
                    int result = await dialog.ShowDialog();
                    if (result == 1)
                        vm.SignInWithAppleCommand.Execute(null);
                }
                else if (emailIsSocial && socialType == 0)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("El correo ingresado ya esta registrado. Intenta con uno diferente", Views.Popups.Type.Error));
                }
                else if (!emailIsSocial)
                {
                    // An empty reference code passes verification without a server call.
                    bool correctVerify = await VerifyCodeReference(entryReferenceCode.Text);
                    if (correctVerify)
                    {
                        // Email, password and name are trimmed before sending; apellidos is always
                        // empty and the reference code is sent as typed.
                        NuevoCliente cliente = new NuevoCliente()
                        {
                            correo = entryCorreo.Text.Trim(),
                            contraseña = entrycontraseña.Text.Trim(),
                            apellidos = string.Empty,
                            nombre = entryNombre.Text.Trim(),
                            registroManual = true,
                            id_tipo_registro = AccountType.Velnobex,
                            codigoVelnobex = entryReferenceCode.Text,
                        };

                        CreateAccountAsync(cliente);
                    }
                }
            }
            catch (Exception)
            {
                // On any exception, the guard is reset and execution falls through to remove the
                // loader.
                this.createAcc = false;
            }

            // Reached after both normal completion and a caught exception, so the loader pushed
            // above is removed either way.
            await PopupNavigation.Instance.RemovePageAsync(loader);
            this.createAcc = false;
        }        
             
        /// <summary>
        /// Verificar que que todos los campos no estén vacios
        /// </summary>
        bool IsDataValid()
        {
            // Checks the fields in a fixed order and stops at the first failure, whose popup is
            // pushed without awaiting. Each name character must be a letter or a separator: "José
            // María" passes, "Ana2" fails at '2', and "Ana-Luz" fails because '-' is punctuation.
            if (string.IsNullOrEmpty(entryCorreo.Text))
            {
                PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese un correo electrónico", Views.Popups.Type.Error));
                return false;
            }

            if (!Methods.IsEmail(entryCorreo.Text.Trim()))
            {
                PopupNavigation.Instance.PushAsync(new AlertDialog("El formato del correo electrónico no es valido", Views.Popups.Type.Error));
                return false;
            }

            if (string.IsNullOrEmpty(entryNombre.Text))
            {
                PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese un nombre", Views.Popups.Type.Error));
                return false;
            }

            var chars = entryNombre.Text.ToCharArray().ToList();
            foreach (var c in chars)
            {
                if (!char.IsLetter(c) && !char.IsSeparator(c))
                {
                    PopupNavigation.Instance.PushAsync(new AlertDialog("Tu nombre no puede llevar números ni caracteres especiales", Views.Popups.Type.Error));
                    return false;
                }
            }

            if (string.IsNullOrEmpty(entrycontraseña.Text))
            {
                PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese una contraseña", Views.Popups.Type.Error));
                return false;
            }
            if(this.rbAvisos.IsChecked == false)
            {
                PopupNavigation.Instance.PushAsync(new AlertDialog("Primero debe aceptar los términos y condiciones.", Views.Popups.Type.Error));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Verifica el codigo ingresado si coincide con otro socio, si es vacio no hay problema
        /// </summary>
        async Task<bool> VerifyCodeReference(string code)
        {
            try
            {
                if (!string.IsNullOrEmpty(code))
                {
                    var transaction = await InformacionController.ValidateReferenceCode(code.Trim(), AppEnvironment.IdSocio);


                    if (transaction.IsSuccess() && transaction.Result.IsSuccess() && !transaction.Result.Result)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Lo sentimos, el código de referencia es incorrecto.", Views.Popups.Type.Error));
                        return false;
                    }

                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "CreateAccountV2.xaml.cs", "VerifyCodeReference"));
                return false;
            }


            return true;
        }

        /// <summary>
        /// If the email already exists for this partner, asks for a password with the RequestLogin
        /// dialog. A non-empty answer logs in with the email and that password, and an empty one
        /// removes this page. A non-existing email or a failed request does nothing.
        /// </summary>
        async void VerifyEmail(string email)
        {
            var transaction = await UsuariosController.ExistsEmail(email, AppEnvironment.IdSocio);
            if (transaction.IsSuccess() && transaction.Result)
            {
                string result = await new RequestLogin().ShowDialog();

                if (!string.IsNullOrEmpty(result))
                {
                    LogIn(email, result);
                }
                else
                {
                    Navigation.RemovePage(this);
                }
            }
        }

        /// <summary>
        /// Returns (true, id_tipo_registro) when the server finds the email and (false,
        /// CORREO_INEXISTENTE) on an inner 404, for example (false, 2). An outer failure shows the
        /// connection popup and returns (false, UNDEFINED). Any other inner status or an exception
        /// also ends with (false, UNDEFINED), the exception being logged first.
        /// </summary>
        async Task<(bool, int)> EmailIsSocial(string email)
        {
            try
            {
                Transaction<Transaction<ClienteInfoRegistro>> response = await UsuariosController.ExisitCorreoClienteSocial(email);

                if (response.IsSuccess())
                {
                    if (response.Result.IsSuccess()) return (true, response.Result.Result.id_tipo_registro);
                    else if (response.Result.StatusCode == 404) return (false, CORREO_INEXISTENTE);
                }
                else
                {                    
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Compruebe su conexión a internet", Views.Popups.Type.Error));
                    return (false, UNDEFINED);
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "CreateAccountV2.xaml.cs", "EmailIsSocial"));
            }

            return (false, UNDEFINED);
        }
    }
}
