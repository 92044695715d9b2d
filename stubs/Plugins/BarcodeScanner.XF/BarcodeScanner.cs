// Stand-in for BarcodeScanner.XF 5.x (not the real package): CameraView (StandIn SendDetected stands for a code in front of the camera) and ScanFromImage, which really decodes the image (SkiaSharp + ZXing.Net).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;
using ZXing;
using ZXing.Common;

namespace GoogleVisionBarCodeScanner
{
    public enum BarcodeFormats { All, QRCode, Code128, Code39, Code93, CodaBar, DataMatrix, Ean13, Ean8, Itf, Pdf417, Upca, Upce, Aztec }

    public enum BarcodeTypes { Unknown, ContactInfo, Email, Isbn, Phone, Product, Sms, Text, Url, WiFi, GeographicCoordinates, CalendarEvent, DriversLicense }

    public class BarcodeResult
    {
        public BarcodeTypes BarcodeType { get; set; }
        public BarcodeFormats BarcodeFormat { get; set; }
        public string DisplayValue { get; set; }
        public string RawValue { get; set; }
    }

    public class OnDetectedEventArg : EventArgs
    {
        public List<BarcodeResult> BarcodeResults { get; set; }
        public byte[] ImageData { get; set; }

        public OnDetectedEventArg() => BarcodeResults = new List<BarcodeResult>();
    }

    public class CameraView : View
    {
        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(CameraView), true);

        public static readonly BindableProperty AutoStartScanningProperty =
            BindableProperty.Create(nameof(AutoStartScanning), typeof(bool), typeof(CameraView), true);

        public static readonly BindableProperty VibrationOnDetectedProperty =
            BindableProperty.Create(nameof(VibrationOnDetected), typeof(bool), typeof(CameraView), true);

        public static readonly BindableProperty DefaultTorchOnProperty =
            BindableProperty.Create(nameof(DefaultTorchOn), typeof(bool), typeof(CameraView), false);

        public static readonly BindableProperty TorchOnProperty =
            BindableProperty.Create(nameof(TorchOn), typeof(bool), typeof(CameraView), false);

        public static readonly BindableProperty ScanIntervalProperty =
            BindableProperty.Create(nameof(ScanInterval), typeof(int), typeof(CameraView), 500);

        public event EventHandler<OnDetectedEventArg> OnDetected;

        public bool IsScanning { get => (bool)GetValue(IsScanningProperty); set => SetValue(IsScanningProperty, value); }
        public bool AutoStartScanning { get => (bool)GetValue(AutoStartScanningProperty); set => SetValue(AutoStartScanningProperty, value); }
        /// <summary>
        /// TorchOn and VibrationOnDetected only store values in this stub; in the plugin the torch
        /// lights and the phone vibrates on a detection.
        /// </summary>
        public bool VibrationOnDetected { get => (bool)GetValue(VibrationOnDetectedProperty); set => SetValue(VibrationOnDetectedProperty, value); }
        public bool DefaultTorchOn { get => (bool)GetValue(DefaultTorchOnProperty); set => SetValue(DefaultTorchOnProperty, value); }
        public bool TorchOn { get => (bool)GetValue(TorchOnProperty); set => SetValue(TorchOnProperty, value); }
        public int ScanInterval { get => (int)GetValue(ScanIntervalProperty); set => SetValue(ScanIntervalProperty, value); }

