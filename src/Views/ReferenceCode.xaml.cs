/*
 * Shows the signed-in user's referral code as text and as a QR image in a popup, lets the user
 * share a composed image card of it, and exposes an optional link. The constructor and the retry
 * button follow the same path: when the device has network access they fill in the code, build the
 * QR and show the main panel, otherwise they show the no-internet panel. GenerateCodeQR keeps the
 * PNG bytes in QrByte, and ShareCode later draws them onto a template with a header, a footer and
 * captions before saving the result to the cache directory and opening the share sheet. GetLinks
 * runs without being awaited and sets LinkBases, whose setter updates BasesVisible.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using System;
using System.Linq;
using System.Net;
using System.Windows.Input;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Helpers;
using Velnobex.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
namespace Velnobex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReferenceCode : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>Share command</summary>
        private ICommand gsc;

        /// <summary>Imagen en bytes</summary>
        private byte[] QrByte;

        private string _codeReference;

        private bool basesVisible;

        private SocioLinks link;
        public ICommand ShareCommand
        {
            get { return gsc; }

            set
            {
                if (Equals(gsc, value))
                    return;

                gsc = value;
                OnPropertyChanged(nameof(ShareCommand));
            }

        }

        public bool BasesVisible
        {
            get {
                return basesVisible;
            }
            set
            {
                // The early return means no change notifications fire when the value is unchanged.
                if (basesVisible == value)
                    return;
                basesVisible = value;
                OnPropertyChanged(nameof(BasesVisible));
                // A null property name signals that every property changed, so all bindings on the
                // page are refreshed.
                OnPropertyChanged(null);
            }
        }
        
        public SocioLinks LinkBases {
            get
            {
                return link;

            }
            set
            {
                if (Equals(link, value))
                    return;
                link = value;
                OnPropertyChanged(nameof(LinkBases));
                // Visibility follows the link text: a null LinkBases or a blank link hides the
                // section, and any non-blank link shows it.
                BasesVisible = !string.IsNullOrWhiteSpace(link?.link); 
                OnPropertyChanged(null);
            }
        }

        SKBitmap PlantillaBitmap;

        SKBitmap QRBitmap;

        SKBitmap HeaderBitmap;

        SKBitmap FooterBitmap;
        /// <summary>
        /// GetLinks is started whether or not the device is online, so the link section can appear
        /// on the no-internet screen as well.
        /// </summary>
        public ReferenceCode()
        {
            InitializeComponent();
            ShareCommand = new Command(ShareCode);
            if (Connectivity.NetworkAccess != NetworkAccess.None)
            {
                _codeReference = AppEnvironment.MiUsuario.codigoVelnobex;
                CodeReference.Text = _codeReference;
                GenerateCodeQR();
                stackMain.IsVisible = true;
                stackNoInternet.IsVisible = false;

            }
            else
            {
                stackMain.IsVisible = false;
                stackNoInternet.IsVisible = true;
            }

            GetLinks();
        }

        void GenerateCodeQR()
        {
            var qrGenerator = new QRCoder.QRCodeGenerator();
            // ECC level L is QRCoder's lowest error-correction level, which keeps the code's
            // module grid as small as possible.
            var qrCode = qrGenerator.CreateQrCode(_codeReference, QRCoder.QRCodeGenerator.ECCLevel.L); 
            var qrCodeImage = new QRCoder.PngByteQRCode(qrCode); 
            // The argument is the pixel size of each QR module, so a module grid N modules wide
            // gives an image 27·N pixels wide.
            var qrCodeBytes = qrCodeImage.GetGraphic(27);

            // The factory lambda opens a new stream over the same bytes each time the image source
            // is read, so the image can be loaded more than once.
            ImageSource im = ImageSource.FromStream(() => new System.IO.MemoryStream(qrCodeBytes));
            // ShareCode later reads these bytes to draw the QR onto the shared card.
            QrByte = qrCodeBytes;
            qr.Source = im;
        }

        async void ShareCode(object obj)
        {

            if (Connectivity.NetworkAccess != NetworkAccess.None)
            {
                PlantillaBitmap = BitmapExtensions.LoadBitmapResource(typeof(ReferenceCode), "Velnobex.Svg.plantillaQR.png");
                HeaderBitmap = BitmapExtensions.LoadBitmapResource(typeof(ReferenceCode), "Velnobex.Svg.header.png");
                FooterBitmap = BitmapExtensions.LoadBitmapResource(typeof(ReferenceCode), "Velnobex.Svg.footer.png");
                QRBitmap = BitmapExtensions.LoadBitmapResourceByBytes(typeof(ReferenceCode), QrByte);
                var texto = "Mi código QR";
                var texto2 = "" + AppEnvironment.MiUsuario.Usuario.nombre + " " + AppEnvironment.MiUsuario.Usuario.apellidos + "";

                using (var paint = new SKPaint
                {
                    TextSize = 60,
                    Color = SKColor.Parse("#3A506B"),
                    TextAlign = SKTextAlign.Center
                })
                {
                    var textBounds = new SKRect();
                    paint.MeasureText(texto, ref textBounds);
                    // Half of the template's height serves as the x position, and with centered
                    // alignment this is the horizontal center of both captions.
                    var xText = PlantillaBitmap.Height / 2;
                    using (var paint2 = new SKPaint
                    {
                        TextSize = 50,
                        Color = SKColor.Parse("#3A506B22"),
                        TextAlign = SKTextAlign.Center
                    })
                    using (var canvas = new SKCanvas(PlantillaBitmap))
                    {
                        // Drawing order decides layering: the header, QR and footer go down first,
                        // and the captions are drawn over them at baselines 250 and 330.
                        canvas.DrawBitmap(HeaderBitmap, 0, 0);
                        canvas.DrawBitmap(QRBitmap, 250, 300);
                        canvas.DrawBitmap(FooterBitmap, 0, 1100);

                        canvas.DrawText(texto, xText, 250, paint);
                        canvas.DrawText(texto2, xText, 330, paint2);

                    }
                }
                using (var memStream = new System.IO.MemoryStream())
                using (var wstream = new SKManagedWStream(memStream))
                {
                    // The card is encoded as JPEG at quality 50, which keeps the shared file
                    // small.
                    PlantillaBitmap.Encode(wstream, SKEncodedImageFormat.Jpeg, 50);

                    byte[] data = memStream.ToArray();
                    // The file name is built from the user's id, so each share overwrites that
                    // user's previous file in the cache directory.
                    var fileName = $"QR_{AppEnvironment.LogInCliente.MiUsuario.id_usuario}.png";
                    string cachePath, filePath;

                    cachePath = FileSystem.CacheDirectory;

                    filePath = System.IO.Path.Combine(cachePath, fileName);
                    System.IO.File.WriteAllBytes(filePath, data);
                    // Share.RequestAsync needs a file on disk, which is why the bytes are written
                    // to a file first.
                    await Xamarin.Essentials.Share.RequestAsync(new ShareFileRequest
                    {
                        Title = "Comparte tu código de referencia",
                        File = new ShareFile(filePath)
                    });
                    return;
                }
            }
            else
            {
                stackMain.IsVisible = false;
                stackNoInternet.IsVisible = true;
            }


        }
       
		async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			await PopupNavigation.Instance.RemovePageAsync(this);
		}
		/// <summary>
		/// Starts closing the popup without awaiting it, then returns the negation of the base
		/// handler's result.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			TapGestureRecognizer_Tapped(null, null);
			return !base.OnBackButtonPressed();
		}
		void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e) {


        }

        private async void GetLinks()
        {
            try
            {
                // The await yields control, so the page appears first and the link section turns
                // on later if an entry is found.
                var links = await InformacionController.GetLinks(2);
                if (links.IsSuccess() && links.Result.IsSuccess())
                {
                    var data = links.Result.Result;
                    // Entries with blank links are removed first, so Find can only return an entry
                    // with usable link text, or null when id 8 is absent.
                    data.RemoveAll(x=>string.IsNullOrWhiteSpace(x.link));
                    // A null result goes through the setter and hides the link section.
                    LinkBases = data.Find(x => x.id_link == 8);
                }
            }
            catch (Exception)
            {

            }
        }

        private async void Bases_Tapped(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(link.link))
            {
                await Helpers.Utils.OpenBrowser(link.link);
            }
        }

        private async void SwipeGestureRecognizer_Swiped_1(object sender, SwipedEventArgs e)
        {
            // A right swipe closes the popup only on iOS, and on other platforms the swipe is
            // ignored.
            if (e.Direction == SwipeDirection.Right && Device.RuntimePlatform == "iOS")
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        private async void btnTryConnection_Clicked(object sender, EventArgs e)
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.None)
            {
                _codeReference = Velnobex.Clases.AppEnvironment.MiUsuario.codigoVelnobex;
                CodeReference.Text = _codeReference;
                GenerateCodeQR();
                stackMain.IsVisible = true;
                stackNoInternet.IsVisible = false;
            }
            else
            {
                // The loader popup gives brief visual feedback that the retry ran, even though the
                // device is still offline.
                var loader = Velnobex.Clases.Methods.Loader();
                await PopupNavigation.Instance.PushAsync(loader);
                stackMain.IsVisible = false;
                stackNoInternet.IsVisible = true;
                PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }
    }

}
