/*
 * Asks whether the user has a reference code, lets them type it or read it from a QR code with the
 * camera or from a gallery image, and hands the trimmed text back to the caller through a task.
 * ShowDialog pushes the page and returns the task of a TaskCompletionSource. btnNo_Clicked,
 * Next_Tapped and OnDisappearing all complete that task with TrySetResult, so whichever runs first
 * decides the result. Both QR paths put the decoded text into entryReferenceCode and then call
 * InformacionController.ValidateReferenceCode with AppEnvironment.IdSocio. They show the returned
 * log as a toast and set ValidCode to true only when the status code is 200.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Media;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Acr.UserDialogs;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpCodeReference : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Last text handed back to the caller. It stays null until Next_Tapped or OnDisappearing
        /// assigns it, so btnNo_Clicked completes the task with null if neither has run yet.
        /// </summary>
        private string code;
        private bool isPageOpen;
        private bool ValidCode;
        private string codeReference;
        /// <summary>
        /// Created once per instance. Once it completes, a later ShowDialog on the same instance
        /// returns the already finished task.
        /// </summary>
        private TaskCompletionSource<string> TaskCompletionSource = new TaskCompletionSource<string>();
        private ICommand openHelpCommand;
        public ICommand OpenHelpCommand
        {
            get { return openHelpCommand; }
            set
            {
                // Skips equal assignments so no property-changed notification is raised without a
                // real change.
                if (object.Equals(openHelpCommand, value))
                    return;
                openHelpCommand = value;
                OnPropertyChanged(nameof(OpenHelpCommand));
            }
        }

        /// <summary>
        /// Constructor principal del popup
        /// </summary>
        public PopUpCodeReference()
        {
            InitializeComponent();
            OpenHelpCommand = new Command(OpenHelp);
            // Tapping outside the popup does not close it, so the task can only be completed by
            // the buttons or by the page disappearing.
            CloseWhenBackgroundIsClicked = false;
        }

        private async void OpenHelp(object obj)
        {
            await PopupNavigation.Instance.PushAsync(new PopUpHelpVelnobexPoints());
        }

        /// <summary>
        /// Función que abre el popup y regresa el código capturado
        /// </summary>
        public Task<string> ShowDialog()
        {
            // PushAsync is not awaited, and the returned task finishes when a result is set, not
            // when the page appears.
            PopupNavigation.Instance.PushAsync(this);
            return TaskCompletionSource.Task;
        }

        /// <summary>
        /// Evento que muestra el formulario para ingresar el código
        /// </summary>
        private void btnSi_Clicked(object sender, EventArgs e)
        {
            btnNo.BackgroundColor = Color.White;
            btnNo.BorderColor = (Color)Application.Current.Resources["GreenVelnobex"];
            btnNo.TextColor = (Color)Application.Current.Resources["GreenVelnobex"];
            btnSi.BackgroundColor = (Color)Application.Current.Resources["GreenVelnobex"];
            btnSi.BorderColor = Color.Transparent;
            btnSi.TextColor = Color.White;
            entryCode.IsVisible = true;
        }

        /// <summary>
        /// Evento que continua la compra sin código
        /// </summary>
        private void btnNo_Clicked(object sender, EventArgs e)
        {
            btnSi.BackgroundColor = Color.White;
            btnSi.BorderColor = (Color)Application.Current.Resources["GreenVelnobex"];
            btnSi.TextColor = (Color)Application.Current.Resources["GreenVelnobex"];
            btnNo.BackgroundColor = (Color)Application.Current.Resources["GreenVelnobex"];
            btnNo.BorderColor = Color.Transparent;
            btnNo.TextColor = Color.White;
            entryCode.IsVisible = false;
            // TrySetResult does nothing if a result was already set, so repeated taps cannot
            // throw.
            TaskCompletionSource.TrySetResult(code);
            PopupNavigation.Instance.RemovePageAsync(this);
        }

        /// <summary>
        /// Evento que regresa el codigo de invitado o en caso de no ingresarlo regresa un vacio, tambien cierra el popup
        /// </summary>
        private void Next_Tapped(object sender, EventArgs e)
        {
            // Null or empty text becomes string.Empty. Other text is trimmed, so "  AB12 " becomes
            // "AB12" and "   " becomes an empty string.
            code = string.IsNullOrEmpty(entryReferenceCode.Text) ? string.Empty : entryReferenceCode.Text.Trim();
            TaskCompletionSource.TrySetResult(code);
            PopupNavigation.Instance.RemovePageAsync(this);
        }

        /// <summary>
        /// Al cerrar el popup regresa el código capturado
        /// </summary>
        protected override void OnDisappearing()
        {
            // Removing the page from btnNo_Clicked or Next_Tapped also lands here, but this
            // TrySetResult is then ignored because the result is already set.
            code = string.IsNullOrEmpty(entryReferenceCode.Text) ? string.Empty : entryReferenceCode.Text.Trim();
            TaskCompletionSource.TrySetResult(code);
            base.OnDisappearing();
        }

        /// <summary>
        /// Evento que abre la vista de escaner del QR
        /// </summary>
        private async void ReaderQR_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Flag that stops a second action sheet from opening while one is being built.
                // ScannerPage_Disappearing also clears it.
                if (isPageOpen == false)
                {
                    isPageOpen = true;

                    var config = new ActionSheetConfig()
                    .SetUseBottomSheet(true);

                    config.Message = "Opciones";
                    config.Title = "Escoge una opción";

                    config.SetCancel("Cancelar");
                    config.Add("Cámara", OpenQR, "camera_icon.png");
                    config.Add("Galería", OpenGalery, "photo_icon.png");

                    // ActionSheet returns without waiting for a choice, so the flag is cleared as
                    // soon as the sheet is shown. The chosen option then runs OpenQR or
                    // OpenGalery.
                    UserDialogs.Instance.ActionSheet(config);
                    isPageOpen = false;
                }
            }
            catch (Exception execption)
            {
                // Errors are sent to the remote log instead of being shown to the user.
                await CoreController.SendLogError(Methods.GetInfoDevice(execption.Message, "CreateAccountPage.xaml.cs", "ReaderQR_Tapped"));
            }
        }

        /// <summary>
        /// Método para abrir la galería del dispositivo y seleccionar la imagen del código QR
        /// </summary>
        private async void OpenGalery()
        {
            // If photo access is not granted, the user is offered the app settings and the method
            // stops. They must pick the option again after granting access.
            if (await Methods.RequestAsync_Fixed<Permissions.Photos>() != PermissionStatus.Granted)
            {
                string platform = Device.RuntimePlatform == Device.iOS ? "iPhone" : "Dispositivo";
                if (await DisplayAlert("Esta función requiere acceso a la geleria.", $"En la configuración del {platform}, selecciona Velnobex y activa la galeria.", "Ir a Configuración", "Ahora no"))
                {
                    DependencyService.Get<IAppSettings>().OpenAppSettings();
                }
                return;
            }
            var photo = await CrossMedia.Current.PickPhotoAsync();
            if( photo != null )
            {
                var s = photo.GetStream();
                // Sizes the buffer from the stream length and fills it with a single Read call.
                var bytes = new byte[s.Length];
                s.Read(bytes, 0, bytes.Length);
                s.Seek(0, System.IO.SeekOrigin.Begin);

                var list = await GoogleVisionBarCodeScanner.Methods.ScanFromImage(bytes);
                var count = list.Count;
                // An image with no detectable barcode shows an error alert and leaves the entry
                // text as it was.
                if (count.Equals(0))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("El código QR es incorrecto", Type.Error, false));
                    return;
                }
                // When the image holds several barcodes, only the first one is used.
                codeReference = list[0].DisplayValue;
                entryReferenceCode.Text = codeReference;
                var result = await InformacionController.ValidateReferenceCode(entryReferenceCode.Text, AppEnvironment.IdSocio);
                // ValidCode changes only when the call succeeds; otherwise it keeps its previous
                // value. The count variable is reused to hold the status code.
                if (result.IsSuccess())
                {
                    Methods.Toast(result.Result.Log);
                    count = result.Result.StatusCode;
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
        /// Método para abrir la cámara y leer el código QR
        /// </summary>
        private async void OpenQR()
        {
            var permissionResult = await Methods.RequestAsync_Fixed<Permissions.Camera>();
            // Platform name shown in the permission alert text: "iPhone" on iOS and "Android"
            // elsewhere.
            string platform = "Android";
            if (Device.RuntimePlatform == Device.iOS)
            {
                platform = "iPhone";
            }
            if (permissionResult != PermissionStatus.Granted)
            {
                if (await DisplayAlert("Esta función requiere acceso a la cámara.", $"En la configuración de {platform}, selecciona Velnobex y activa la cámara.", "Ir a Configuración", "Ahora no"))
                {
                    DependencyService.Get<IAppSettings>().OpenAppSettings();
                }
                return;
            }
            var scannerPage = new ScannerPage();
            await PopupNavigation.Instance.PushAsync(scannerPage);
            // Handler is attached after the scanner page has been pushed, and it receives the
            // decoded text.
            scannerPage.scanResult += (resultText) =>
            {
                // The result is moved to the main thread because it updates the entry and popup
                // navigation.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var loader = Methods.Loader();
                    await PopupNavigation.Instance.PushAsync(loader);
                    codeReference = resultText;
                    entryReferenceCode.Text = codeReference;
                    // Not awaited, so the loader removal goes ahead while the scanner closes.
                    // Closing the scanner triggers validation through ScannerPage_Disappearing.
                    PopupNavigation.Instance.RemovePageAsync(scannerPage);
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                });
            };
            // Validation runs whenever the scanner disappears, including when it is closed without
            // a scan. In that case it checks whatever text is already in the entry.
            scannerPage.Disappearing += ScannerPage_Disappearing;
        }

        /// <summary>
        /// Evento que, al cerrar la vista del escáner, valida si el código es correcto para la compra
        /// </summary>
        private async void ScannerPage_Disappearing(object sender, EventArgs e)
        {
            try
            {
                // Clears the flag here as well, so the action sheet can be opened again after
                // scanning.
                isPageOpen = false;
                var result = await InformacionController.ValidateReferenceCode(entryReferenceCode.Text, AppEnvironment.IdSocio);
                if (result.IsSuccess())
                {
                    Methods.Toast(result.Result.Log);
                    if (result.Result.StatusCode.Equals(200))
                    {
                        ValidCode = true;
                    }
                    else
                    {
                        ValidCode = false;
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
