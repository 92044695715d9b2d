/*
 * Runs the sign-up screen. It offers manual registration and Facebook, Google and Apple sign-up,
 * and takes an optional reference code that can be typed, scanned with the camera or read from a
 * gallery image. On the manual path, CreateAccont_Clicked runs its checks in order and then hands
 * a NuevoCliente to CreateAccount. CreateAccount checks that the email is free, registers the
 * user, fetches a verification code, stores the pending credentials and opens the code page. The
 * three social paths share one flow: PhoneSocial collects a phone and code, an SMS code is
 * requested and stored, and CodeSecurityPageSocial confirms it before a view model command runs.
 * ValidCode holds the latest reference-code validation and is shared by every path that validates
 * a code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using LeoJHarris.FormsPlugin.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Interfaces;
using Velnobex.Models;
using Velnobex.ViewModels;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Velnobex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateAccountPage : ContentPage
    {
        #region Declaration
        /// <summary>
        /// vmfb comes from the page's BindingContext in the constructor. vmgl and appleVm start
        /// null and are created on the first Google or Apple tap, then reused.
        /// </summary>
        LoginFacebookVM vmfb;
        LoginGoogleVM vmgl;
        AppleLoginVM appleVm;
        /// <summary>
        /// Set from the ExistsEmail result in CreateAccount and read right after, to choose between
        /// registering and the "already registered" error.
        /// </summary>
        bool ExistEmail = false;

        /// <summary>
        /// Set while the manual validation runs. A second tap during that window skips the whole
        /// registration block.
        /// </summary>
        bool PressButton;
        /// <summary>
        /// When true, Cancel_Tapped pushes LoginPage after popping this page.
        /// </summary>
        bool _onboarding;
        /// <summary>
        /// Guards ReaderQR_Tapped. It is cleared after the action sheet is shown and again when the
        /// scanner popup disappears.
        /// </summary>
        bool isPageOpen;
        /// <summary>
        /// Outcome of the last reference-code validation: true only for StatusCode 200. When the
        /// call itself fails the value is left unchanged, so a result from an earlier scan carries
        /// over.
        /// </summary>
        bool ValidCode = false;

        /// <summary>
        /// Each command is assigned in the constructor and wraps one social sign-up handler.
        /// </summary>
        public ICommand FacebookLoginCommand { get; set; }
        public ICommand GoogleLoginCommand { get; set; }
        public ICommand AppleLoginCommand { get; set; }
        /// <summary>
        /// Last value read from a QR code, either by camera or from a gallery image. It is always
        /// copied into entryReferenceCode as well.
        /// </summary>
        string codeReference;
        #endregion

        public CreateAccountPage(bool onboarding = false)
        {
            _onboarding = onboarding;
            // Must run before the BindingContext read and before SetKeyBoardAction and RenderView,
            // because those use the named controls it creates.
            InitializeComponent();
            // The as-cast gives the Facebook view model only if the page's BindingContext is a
            // LoginFacebookVM.
            vmfb = BindingContext as LoginFacebookVM;
            FacebookLoginCommand = new Command(FacebookAccount);
            GoogleLoginCommand = new Command(GoogleAccount);
            AppleLoginCommand = new Command(AppleAccount);
            SetKeyBoardAction();
            RenderView();
        } 

        /// <summary>
        /// Chains the keyboard Next key: correo → nombre → contraseña → teléfono. The phone entry
        /// keeps its default return type, and entryApellidos is not in the chain.
        /// </summary>
        private void SetKeyBoardAction()
        {
            entryCorreo.NextEntry = entryNombre;
            entryNombre.NextEntry = entrycontraseña;
            entrycontraseña.NextEntry = entryNumeroTelefono;

            entryCorreo.ReturnType = ReturnType.Next;
            entryNombre.ReturnType = ReturnType.Next;
            entrycontraseña.ReturnType = ReturnType.Next;
        }

        /// <summary>
        /// Only iOS gets the fixed heights and corner radius and shows the Apple sign-in frame. On
        /// other platforms those controls keep their XAML values.
        /// </summary>
        private void RenderView()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                entryCorreo.HeightRequest = 30;
                entryNombre.HeightRequest = 30;
                entryApellidos.HeightRequest = 30;
                entrycontraseña.HeightRequest = 30;
                entryNumeroTelefono.HeightRequest = 30;
                btnCreateAccount.CornerRadius = 15;
                entryReferenceCode.HeightRequest = 30;
                frmApple.IsVisible = true;
            }
        }

        #region Events

        /// <summary>
        /// Validate the fields for create.
        /// </summary>
        /// <param name="sender">Object source.</param>
        /// <param name="e">event arguments.</param>
        private async void CreateAccont_Clicked(object sender, EventArgs e)
        {
            // Any exception is only logged through SendLogError, with no dialog for the user.
            try
            {
                // The first three checks (network, permissions, terms) return before PressButton
                // is touched, so they need no reset.
                if (Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.None)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("No tienes conexión a internet, verifica tu conexión", Popups.Type.Error, false));
                    return;
                }
                (bool success, string msj) = await Methods.CheckPermissions();
                if (!success)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(msj, Popups.Type.Error, false));
                    return;
                }
                if (!rbAvisos.IsChecked)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Primero debe aceptar términos y condiciones", Popups.Type.Error, false));
                    return;
                }
                // The reference code is sent for validation on every tap, even when the entry is
                // empty.
                Transaction<Transaction<bool>> tranValidateCode = await InformacionController.ValidateReferenceCode(entryReferenceCode.Text, AppEnvironment.IdSocio);
                // If the request itself fails, ValidCode keeps its earlier value, for example from
                // a scan validated in OpenGalery or ScannerPage_Disappearing.
                if (tranValidateCode.IsSuccess())
                {
                    Methods.Toast(tranValidateCode.Result.Log);
                    if (tranValidateCode.Result.StatusCode.Equals(200))
                    {
                        ValidCode = true;
                    }
                    else
                    {
                        ValidCode = false;
                    }
                }
                // An empty or blank code always passes. A non-empty code passes only if the last
                // validation returned 200. Example: the user types a code, the server answers 404,
                // ValidCode becomes false, and the error popup stops the flow.
                if (!ValidCode && !string.IsNullOrWhiteSpace(entryReferenceCode.Text))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("El código de referencia es incorrecto", Popups.Type.Error, false));
                    return;
                }
                // Returns after this point skip the reset at the end of the method, so each
                // failing branch clears PressButton itself.
                if (!PressButton)
                {
                    PressButton = true;
                    // A true result means a field check failed. The flag is cleared and nothing is
                    // sent.
                    if (await IsValuesNull())
                    {
                        PressButton = false;
                        return;
                    }
                    if (!Methods.IsEmail(entryCorreo.Text.Trim()))
                    {
                        PressButton = false;
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("El formato del correo electrónico es incorrecto, revíselo e intente de nuevo.", Popups.Type.Error, false));
                        return;
                    }
                    // Each entry's text is trimmed, apellidos is sent empty, and the reference
                    // code is sent as typed, without trimming.
                    NuevoCliente nuevoCliente = new NuevoCliente
                    {
                        correo = entryCorreo.Text.Trim(),
                        celular = entryNumeroTelefono.Text.Trim(),
                        contraseña = entrycontraseña.Text.Trim(),
                        nombre = entryNombre.Text.Trim(),
                        apellidos = "",
                        registroManual = true,
                        codigoVelnobex = entryReferenceCode.Text,
                    };
                    // CreateAccount is async void and is not awaited. Control reaches the final
                    // reset while registration is still in progress.
                    CreateAccount(nuevoCliente);
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "CreateAccount.xaml.cs", "CreateAccont_Clicked"));
            }
            // Reached only when the try body falls through or the catch runs. Returns inside the
            // try leave the method before this line.
            PressButton = false;
        }

        /// <summary>
        /// Create an account for login.
        /// </summary>
        /// <param name="nuevoCliente">Model with all set customer information.</param>
        private async void CreateAccount(NuevoCliente nuevoCliente)
        {
            // Created before the try so that the catch can remove the same loader.
            PopupPage loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader);
                // If the existence check itself fails, the loader is removed and the method ends
                // without a message.
                Transaction<bool> transaction_exists = await UsuariosController.ExistsEmail(nuevoCliente.correo, AppEnvironment.IdSocio);
                if (transaction_exists.IsSuccess())
                {
                    ExistEmail = transaction_exists.Result;
                }
                else
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    return;
                }
                if (!ExistEmail)
                {
                    // Register returns a nested transaction, and only the outer IsSuccess is
                    // checked here. For the verify code both levels must succeed.
                    Transaction<Transaction<bool>> tranRegister = await UsuariosController.Register(nuevoCliente, AppEnvironment.IdSocio);
                    if (tranRegister.IsSuccess())
                    {
                        Transaction<Transaction<string>> tranCodeVerifyMail = await UsuariosController.GetVerifyCode(nuevoCliente.correo, AppEnvironment.IdSocio);
                        if (tranCodeVerifyMail.IsSuccess() && tranCodeVerifyMail.Result.IsSuccess())
                        {
                            // SaveClienteInactivo is async void and not awaited, so navigation
                            // goes ahead while storage completes. Its rethrow does not reach the
                            // catch below.
                            SaveClienteInactivo(nuevoCliente.correo, nuevoCliente.contraseña, tranCodeVerifyMail.Result.Result);
                            // Pushes the verification page with the code, email and password, then
                            // removes this page so back navigation does not return to the form.
                            await Navigation.PushAsync(new Password.CodeSecurityPage(false, tranCodeVerifyMail.Result.Result, null, nuevoCliente.correo, nuevoCliente.contraseña));
                            Navigation.RemovePage(this);
                        }
                        else
                        {
                            // The error text is taken from the register transaction's log.
                            await PopupNavigation.Instance.PushAsync(new AlertDialog(tranRegister.Result.Log, Popups.Type.Error, false));
                        }
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(tranRegister.Result.Log, Popups.Type.Error, false));
                    }
                }
                else
                {
                    // The email already exists, so no registration is attempted.
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese un correo que no este registrado.", Popups.Type.Error, false));
                }
                // Removes the loader on every path that got this far. The transport-failure branch
                // above removed it itself.
                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
            catch (Exception ex)
            {
                // The loader is removed first so the error dialog is not left under it.
                await PopupNavigation.Instance.RemovePageAsync(loader);
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error inesperado, reintenta más tarde.", Popups.Type.Error, false));
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "CreateAccount.xaml.cs", "CreateAccount"));
            }
        }

        /// <summary>
        /// Save the session of customer.
        /// </summary>
        /// <param name="email">Email to be saved.</param>
        /// <param name="pass">Password to be saved.</param>
        /// <param name="code">Code to be saved.</param>
        private async void SaveClienteInactivo(string email, string pass, string code)
        {
            try
            {
                await SecureStorage.SetAsync("nuevo_cliente", email + "/" + pass);
                Preferences.Set("codigo", code);
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "CreateAccount.xaml.cs", "SaveClienteInactivo"));
                // Rethrows after logging, so the caller's context sees the failure.
                throw;
            }
        }

        /// <summary>
        /// Pops this page first. In onboarding mode LoginPage is then pushed onto the stack left
        /// after the pop.
        /// </summary>
        private async void Cancel_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
            if (_onboarding)
            {
                Navigation.PushAsync(new LoginPage());
            }
        }

        /// <summary>
        /// Open the scanner to read the code.
        /// </summary>
        /// <param name="sender">Object source.</param>
        /// <param name="e">event arguments.</param>
        private async void ReaderQR_Tapped(object sender, EventArgs e)
        {
            try
            {
                // ActionSheet returns without waiting for a choice, so the flag is cleared right
                // after the sheet opens. The chosen option later runs OpenQR or OpenGalery.
                if (!isPageOpen)
                {
                    isPageOpen = true;
                    var actionConfig = new ActionSheetConfig()
                    .SetUseBottomSheet(true);

                    actionConfig.Message = "Opciones";
                    actionConfig.Title = "Escoge una opción";
                    actionConfig.SetCancel("Cancelar", null, null);
                    // Each option pairs a label and an icon with the method it calls.
                    actionConfig.Add("Cámara", OpenQR, "camera_icon.png");
                    actionConfig.Add("Galería", OpenGalery, "photo_icon.png");

                    UserDialogs.Instance.ActionSheet(actionConfig);
                    isPageOpen = false;
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "CreateAccountPage.xaml.cs", "ReaderQR_Tapped"));
            }
        }

        /// <summary>
        /// Open a galery to choose a photo with code qr to read.
        /// </summary>
        private async void OpenGalery()
        {
            // Without photo permission, the user is offered the app settings page and the method
            // returns without picking.
            var status = await Methods.RequestAsync_Fixed<Permissions.Photos>();
            if (status != PermissionStatus.Granted)
            {
                // Only changes the device word shown in the message.
                var DevicePlatform = Device.RuntimePlatform == Device.iOS ? "iPhone" : "Dispositivo";
                if (await DisplayAlert("Esta función requiere acceso a la geleria.", "En la configuración del " + DevicePlatform + ", selecciona Velnobex y activa la galeria.", "Ir a Configuración", "Ahora no"))
                {
                    DependencyService.Get<IAppSettings>().OpenAppSettings();
                }
                return;
            }

            // A null result means no photo was picked, and nothing further happens.
            MediaFile result = await CrossMedia.Current.PickPhotoAsync();
            if (result != null)
            {
                // The whole image stream is read into a byte array sized by its Length before
                // being passed to the scanner.
                Stream stream = result.GetStream();
                byte[] byteData = new byte[stream.Length];
                stream.Read(byteData, 0, byteData.Length);
                stream.Seek(0, SeekOrigin.Begin);
                // Only the first barcode found is used. An empty result list shows the
                // incorrect-QR error and leaves the entry unchanged.
                List<GoogleVisionBarCodeScanner.BarcodeResult> barcodelst = await GoogleVisionBarCodeScanner.Methods.ScanFromImage(byteData);
                int count = barcodelst.Count;
                if (count.Equals(0))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("El código QR es incorrecto", Popups.Type.Error, false));
                    return;
                }
                codeReference = barcodelst[0].DisplayValue;
                entryReferenceCode.Text = codeReference;
                // The code is validated immediately, with the same 200 rule as the manual path.
                Transaction<Transaction<bool>> tranValidateCode = await InformacionController.ValidateReferenceCode(entryReferenceCode.Text, AppEnvironment.IdSocio);
                if (tranValidateCode.IsSuccess())
                {
                    Methods.Toast(tranValidateCode.Result.Log);
                    // count is reused here to hold the status code.
                    count = tranValidateCode.Result.StatusCode;
                    if (count.Equals(200))
                    {
                        ValidCode = true;
                    }
                    else
                    {
                        ValidCode = false;
                    }
                }
            }
        }

        /// <summary>
        /// Open a scanner to read a code qr distint.
        /// </summary>
        private async void OpenQR()
        {
            // Asks for camera permission. If it is denied, the user is offered settings and the
            // method returns before any scanner opens.
            var requestPermission = await Methods.RequestAsync_Fixed<Permissions.Camera>();
            var platform = "Android";
            if (Device.RuntimePlatform == Device.iOS)
                platform = "iPhone";
            if (requestPermission != PermissionStatus.Granted)
            {
                if (await DisplayAlert("Esta función requiere acceso a la cámara.", "En la configuración de " + platform + ", selecciona Velnobex y activa la cámara.", "Ir a Configuración", "Ahora no"))
                {
                    DependencyService.Get<IAppSettings>().OpenAppSettings();
                }
                return;
            }
            // The scanner is a popup page, and both handlers are attached after it has been
            // pushed.
            var scannerPage = new ScannerPage();
            await PopupNavigation.Instance.PushAsync(scannerPage);
            // The callback runs on the main thread. It shows a loader, writes the scanned text
            // into the entry, closes the scanner without awaiting, and then removes the loader.
            scannerPage.scanResult += (resultText) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    PopupPage loader2 = Methods.Loader();
                    await PopupNavigation.Instance.PushAsync(loader2);
                    codeReference = resultText;
                    entryReferenceCode.Text = codeReference;
                    PopupNavigation.Instance.RemovePageAsync(scannerPage);
                    await PopupNavigation.Instance.RemovePageAsync(loader2);
                });
            };
            // Validation happens on disappearing rather than in the scan callback. It therefore
            // runs whether the popup closed after a scan or without one, and checks whatever the
            // entry holds.
            scannerPage.Disappearing += ScannerPage_Disappearing;
        }

        private async void ScannerPage_Disappearing(object sender, EventArgs e)
        {
            // Also clears the guard used by ReaderQR_Tapped.
            isPageOpen = false;
            // Uses the same rule as the other paths: 200 sets ValidCode true, any other status
            // sets it false, and a failed call leaves it unchanged.
            Transaction<Transaction<bool>> tranValidateCode = await InformacionController.ValidateReferenceCode(entryReferenceCode.Text, AppEnvironment.IdSocio);
            if (tranValidateCode.IsSuccess())
            {
                Methods.Toast(tranValidateCode.Result.Log);
                if (tranValidateCode.Result.StatusCode.Equals(200))
                {
                    ValidCode = true;
                }
                else
                {
                    ValidCode = false;
                }
            }
        }

        /// <summary>
        /// Open and close the isPassword.
        /// </summary>
        /// <param name="sender">Object source.</param>
        /// <param name="e">event arguments.</param>
        private void Password_Tapped(object sender, EventArgs e)
        {
            // sender is cast to Image so its icon can follow the new state: ic_visible_pass while
            // the text is masked, ic_hidden_pass while it is shown.
            var img = sender as Image;
            entrycontraseña.IsPassword = !entrycontraseña.IsPassword;
            if (entrycontraseña.IsPassword)
            {
                img.Source = "ic_visible_pass";
            }
            else
            {
                img.Source = "ic_hidden_pass";

            }
        }

        /// <summary>
        /// Open login with facebook.
        /// </summary>
        private async void FacebookAccount()
        {
            // Makes the same network and terms checks as manual sign-up, then opens PhoneSocial to
            // collect a phone and reference code.
            if (Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.None)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("No tienes conexión a internet, verifica tu conexión", Popups.Type.Error, false));
                return;
            }
            if (!rbAvisos.IsChecked)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Primero debe aceptar términos y condiciones", Popups.Type.Error, false));
                return;
            }
            var scannerPage = new PhoneSocial();
            await Navigation.PushAsync(scannerPage);
            scannerPage.scanResult += async (code, telefono) =>
            {
                // A null phone ends the callback and leaves PhoneSocial on the stack.
                if (telefono == null)
                    return;
                Navigation.RemovePage(scannerPage);
                Transaction<Transaction<CodigoValidacionSMS>> transaction = await UsuariosController.GetCodeSMS(telefono, AppEnvironment.IdSocio);
                if (transaction.IsSuccess())
                {
                    // Sets activo false on every record returned by FindAll, then inserts the
                    // newly received SMS code record.
                    CodigoSMSDAO.Instance.Collection.FindAll().ToList().ForEach(x =>
                    {
                        x.activo = false;
                    });
                    CodigoSMSDAO.Instance.Collection.Insert(transaction.Result.Result);
                    // The confirmation page gets the SMS code record and the phone.
                    var codePage = new Password.CodeSecurityPageSocial(transaction.Result.Result, telefono);

                    await Navigation.PushAsync(codePage);

                    // Only a true result continues. It removes the page and runs the Facebook
                    // login command with IsLogin false, the code from PhoneSocial and the phone. A
                    // false result leaves the page open.
                    codePage.codeResult += (bool result, string msj) =>
                    {
                        if (result)
                        {
                            Navigation.RemovePage(codePage);
                            CreateHelper createHelper = new CreateHelper
                            {
                                IsLogin = false,
                                CodeReference = code,
                                Celular = telefono
                            };
                            vmfb.OnLoginCommand.Execute(createHelper);
                        }
                    };
                }
                else
                {
                    // Shown when the SMS code request fails.
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema en el servidor", Popups.Type.Error, false));
                }
            };
        }

        /// <summary>
        /// Open login with Google.
        /// </summary>
        private async void GoogleAccount()
        {
            // Follows the same flow as FacebookAccount with the Google view model. The try covers
            // only the setup up to subscribing, because the callbacks run later, outside it.
            try
            {
                if (Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.None)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("No tienes conexión a internet, verifica tu conexión", Popups.Type.Error, false));
                    return;
                }
                if (!rbAvisos.IsChecked)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Primero debe aceptar términos y condiciones", Popups.Type.Error, false));
                    return;
                }
                if (vmgl == null)
                {
                    // Created once and reused on later taps.
                    vmgl = new LoginGoogleVM();
                }
                var scannerPage = new PhoneSocial();
                await Navigation.PushAsync(scannerPage);
                scannerPage.scanResult += async (code, telefono) =>
                {
                    if (telefono == null)
                        return;
                    Navigation.RemovePage(scannerPage);
                    Transaction<Transaction<CodigoValidacionSMS>> transaction = await UsuariosController.GetCodeSMS(telefono, AppEnvironment.IdSocio);
                    if (transaction.IsSuccess())
                    {
                        CodigoSMSDAO.Instance.Collection.FindAll().ToList().ForEach(x =>
                        {
                            x.activo = false;
                        });
                        CodigoSMSDAO.Instance.Collection.Insert(transaction.Result.Result);
                        var codePage = new Password.CodeSecurityPageSocial(transaction.Result.Result,telefono);

                        await Navigation.PushAsync(codePage);

                        codePage.codeResult += (bool result, string msj) =>
                        {
                            if (result)
                            {
                                Navigation.RemovePage(codePage);
                                CreateHelper createHelper = new CreateHelper
                                {
                                    IsLogin = false,
                                    CodeReference = code,
                                    Celular = telefono
                                };
                                // Runs with the same CreateHelper values as the Facebook path:
                                // IsLogin false, the PhoneSocial code and the phone.
                                vmgl.OnLoginCommand.Execute(createHelper);
                            }
                        };
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema en el servidor", Popups.Type.Error, false));
                    }
                };
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "CreateAccount.xaml.cs", "GoogleAccount"));
            }
        }

        /// <summary>
        /// Login with Apple.
        /// </summary>
        private async void AppleAccount()
        {
            // Follows the same flow as GoogleAccount, but ends by running the Apple view model's
            // SignInWithAppleCommand.
            try
            {
                if (Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.None)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("No tienes conexión a internet, verifica tu conexión", Popups.Type.Error, false));
                    return;
                }
                if (!rbAvisos.IsChecked)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Primero debe aceptar términos y condiciones", Popups.Type.Error, false));
                    return;
                }
                if (appleVm == null)
                {
                    // Created once and reused on later taps.
                    appleVm = new AppleLoginVM();
                }
                var scannerPage = new PhoneSocial();
                await Navigation.PushAsync(scannerPage);
                scannerPage.scanResult += async (code, telefono) =>
                {
                    if (telefono == null)
                        return;
                    Navigation.RemovePage(scannerPage);
                    Transaction<Transaction<CodigoValidacionSMS>> transaction = await UsuariosController.GetCodeSMS(telefono, AppEnvironment.IdSocio);
                    if (transaction.IsSuccess())
                    {
                        // As in the other social paths, every stored SMS record gets activo false
                        // before the new one is inserted.
                        CodigoSMSDAO.Instance.Collection.FindAll().ToList().ForEach(x =>
                        {
                            x.activo = false;
                        });
                        CodigoSMSDAO.Instance.Collection.Insert(transaction.Result.Result);
                        var codePage = new Password.CodeSecurityPageSocial(transaction.Result.Result, telefono);

                        await Navigation.PushAsync(codePage);

                        codePage.codeResult += (bool result, string msj) =>
                        {
                            if (result)
                            {
                                Navigation.RemovePage(codePage);
                                CreateHelper createHelper = new CreateHelper
                                {
                                    IsLogin = false,
                                    CodeReference = code,
                                    Celular = telefono
                                };
                                // Runs only after the confirmation page reports success, with the
                                // same CreateHelper values as the Google and Facebook paths.
                                appleVm.SignInWithAppleCommand.Execute(createHelper);
                            }
                        };
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema en el servidor", Popups.Type.Error, false));
                    }
                };
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "CreateAccount.xaml.cs", "AppleAccount"));
            }
        } 
        #endregion
    }
}
