/*
 * Collects a phone number and an optional reference code, then hands both to whoever subscribes to
 * scanResult. The code can be typed, read by the camera through a ScannerPage popup, or decoded
 * from a gallery image, and each of these paths sends the current text to
 * InformacionController.ValidateReferenceCode to update ValidCode. Create-account and cancel taps
 * raise scanResult at most once, guarded by actionQR. isPageOpen keeps QR_Tapped from stacking
 * option sheets while one is being built.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AspNetCore.SignalR.Client;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Views.Popups;
using Clases = Velnobex.Clases;
using Type = Velnobex.Views.Popups.Type;
using System.Timers;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Pages;
using Plugin.Media;
using Plugin.Permissions.Abstractions;
using BarcodeScanner.XF;
using ZXing.Mobile;
using Plugin.Media.Abstractions;

namespace Velnobex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneSocial : ContentPage
    {
        /// <summary>
        /// Set while QR_Tapped builds the option sheet; cleared right after the sheet is shown and
        /// again when the scanner page disappears.
        /// </summary>
        private bool isPageOpen = false;
        /// <summary>
        /// Result of the most recent successful validation call: true only for status code 200; a
        /// failed call leaves the previous value untouched.
        /// </summary>
        private bool ValidCode = false;
        /// <summary>
        /// Once set, neither create-account nor cancel raises scanResult again for this page
        /// instance.
        /// </summary>
        private bool actionQR = false;
        /// <summary>
        /// Subscribers get the reference code first and the phone number second, matching the order
        /// the handlers pass entryReferenceCode.Text and entryNumeroTelefono.Text.
        /// </summary>
        public event ScanResult scanResult; // evento para pasar el contenido del QR
        public delegate void ScanResult(string resultText, string telefono);

        public PhoneSocial()
        {
            InitializeComponent();
            RenderView();
        }

        void RenderView()
        {
            // Only iOS gets a fixed entry height of 45; other platforms keep the XAML default.
            if(Device.RuntimePlatform == "iOS")
            {
                entryNumeroTelefono.HeightRequest = 45;
                entryReferenceCode.HeightRequest = 45;
            }
            
        }

        private async void btnCreateAccount_Clicked(object sender, EventArgs e)
        {
            // The phone number is mandatory; the reference code is optional.
            if (String.IsNullOrWhiteSpace(entryNumeroTelefono.Text))
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingresa un número telefónico", Type.Error, false));
                return;
            }
            // Validation runs even for an empty code, refreshing ValidCode before the check below.
            var referenceCode = await InformacionController.ValidateReferenceCode(entryReferenceCode.Text, Clases.AppEnvironment.IdSocio);
           
            if (referenceCode.IsSuccess())
            {
                Clases.Methods.Toast(referenceCode.Result.Log);

                if (referenceCode.Result.StatusCode.Equals(200))
                    ValidCode = true;
                else
                    ValidCode = false;
            }
            // An invalid code blocks only when text was entered; for example a blank field with a
            // non-200 status still continues to raise scanResult.
            if(!ValidCode && !String.IsNullOrWhiteSpace(entryReferenceCode.Text))
            {
               await PopupNavigation.Instance.PushAsync(new AlertDialog("El código de referencia es incorrecto", Type.Error, false));
                return;
            }
            // Later taps after the first raise do nothing.
            if (!actionQR)
            {
                actionQR = true;
                scanResult?.Invoke(entryReferenceCode.Text, entryNumeroTelefono.Text);
            }
        }
        
        private void Cancel_Tapped(object sender, EventArgs e)
        {
            // Cancelling still passes the current field values to subscribers, then removes this
            // page from the navigation stack.
            if (!actionQR)
            {
                actionQR = true;
                scanResult?.Invoke(entryReferenceCode.Text, entryNumeroTelefono.Text);
                Navigation.RemovePage(this);
            }
        }          

        private async void QR_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!isPageOpen)
                {
                    isPageOpen = true;
                    
                    // Bottom-sheet style; Android uses the overload that takes a null action and
                    // icon for the cancel button.
                    var config = new Acr.UserDialogs.ActionSheetConfig().SetUseBottomSheet(true);
                    config.Message = "Opciones";
                    config.Title = "Escoge una opción";
                    if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                    { config.SetCancel("Cancelar", null, null); }
                    else
                    { config.SetCancel("Cancelar"); }
                    config.Add("Escanear código", OpenQR, "camera_icon.png");
                    config.Add("Galería", OpenGalery, "photo_icon.png");
                    // The call does not wait for the user's choice, so isPageOpen is cleared as
                    // soon as the sheet has been requested.
                    Acr.UserDialogs.UserDialogs.Instance.ActionSheet(config);
                    isPageOpen = false;
                }
                
            }
            catch (Exception ex)
            {
                // Failures are only reported through CoreController.SendLogError; the user sees
                // nothing.
                await CoreController.SendLogError(Clases.Methods.GetInfoDevice(ex.Message, "PopUpScanCode.xaml.cs", "Reader_QR"));
            }
                   
        }

        private async void OpenGalery()
        {
            try
            {
                // Without photo access the user may jump to the app settings, and no picker is
                // shown.
                var Permiso = await Clases.Methods.RequestAsync_Fixed<Xamarin.Essentials.Permissions.Photos>();
                if (Permiso != Xamarin.Essentials.PermissionStatus.Granted)
                {
                    var Dispositivo = Xamarin.Forms.Device.RuntimePlatform == "iOS" ? "iPhone" : "Dispositivo";
                    var Action = await DisplayAlert("Esta función requiere acceso a la geleria.", $"En la configuración del {Dispositivo}, selecciona Velnobex y activa la galeria.", "Ir a Configuración", "Ahora no");
                    if (Action)
                    {
                        DependencyService.Get<Interfaces.IAppSettings>().OpenAppSettings();
                    }
                    return;
                }
                
                var photo = await Plugin.Media.CrossMedia.Current.PickPhotoAsync();
                
                if (photo != null)
                {
                    // The whole image is read into a byte array sized from the stream length, then
                    // the stream is rewound.
                    var stream = photo.GetStream();
                    byte[] datos = new byte[stream.Length];
                    stream.Read(datos, 0, datos.Length);
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                    // When several codes are found, only the first result's DisplayValue is used;
                    // zero results shows an error and leaves the field unchanged.
                    var Qr = await GoogleVisionBarCodeScanner.Methods.ScanFromImage(datos);
                    var cause = Qr.Count;

                    if (cause.Equals(0))
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("El código QR es incorrecto", Type.Error, false));
                        return;
                    }
                    entryReferenceCode.Text= Qr[0].DisplayValue;                    
                    
                    var referenceCode = await InformacionController.ValidateReferenceCode(entryReferenceCode.Text, Clases.AppEnvironment.IdSocio);

                    if (referenceCode.IsSuccess())
                    {
                        Clases.Methods.Toast(referenceCode.Result.Log);
                        // cause is reused here to hold the HTTP-style status code instead of the
                        // result count.
                        cause = referenceCode.Result.StatusCode;
                        if (cause.Equals(200))
                            ValidCode = true;
                        else
                            ValidCode = false;                        
                    }
                }               
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Clases.Methods.GetInfoDevice(ex.Message, "PopUpScanCode.xaml.cs", "OpenGalery"));
            }
        }

        

        private async void OpenQR()
        {
            ScannerPage scannerPage;
            try
            {              
                // The device label used in the settings prompt is "iPhone" on iOS and the generic
                // word elsewhere.
                var Permiso = await Clases.Methods.RequestAsync_Fixed<Xamarin.Essentials.Permissions.Camera>();
                var Dispositivo = "Dispositivo";
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                {
                    Dispositivo = "iPhone";
                }

                if (Permiso != Xamarin.Essentials.PermissionStatus.Granted)
                {
                    
                    var Action = await DisplayAlert("Esta función requiere acceso a la cámara.", $"En la configuración del {Dispositivo}, selecciona Velnobex y activa la cámara.", "Ir a Configuración", "Ahora no");
                    if (Action)
                    {
                        DependencyService.Get<Interfaces.IAppSettings>().OpenAppSettings();
                    }
                    return;
                }
                // The scanner popup is pushed before its handlers are attached, so both
                // subscriptions happen after it is on screen.
                scannerPage = new ScannerPage();
                await PopupNavigation.Instance.PushAsync(scannerPage, true);

                // Scan results are marshalled to the main thread, where a loader popup covers the
                // field update while the scanner popup is removed.
                scannerPage.scanResult += (resultText) =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var loader = Clases.Methods.Loader();
                        await PopupNavigation.Instance.PushAsync(loader, true);                                         
                        entryReferenceCode.Text = resultText;
                        // Removal of the scanner is started without awaiting it; its disappearance
                        // triggers the validation in ScannerPage_Disappearing.
                        PopupNavigation.Instance.RemovePageAsync(scannerPage, true);
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                        return;
                    });
                    return;
                };
                // Validation happens on disappearance rather than in the scan handler, so it also
                // runs when the scanner is closed without a scan, checking whatever text the field
                // already holds.
                scannerPage.Disappearing += ScannerPage_Disappearing;
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Clases.Methods.GetInfoDevice(ex.Message, "PopUpScanCode.xaml.cs", "OpenQR"));
            }
        }

        /// <summary>
        /// Clears the sheet guard and validates the field's current text against the partner id
        /// from AppEnvironment; ValidCode changes only when the call succeeds.
        /// </summary>
        private async void ScannerPage_Disappearing(object sender, EventArgs e)
        {
            isPageOpen = false;
            var referenceCode = await InformacionController.ValidateReferenceCode(entryReferenceCode.Text, Clases.AppEnvironment.IdSocio);
            if (referenceCode.IsSuccess())
            {
                Clases.Methods.Toast(referenceCode.Result.Log);
                if (referenceCode.Result.StatusCode.Equals(200))
                    ValidCode = true;
                else
                    ValidCode = false;
            }
        }
    }
}
