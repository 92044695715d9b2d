using Acr.UserDialogs;
using Lottie.Forms;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using LinearGradientBrush = Xamarin.Forms.LinearGradientBrush;
using Position = Xamarin.Forms.GoogleMaps.Position;
using Stream = Xamarin.Forms.PlatformConfiguration.TizenSpecific.Stream;
using System;
using System.Linq;
using System.Windows.Input;
using Velnobex.ViewModels;
using static Velnobex.ViewModels.GoogleApiViewModel;
using static Xamarin.Essentials.Permissions;

namespace Velnobex.Views.Taxi
{    
    public partial class ProgramDirectionsMapTaxi : PopupPage
    {
        public static readonly BindableProperty CalculateCommandProperty = BindableProperty.Create(
            propertyName: "CalculateCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(MainPage),
            defaultValue: default(ICommand));

        public static readonly BindableProperty UpdateCommandProperty = BindableProperty.Create(
            propertyName: "UpdateCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(MainPage),
            defaultValue: default(ICommand));

    }
}
