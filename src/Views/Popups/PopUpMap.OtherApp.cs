/*
 * Holds one part of the popup class: its initial field state and a constructor that builds the
 * XAML-defined view.
 */
using System.Collections.Generic;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WebServices;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms.GoogleMaps;
using System.Runtime.CompilerServices;
using static Velnobex.Models.Direccion;
using Velnobex.ViewModels;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Velnobex.Services;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpMap
    {
        /// <summary>
        /// Starts empty, so any reader sees no recent addresses until something fills it.
        /// </summary>
        private List<DireccionesType> DireccionesRecientes = new List<DireccionesType>();
        UserDialogs Dialog = UserDialogs.Instance;
        /// <summary>
        /// ENTRAPICKUP resolves through the static import of Direccion.
        /// </summary>
        ENTRA entra=ENTRAPICKUP;
        public PopUpMap()
        {
            // Creates the elements declared in XAML, so it must run before any named element is
            // used.
            InitializeComponent();
        }
    }
}
