using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velnobex.Services;
using Velnobex.ViewModels;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration.TizenSpecific;
using Plugin.Geolocator.Abstractions;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Acr.UserDialogs;
using FFImageLoading;
using Velnobex.Views.Templates;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpSearch : PopupPage
    {
    }
}