        // Stand-in only: a code is held in front of the camera. Nothing happens while the view is not scanning.
        public bool SendDetected(string text)
        {
            if (!IsScanning) return false;
            var args = new OnDetectedEventArg();
            args.BarcodeResults.Add(new BarcodeResult { BarcodeFormat = BarcodeFormats.QRCode, BarcodeType = Methods.TypeOf(text), DisplayValue = text, RawValue = text });
            OnDetected?.Invoke(this, args);
            return true;
        }
    }

    public static class Methods
    {
        /// <summary>
        /// Nothing is asked of the user in this stub, which only reads the recorded permission
        /// status; the plugin requests camera permission.
        /// </summary>
        public static Task<bool> AskForRequiredPermission() =>
            Task.FromResult(Xamarin.Essentials.StandIn.Phone.PermissionStatus == Xamarin.Essentials.PermissionStatus.Granted);

        /// <summary>
        /// Empty in this stub, so no CameraView's IsScanning changes; the plugin uses this call to
        /// pause or resume scanning.
        /// </summary>
        public static void SetIsScanning(bool isScanning) { }

        internal static BarcodeTypes TypeOf(string text)
        {
            if (string.IsNullOrEmpty(text)) return BarcodeTypes.Unknown;
            if (Uri.TryCreate(text, UriKind.Absolute, out var u) && (u.Scheme == "http" || u.Scheme == "https")) return BarcodeTypes.Url;
            if (text.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)) return BarcodeTypes.Email;
            if (text.StartsWith("tel:", StringComparison.OrdinalIgnoreCase)) return BarcodeTypes.Phone;
            return BarcodeTypes.Text;
        }

        static BarcodeFormats FormatOf(BarcodeFormat f) => f switch
        {
            BarcodeFormat.QR_CODE => BarcodeFormats.QRCode,
            BarcodeFormat.CODE_128 => BarcodeFormats.Code128,
            BarcodeFormat.CODE_39 => BarcodeFormats.Code39,
            BarcodeFormat.CODE_93 => BarcodeFormats.Code93,
            BarcodeFormat.CODABAR => BarcodeFormats.CodaBar,
            BarcodeFormat.DATA_MATRIX => BarcodeFormats.DataMatrix,
            BarcodeFormat.EAN_13 => BarcodeFormats.Ean13,
            BarcodeFormat.EAN_8 => BarcodeFormats.Ean8,
            BarcodeFormat.ITF => BarcodeFormats.Itf,
            BarcodeFormat.PDF_417 => BarcodeFormats.Pdf417,
            BarcodeFormat.UPC_A => BarcodeFormats.Upca,
            BarcodeFormat.UPC_E => BarcodeFormats.Upce,
            BarcodeFormat.AZTEC => BarcodeFormats.Aztec,
            _ => BarcodeFormats.All,
        };

        // Decodes the codes found in a picture (PNG, JPEG, …); an unreadable picture or one without codes gives an empty list.
        public static Task<List<BarcodeResult>> ScanFromImage(byte[] imageArray)
        {
            var found = new List<BarcodeResult>();
            if (imageArray == null || imageArray.Length == 0) return Task.FromResult(found);
            using var data = SKData.CreateCopy(imageArray);
            using var codec = SKCodec.Create(data);
            if (codec == null) return Task.FromResult(found);
            using var decoded = SKBitmap.Decode(codec);
            if (decoded == null) return Task.FromResult(found);
            using var rgba = decoded.Copy(SKColorType.Rgba8888);
            if (rgba == null) return Task.FromResult(found);
            var width = rgba.Width;
            var height = rgba.Height;
            var src = rgba.Bytes;
            var pixels = new byte[width * height * 4];
            for (var y = 0; y < height; y++)
                Buffer.BlockCopy(src, y * rgba.RowBytes, pixels, y * width * 4, width * 4);

            var source = new RGBLuminanceSource(pixels, width, height, RGBLuminanceSource.BitmapFormat.RGBA32);
            var reader = new BarcodeReaderGeneric
            {
                AutoRotate = true,
                Options = new DecodingOptions { TryHarder = true }
            };
            var results = reader.DecodeMultiple(source) ?? new Result[0];
            found.AddRange(results.Where(r => r?.Text != null).Select(r => new BarcodeResult
            {
                BarcodeFormat = FormatOf(r.BarcodeFormat),
                BarcodeType = TypeOf(r.Text),
                DisplayValue = r.Text,
                RawValue = r.Text
            }));
            return Task.FromResult(found);
        }
    }
}
