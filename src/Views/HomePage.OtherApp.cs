/*
 * Sets up the home page's startup and reload flow. The constructor turns away a user whose banned
 * value is set by resetting app state and showing a login page. Otherwise it wires the Closed
 * handler, clears the filter fields and removes two stored preference flags. OnAppearing first
 * checks the current user and location through IsPermissionsGranted. It then makes sure the shared
 * SignalR hub connection exists, is started and has joined the "HomePageUsers" group. On the first
 * appearance it shows the loaders and calls ValidarConexion, which either loads data or swaps the
 * content for a no-internet panel, and the retry button repeats that sequence.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Velnobex.ApiClient;
using Newtonsoft.Json;
using Velnobex.Controls;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.ViewModels;
using Microsoft.AspNetCore.SignalR.Client;
using Plugin.Geolocator;
using Velnobex.Services.Api;
using Velnobex.Services.CombosService;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using GeoCoordinate = Xamarin.Forms.GoogleMaps.Position;
using Location = Xamarin.Essentials.Location;

namespace Velnobex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        

        public HomePage()
        {
            InitializeComponent();

            // Any non-null banned value ends construction here, so none of the later setup runs
            // for such a user. App state is disposed and the main page is replaced on the UI
            // thread.
            if (App.CurrentUser.banned!=null)
            {
                AlertHelper.ShowAlert(this, "Usuario", "Usuario no está habilitado");
                App.Dispose();
                Device.BeginInvokeOnMainThread(() => App.Current.MainPage = new NavigationPage(new LoginPage()));
                return;
            }

            if (DateTime.Now < App.CurrentUser.banned)
            {
                AlertHelper.ShowAlert(this, "Usuario", "Usuario no está habilitado");
                App.Dispose();
                Device.BeginInvokeOnMainThread(() => App.Current.MainPage = new NavigationPage(new LoginPage()));
                return;
            }


            // Closing the page disposes app-wide state through HomePage_Closed.
            Closed += HomePage_Closed;
            // Filter state starts cleared, so the first load is unfiltered.
            filtered = false;
            maxRechargeFilter = null;
            minRechargeFilter = null;

            IRozetkaService rozetkaService = DependencyService.Get<IRozetkaService>();
            rozetkaService.ConfirmarCompraRozetka();

            // Each key is removed only when present, so after construction both keys read as
            // absent.
            if (Xamarin.Essentials.Preferences.ContainsKey("deleted"))
            {
                Xamarin.Essentials.Preferences.Remove("deleted");
            }
            if (Xamarin.Essentials.Preferences.ContainsKey("ShowFirstTime"))
            {
                Xamarin.Essentials.Preferences.Remove("ShowFirstTime");
            }
            
 
        }

     

        private void HomePage_Closed(object sender, EventArgs e)
        {
            App.Dispose();
        }

        private DataTemplate CreateComboItemTemplate()
        {
            // The factory runs once per item. It builds an image 350 units high, bound to the
            // item's "foto" property and filling its space, inside a rounded frame that clips it
            // to the corners; the shadow is enabled only on Android.
            return new DataTemplate(() =>
            {
                var image = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 350
                };
                image.SetBinding(CachedImage.SourceProperty, "foto", BindingMode.TwoWay);

                return new Frame
                {
                    Padding = new Thickness(0),
                    CornerRadius = 10,
                    Margin = new Thickness(10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsClippedToBounds = true,
                    HasShadow = Device.RuntimePlatform == Device.Android,
                    Content = image
                };
            });
        }


        protected override async void OnAppearing()
        {
            try
            {
                // This returns early only when there is no current user, and IsPermissionsGranted
                // has then already switched the app to a login page.
                if (!IsPermissionsGranted())
                {
                    return;
                }

                // The hub connection is created lazily and started if disconnected. It then joins
                // the "HomePageUsers" group on every appearance that gets this far.
                if (App.HubConnection == null)
                {
                    await App.InitConnection();
                }
                if (App.HubConnection.State == HubConnectionState.Disconnected)
                {
                    await App.HubConnection.StartAsync();
                }

                if (App.HubConnection != null)
                {
                    await App.HubConnection.InvokeAsync(
                        "AddToGroup",
                        "HomePageUsers");
                }

                // firstTime is cleared before loading, so later appearances skip the full reload
                // and go to the "Qr" preference branch.
                if (firstTime)
                {
                    firstTime = false;
                    stackMain.IsVisible = true;
                    loader.IsVisible = true;
                    loader.IsRunning = true;

                    // The loading dialog is shown everywhere except iOS; the page's own activity
                    // indicator is running in both cases.
                    if (Device.RuntimePlatform!=Device.iOS)
                    UserDialogs.Instance.ShowLoading("Por favor espere..");

                    await ValidarConexion();
                    

                }
                else
                {
                    if (meterQrCuando!=null)

                    if (Xamarin.Essentials.Preferences.Get("Qr", 0) != 0 && Xamarin.Essentials.Preferences.ContainsKey("Qr"))
                    {
                        // A nonzero stored "Qr" value hands off to metQr and stops here. Otherwise
                        // meterQrCuando is reset.
                        metQr();
                        return;
                    }
                    else
                    {
                        meterQrCuando = null;
                    }
                }

            }
            catch (Exception exception)
            {
                // async void has no caller to observe failures, so exceptions are written to the
                // console and swallowed.
                Console.WriteLine(exception);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Reports the hardware back press as not handled by this page, without calling the base
        /// implementation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            bool res = false;
            return res;
        }

        /// <summary>
        /// Returns false only when App.CurrentUser is null. When geolocation is unsupported or
        /// disabled, it opens the location settings screen and still returns true.
        /// </summary>
        public bool IsPermissionsGranted()
        {
            if (App.CurrentUser == null)
            {
                App.Dispose();
                Device.BeginInvokeOnMainThread(() => App.Current.MainPage = new Login());
                return false;
            }

            if (CrossGeolocator.IsSupported == false || CrossGeolocator.Current.IsGeolocationEnabled==false)
            {
                IUserLocationService userLocationService = DependencyService.Get<IUserLocationService>();
               userLocationService.GoToLocationSettingsSettings(Navigation);
            }
            else
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The location lookup is queued on the UI thread and not awaited, so the
                    // method returns true before it completes; errors go to standard error.
                    try
                    {
                        IUserLocationService userLocationService = DependencyService.Get<IUserLocationService>();
                        var location = await userLocationService.GetLocationAsync();
                        if (location != null)
                        {
                            IGeoCoding geoCoding = DependencyService.Get<IGeoCoding>();
                            // Copies the coordinates into a Xamarin.Essentials Location, the type
                            // the geocoding service accepts.
                            Location locationClient = new Location();
                            locationClient.Latitude = location.Latitude;
                            locationClient.Longitude = location.Longitude;
                            var placemark = await geoCoding.GetStreetFromLocationAsync(locationClient);
                        }
                    }
                    catch (Exception exception)
                    {
                        Console.Error.WriteLine(exception);
                    }
                });

          

            return true;
        }
        

      





       

      

        GeoLocationHelper locationHelper = new GeoLocationHelper();

    



        

        

        /// <summary>
        /// Clears filtered, then branches on TestConnection. On success it hides the no-internet
        /// panel, clears hideAll and awaits LoadDataAsync, logging any exception. On failure it
        /// hides the content sections, shows the no-internet panel and offers a retry alert.
        /// </summary>
        public async Task ValidarConexion()
        {
            filtered = false;
            if (await Conexion.TestConnection())
            {
                try
                {
                    stackNoInternet.IsVisible = false;
                    hideAll=false;
                    await LoadDataAsync();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }

            else
            {
               
                // Every content section is hidden so the no-internet panel is the only visible
                // content.
                carouselCombos.IsVisible = false;
                indicatorCombos.IsVisible = false;
                lblTitleCategorias.IsVisible = false;
                collectionCategorias.IsVisible = false;
                lblTitleNegocios.IsVisible = false;
                frameBusqueda.IsVisible = false;
                frameUbicacion.IsVisible = false;
                ListProduct.IsVisible = false;

                stackNoInternet.IsVisible = true;
                loader.IsVisible = false;
                // The loading dialog is dismissed before the alert so it does not remain over it.
                UserDialogs.Instance.HideLoading();
                AlertHelper.ShowAlert(this,
                    "Fallo al cargar información",
                    "Actualmente no tiene una conexión estable a internet.",
                    "REINTENTAR",
                    Navigation);
            }
        }

        /// <summary>
        /// The retry handler runs the same hub setup as OnAppearing, then shows the loaders and
        /// checks the connection again.
        /// </summary>
        private async void BtnTryConnection_OnClicked(object sender, EventArgs e)
        {
            try
            {
               
                
                if (App.HubConnection == null)
                {
                    await App.InitConnection();
                }
                if (App.HubConnection.State == HubConnectionState.Disconnected)
                {
                    await App.HubConnection.StartAsync();
                }

                if (App.HubConnection != null)
                {
                    await App.HubConnection.InvokeAsync(
                        "AddToGroup",
                        "HomePageUsers");
                }

                stackMain.IsVisible = true;
                loader.IsVisible = true;
                loader.IsRunning = true;

                if (Device.RuntimePlatform != Device.iOS)
                    UserDialogs.Instance.ShowLoading("Por favor espere..");

                    ValidarConexion();
            }
            catch (Exception exception)
            {
                // As in OnAppearing, exceptions from this async void handler are logged and
                // swallowed.
                Console.WriteLine(exception);
            }
            finally
            {
            }
        }


        
    }
}
