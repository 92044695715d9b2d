using Velnobex.Clases;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using ConektaSDK;
using Velnobex.Models.Carrito;
using Velnobex.Models;
using Velnobex.Services.API;
using Rg.Plugins.Popup.Pages;
using System.Timers;
using Sharpnado.Shadows;
using Acr.UserDialogs;
using Velnobex.ViewModels.Popups;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;
using Openpay.Xamarin.Customers;
using MonkeyCache.FileStore;
using Plugin.Media;
using Xamarin.Forms.OpenWhatsApp;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json.Linq;
using static Velnobex.Models.Carrito.Carrito;
using Openpay.Xamarin.Exceptions;
using Plugin.Permissions.Abstractions;
using Velnobex.Clases.Card;
using Rg.Plugins.Popup.Pages;
using static Velnobex.ViewModels.ShoppingCarViewModelV1_1;
using static Velnobex.Models.Carrito.Complemento;
using Velnobex.ViewModels.Cupon;
using Velnobex.Popups.ViewModels;
using Xamarin.Forms.Skeleton;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;

namespace Velnobex.Views.Popups

{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ShoppingCarV2 : Controls.PopUpRender
    {
    }
}
