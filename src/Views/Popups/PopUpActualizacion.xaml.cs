/*
 * Popup that shows one of three panels: an outdated app version, no internet access, or no
 * connection to the server hub. The version panel's button opens the app's store page. The two
 * retry buttons share one pattern: they push a loader popup, run a check, and on success remove
 * this popup and raise an event. The loader is removed whether or not the check succeeds. Callers
 * should subscribe to actionInternet or actionConexion before the user can retry.
 */
using System;
using System.Linq;
using Velnobex.Clases;
using Velnobex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Velnobex.Clases.AppEnvironment;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpActualizacion : Rg.Plugins.Popup.Pages.PopupPage
    {
        public PopUpActualizacion(ViewType viewType)
        {
            InitializeComponent();
            // Tapping outside cannot dismiss the popup, so in the retry modes it closes only
            // through a successful retry handler.
            CloseWhenBackgroundIsClicked = false;
            SelectView(viewType);
        }

        void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            string packageName = AppInfo.PackageName;
            // Only iOS and Android get a store address here.
            string url = "";
            if (Device.RuntimePlatform == "iOS")
            {
                // idApple comes from AppEnvironment through the static using.
                url = "https://apps.apple.com/mx/app/velnobex/id"+ idApple;

            }else if (Device.RuntimePlatform == "Android")
            {

                url = "https://play.google.com/store/apps/details?id=" + packageName;
            }

            Device.OpenUri(new Uri(url));
        }

        async void btnInternet_Clicked(System.Object sender, System.EventArgs e)
        {
            var loaderUI = Velnobex.Clases.Methods.Loader();
            try
            {
                // The loader is pushed first so it sits above this popup while the check runs.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loaderUI);
                // Any access level other than None counts as online. When offline, this popup
                // stays open and only the loader is dropped.
                if (Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.None)
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
                    actionInternet?.Invoke();
                }
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loaderUI);
            }
            catch (Exception)
            {
                // Removal is guarded because the exception may come before the loader was pushed.
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Contains(loaderUI))
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loaderUI);
            }
        }
        public enum ViewType
        {
            NO_INTERNET,
            VERSION, 
            NO_CONEXION,
        }
        /// <summary>
        /// Each case sets all three panels, so exactly one is visible. Any other value leaves the
        /// XAML defaults.
        /// </summary>
        void SelectView(ViewType viewType)
        {
            switch (viewType)
            {
                case ViewType.NO_CONEXION:
                    stackVersion.IsVisible = false;
                    stackInternet.IsVisible = false;
                    stackProblemaV.IsVisible = true;
                    break;
                case ViewType.NO_INTERNET:
                    stackVersion.IsVisible = false;
                    stackInternet.IsVisible = true;
                    stackProblemaV.IsVisible = false;
                    break;
                case ViewType.VERSION:
                    stackVersion.IsVisible = true;
                    stackInternet.IsVisible = false;
                    stackProblemaV.IsVisible = false;
                    break;
            }
        }
        public delegate void ActionInternet();
        public event ActionInternet actionInternet;

        async void btnConexion_Clicked(System.Object sender, System.EventArgs e)
        {
            var loaderUI = Velnobex.Clases.Methods.Loader();
            try
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loaderUI);
                // Any hub state other than Connected leaves this popup open.
                if (HubManager.Instance.ValidatePing() == Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Connected)
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
                    // Always passes true from this handler.
                    actionConexion?.Invoke(true);
                }
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loaderUI);
            }
            catch (Exception)
            {      
                // A failed check restarts the hub connection before the loader is removed.
                HubManager.Instance.StartConnection();
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loaderUI);
            }
        }

        public delegate void ActionConexion(bool validVersion);
        public event ActionConexion actionConexion;
    }
}
