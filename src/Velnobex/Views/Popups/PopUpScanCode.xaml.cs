using Acr.UserDialogs;
using LeoJHarris.FormsPlugin.Abstractions;
using Plugin.Media;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.IO;
using Velnobex.Clases;
using Velnobex.Controller;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpScanCode : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// ValidCode only becomes true after a server validation answers 200; actionQR is never
        /// reset here, so scanResult fires at most once per popup instance.
        /// </summary>
        bool isPageOpen,ValidCode,actionQR;
        /// <summary>
        /// estableciendo los eventos del Pop up
        /// </summary>
        /// <param name="resultText"></param>
        /// <param name="telefono"></param>
        public delegate void ScanResult(string resultText, string telefono);
        public event ScanResult scanResult;


        public PopUpScanCode()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Valida los datos capturados y los regresa por medio del evento
        /// </summary>
        private async void btnCreateAccount_Clicked(object sender, EventArgs e)
        {
            //se requiere el número obligatoriamente
            //el código de referencia es opcional 
            if (string.IsNullOrWhiteSpace(entryNumeroTelefono.Text))
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingresa un número telefónico",Type.Error));
                return;
            }

            // An empty reference code passes without validation, but a typed code that never went
            // through a scan or gallery validation is rejected.
            if (!ValidCode && !string.IsNullOrWhiteSpace(entryReferenceCode.Text))
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("El código de referencia es incorrecto",Type.Error));
                return;
            }
            
            // Once either button has sent the event, later taps do nothing.
            if (!actionQR)
            {
                actionQR = true;
                //cerra la pantalla y me regresa un objeto con estos datos
                //el numero de telefono se requiere
                //el código de referencia es opcional
                scanResult?.Invoke(entryReferenceCode.Text, entryNumeroTelefono.Text);
            }
        }

        /// <summary>
        /// Si el cliente no quiere completar su registro,
        /// puede cerrar el pop up
        /// </summary>
        private void Cancel_Tapped(object sender, EventArgs e)
        {
            // Cancel sends the same event with the current entry values and uses up the single
            // send, so a later create tap is ignored.
            if (!actionQR)
            {
                //se definie esto para validar solamente un envio del evento debido a las
                //conexiones lentas que pueden generar mas de un clic en la app
                //y el evento recuperado es un envio de datos considerablemente retardado
                actionQR = true;
                scanResult?.Invoke(entryReferenceCode.Text, entryNumeroTelefono.Text);
            }
        }

        /// <summary>
        /// Obtiene el QR por medio del escáner que se abre en el momento
        /// o por medio de la galeria
        /// </summary>
        private async void Reader_QR(object sender, EventArgs e)
        {
            try
            {
                //validar que no se abra el Pop up mas de una vez
                if (!isPageOpen)
                {
                    isPageOpen = true;
                    var config = new ActionSheetConfig()
                          .SetUseBottomSheet(true);
                    config.Message = "Opciones";
                    config.Title = "Escoge una opción";
                    config.SetCancel("Cancelar");
                    config.Add("Escanear código", OpenQR, "camera_icon.png");
                    config.Add("Galería", OpenGalery, "photo_icon.png");
                    // ActionSheet returns without waiting for a choice, so the flag is cleared
                    // right after the sheet is shown; the scanner path clears it again when the
                    // scanner disappears.
                    UserDialogs.Instance.ActionSheet(config);

                    isPageOpen = false;
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message,
                    "PopUpScanCode.xaml.cs", "Reader_QR"));
            }
        }

        /// <summary>
        /// El estatus code de la transacción indica si el código fue el correcto
        /// </summary>
        private async void OpenGalery()
        {
            try
            {
                var photo = await CrossMedia.Current.PickPhotoAsync();
                if (photo != null)
                {
                    //Extrar información de la Imagen
                    var stream = photo.GetStream();
                    byte[] img = new byte[stream.Length];
                    stream.Read(img, 0, img.Length);
                    // The stream is rewound after copying it into the array, leaving it at its
                    // start.
                    stream.Seek(0, SeekOrigin.Begin);

                    //Leer la informació de la imagen
                    List<GoogleVisionBarCodeScanner.BarcodeResult> detectedBarcodes = await GoogleVisionBarCodeScanner.Methods.ScanFromImage(img);

                    //Confirmar si no existe conteniido y mostrar mensaje de error
                    if (detectedBarcodes.Count.Equals(0))
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("El código QR es incorrecto", Type.Error));
                    }
                    else
                    {
                        //Colocar la información en el control entry y validar el código
                        entryReferenceCode.Text = detectedBarcodes[0].DisplayValue;

                        //Validando el código de quien nos comparte su número
                        var transaction = await InformacionController.ValidateReferenceCode(entryReferenceCode.Text,
                            AppEnvironment.IdSocio);

                        //si el resultado fue correcto, continuar, si no, mostrar mensaje en el toast
                        if (transaction.IsSuccess())
                        {
                            Methods.Toast(transaction.Result.Log);
                            // Only status 200 counts as a valid code; any other status marks it
                            // invalid.
                            if (transaction.Result.StatusCode.Equals(200))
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
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message,
                    "PopUpScanCode.xaml.cs", "OpenGalery"));
            }

        }//OpenGallery

        /// <summary>
        /// El estatus code de la transacción indica si el código fue el correcto
        /// </summary>
        private async void OpenQR()
        {
            try
            {
                //Estableciendoo los valores del Scanner
                ScannerPage scannerPage = new ScannerPage();
                await PopupNavigation.Instance.PushAsync(scannerPage);

                //Evento de regreso del escáner 
                scannerPage.scanResult += (resultText) =>
                {
                    // The scanner callback is marshalled to the main thread because it updates UI
                    // controls and pushes popups.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var loader = Methods.Loader();
                        await PopupNavigation.Instance.PushAsync(loader);

                        //Colocar la información en el control entry y validar el código
                        entryReferenceCode.Text = resultText;
                        PopupNavigation.Instance.RemovePageAsync(scannerPage, true);
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                    });
                };

                // Disappearing also fires when the scanner closes without a result, so validation
                // then runs on the code already in the entry, which may be empty or an earlier
                // value.
                scannerPage.Disappearing += ScannerPage_Disappearing;
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message,
                    "PopUpScanCode.xaml.cs", "OpenQR"));
            }
        }

        private async void ScannerPage_Disappearing(object sender, EventArgs e)
        {
            // Clearing the flag lets the options sheet open again after the scanner closes.
            isPageOpen = false;

            //Validando el código de quien nos comparte su número
            var transaction = await InformacionController.ValidateReferenceCode(entryReferenceCode.Text, 
                AppEnvironment.IdSocio);

            //si el resultado fue correcto, continuar, si no, mostrar mensaje en el toast
            if (transaction.IsSuccess())
            {
                Methods.Toast(transaction.Result.Log);
                // Same rule as the gallery path: a failed request leaves ValidCode unchanged, and
                // only 200 sets it true.
                if (transaction.Result.StatusCode.Equals(200))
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
}
