using ImageCircle.Forms.Plugin.Abstractions;
using Newtonsoft.Json;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Xamarin.Forms.PancakeView;
using Rg.Plugins.Popup.Extensions;
using Plugin.Media;
using Xamarin.Forms.GoogleMaps;
using QRCoder;
using Plugin.Media.Abstractions;
using BarcodeScanner.XF;
using Acr.UserDialogs;
using MonkeyCache.FileStore;
using System.Net.Http;
using Xamarin.Forms.Skeleton;
using NodaTime;
using NodaTime.Calendars;
using System.Security.Cryptography;
using XamarinFastEntry.Behaviors;
using Sharpnado.Shadows;
using Xamarin.Forms.OpenWhatsApp;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;

namespace Velnobex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
    }
}
