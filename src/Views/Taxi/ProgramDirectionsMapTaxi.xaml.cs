/*
 * Shows a popup with a map of a scheduled taxi trip's origin and destination, plus their addresses
 * and the chosen date and time. The constructor fills the labels and centres the camera on the
 * origin, then asks the GoogleApiViewModel from the BindingContext to load the route. Dragging a
 * pin reverse-geocodes the new spot and writes its coordinates into the shared
 * TaxiServicioClienteRegistro. Tapping recalculate rebuilds both addresses from the pins and
 * reloads the route. A network listener switches between the main content and an offline view, and
 * Boolean flags stop repeated taps from opening a page twice.
 */
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Services;
using Velnobex.ViewModels;
using Velnobex.Views.Popups;
using Velnobex.Views.Redesign;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using Location = Xamarin.Essentials.Location;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramDirectionsMapTaxi : PopupPage
    {
        private ICommand back;
        private ICommand goToCurrentPosition;
        private ICommand shake;

        public ICommand CalculateCommand
        {
            // Bindable property, so bindings and XAML can set the command; the setter skips
            // SetValue and the change notice when the same command is assigned again.
            get => (ICommand)GetValue(CalculateCommandProperty);
            set
            {
                if (Equals(CalculateCommand, value))
                {
                    return;
                }

                SetValue(CalculateCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand UpdateCommand
        {
            get => (ICommand)GetValue(UpdateCommandProperty);
            set
            {
                if (Equals(UpdateCommand, value))
                {
                    return;
                }

                SetValue(UpdateCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand BackCommand
        {
            // Plain field-backed command, raising PropertyChanged only when a different instance
            // is assigned.
            get => back;
            set
            {
                if (Equals(back, value))
                {
                    return;
                }

                back = value;
                OnPropertyChanged();
            }
        }

        public ICommand GoToCurrentPositionCommand
        {
            get => goToCurrentPosition;
            set
            {
                if (Equals(goToCurrentPosition, value))
                {
                    return;
                }

                goToCurrentPosition = value;
                OnPropertyChanged();
            }
        }

        public ICommand ShakeCommand
        {
            get => shake;
            set
            {
                if (Equals(shake, value))
                {
                    return;
                }

                shake = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// TripKm and TripTime are copied into the registration and passed to the resume page when
        /// the user continues.
        /// </summary>
        private int TripTime, TripKm;
        /// <summary>
        /// Re-entry guards: each is set while its action runs so a second tap in that window does
        /// nothing.
        /// </summary>
        private bool ContinueAction, BackAction, CancelAction, GoToHomeAction;
        private DateTime FechaSelected;
        private NetworkService NetworkService;
        private GoogleApiViewModel googleApiViewModel;
        private Models.TaxiServicioClienteRegistroProgram TaxiServicioClienteRegistro;

        /// <summary>
        /// Keeps the registration object by reference, so pin drags and recalculation change the
        /// caller's instance directly.
        /// </summary>
        public ProgramDirectionsMapTaxi(Models.TaxiServicioClienteRegistroProgram taxiServicioClienteRegistro, DateTime fechaSelected)
        {
            InitializeComponent();

            this.TaxiServicioClienteRegistro = taxiServicioClienteRegistro;
            this.FechaSelected = fechaSelected;

            // Command
            CalculateCommand = new Command<GoogleApiViewModel.RouteHelper>(Calculate);
            UpdateCommand = new Command<List<Position>>(Update);

            GoToCurrentPositionCommand = new Command(GoToStartRoute);
            BackCommand = new Command(Back);

            // Reads the view model that InitializeComponent put in BindingContext; if it is of
            // another type this is null, and LoadRoute's call then throws and is logged.
            googleApiViewModel = BindingContext as GoogleApiViewModel;
            lblDirectionOrigin.Text = $"{TaxiServicioClienteRegistro.DireccionOrigen.calle} {TaxiServicioClienteRegistro.DireccionOrigen.numeroExterior} {TaxiServicioClienteRegistro.DireccionOrigen.colonia}";
            lblDirectionDestino.Text = $"{TaxiServicioClienteRegistro.DireccionDestino.calle} {TaxiServicioClienteRegistro.DireccionDestino.numeroExterior} {TaxiServicioClienteRegistro.DireccionDestino.colonia}";
            // Culture-formatted weekday, day and month name, then the short time, with the Spanish
            // connector "a las" between them.
            lblFecha.Text = string.Format("{0:dddd, dd MMMM} a las {1}", fechaSelected.Date, fechaSelected.ToShortTimeString());

            // The decimal coordinates are cast to double for the map Position; zoom level 13
            // frames the area around the origin before the route loads.
            map.InitialCameraUpdate = CameraUpdateFactory.NewCameraPosition(new CameraPosition(new Position((double)taxiServicioClienteRegistro.DireccionOrigen.latitud, (double)taxiServicioClienteRegistro.DireccionOrigen.longitud), 13d, 30d, 0d));

            NetworkService = NetworkService.Instance;
            // Subscribed here as well as in OnAppearing, which unsubscribes first so the handler
            // is never attached twice.
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;

            LoadRoute();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing before adding keeps exactly one subscription however many times the page
            // reappears.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detached while hidden so the singleton service does not touch this page's controls.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
        }

        private void Update(List<Position> obj)
        {
        }

        private async void LoadRoute()
        {
            try
            {
                // Coordinates are passed as strings using the current culture's decimal format;
                // the view model draws the route on the bound map.
                await googleApiViewModel.LoadRoute(TaxiServicioClienteRegistro.DireccionOrigen.latitud.ToString(), TaxiServicioClienteRegistro.DireccionOrigen.longitud.ToString(), TaxiServicioClienteRegistro.DireccionDestino.latitud.ToString(), TaxiServicioClienteRegistro.DireccionDestino.longitud.ToString());
            }
            catch (Exception ex)
            {
                // Any failure, including a null view model, is only logged, so the map stays
                // without a route.
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "DirectionsMap.xaml.cs", "LoadRoute"));
            }
        }

        private async Task<Address> GetAdress(double lat, double lng)
        {
            // Wraps the raw latitude and longitude in the Geolocator Position type that
            // CoordinatesService expects.
            return await CoordinatesService.GetCurrentAddressForPosition(new Plugin.Geolocator.Abstractions.Position
            {
                Latitude = lat,
                Longitude = lng
            });
        }

        private void NetworkService_NetworkListenerEvent()
        {
            // Any status other than full Internet access, such as local-only or none, hides the
            // map content and shows the offline panel.
            if (NetworkService.NetworkStatus != NetworkAccess.Internet)
            {
                ContentMain.IsVisible = false;
                NoInternet.IsVisible = true;
                return;
            }
            ContentMain.IsVisible = true;
            NoInternet.IsVisible = false;
        }

        private async void map_PinDragEnd(object sender, PinDragEventArgs e)
        {
            try
            {
                // Shows the recalculate button, because after a drag the drawn route no longer
                // matches the pins.
                btnReCalulate.IsVisible = true;

                // Only a pin labelled exactly "Origen" counts as the origin; a pin with any other
                // label updates the destination.
                if (e.Pin.Label.Equals("Origen"))
                {
                    Address addres = await GetAdress(e.Pin.Position.Latitude, e.Pin.Position.Longitude);
                    // Builds the label from the reverse-geocoded parts; empty parts leave gaps
                    // between the commas.
                    lblDirectionOrigin.Text = $"{addres.Thoroughfare} {addres.SubThoroughfare}, {addres.SubLocality}, {addres.Locality}, {addres.AdminArea}, {addres.PostalCode}";
                    // Coordinates are stored as decimals in the registration, while the other
                    // address fields from the earlier lookup stay as they were until recalculation
                    // replaces them.
                    TaxiServicioClienteRegistro.DireccionOrigen.latitud = (decimal)e.Pin.Position.Latitude;
                    TaxiServicioClienteRegistro.DireccionOrigen.longitud = (decimal)e.Pin.Position.Longitude;
                }
                else
                {
                    Address addres = await GetAdress(e.Pin.Position.Latitude, e.Pin.Position.Longitude);
                    lblDirectionDestino.Text = $"{addres.Thoroughfare} {addres.SubThoroughfare}, {addres.SubLocality}, {addres.Locality}, {addres.AdminArea}, {addres.PostalCode}";
                    TaxiServicioClienteRegistro.DireccionDestino.latitud = (decimal)e.Pin.Position.Latitude;
                    TaxiServicioClienteRegistro.DireccionDestino.longitud = (decimal)e.Pin.Position.Longitude;
                }

            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "DirectionsMap.xaml.cs", "map_PindDragEnd"));
            }
        }

        private void TryConnection_Clicked(object sender, EventArgs e)
        {
            // Offline taps only shake the panel; when online, the visibility switch happens in the
            // network handler, not here.
            if (NetworkService.NetworkStatus != NetworkAccess.Internet)
            {
                ShakeCommand.Execute(null);
                return;
            }
        }

        private void Back(object obj)
        {
            // BackAction is never cleared, so this page instance can close itself once.
            if (!BackAction)
            {
                BackAction = true;
                PopupNavigation.Instance.RemovePageAsync(this, true);
            }
        }

        private async void ReCalculateRoute_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Takes the first pin as origin and the second as destination; with fewer than two
                // pins, ElementAt throws and the catch logs it.
                var source = map.Pins.First().Position;
                var destination = map.Pins.ElementAt(1).Position;
                Location locationSource = new Location(source.Latitude, source.Longitude);
                Location locationDestination = new Location(destination.Latitude, destination.Longitude);
                // Straight-line distance between the pins, not road distance; for example, 0.25 km
                // becomes 250 m and is rejected by the check below.
                Distance distance = Distance.FromKilometers(Location.CalculateDistance(locationSource, locationDestination, DistanceUnits.Kilometers));

                if (distance.Meters < 300)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("La distancia mínima para ordenar un taxi es de 300 mts.", Popups.Type.Error), true);
                    return;
                }
                // Created before geocoding but shown only after both lookups finish, just around
                // the route reload.
                var loader = Methods.Loader();
                var originResult = await CoordinatesService.GeoCodingCoordinate(source.Latitude, source.Longitude);
                var origin = originResult.Item1;
                // Replaces the origin with a new object built from the geocoded result, using its
                // own coordinates rather than the pin's; the same street number goes into both the
                // exterior and interior fields.
                TaxiServicioClienteRegistro.DireccionOrigen = new Models.DireccionFavorRegistro()
                {
                    calle = origin.Thoroughfare,
                    ciudad = origin.Locality,
                    codigoPostal = int.TryParse(origin.PostalCode, out var cpOrigen) ? cpOrigen : 0,
                    colonia = origin.SubLocality,
                    estado = origin.AdminArea,
                    latitud = Convert.ToDecimal(origin.Location.Latitude),
                    longitud = Convert.ToDecimal(origin.Location.Longitude),
                    numeroExterior = origin.SubThoroughfare,
                    numeroInterior = origin.SubThoroughfare,
                    pais = origin.CountryName,
                    isDirectionMap = true,
                };
                var destinationResult = await CoordinatesService.GeoCodingCoordinate(destination.Latitude, destination.Longitude);
                var destination2 = destinationResult.Item1;
                TaxiServicioClienteRegistro.DireccionDestino = new Models.DireccionFavorRegistro()
                {
                    calle = destination2.Thoroughfare,
                    ciudad = destination2.Locality,
                    codigoPostal = int.TryParse(destination2.PostalCode, out var cpDestino) ? cpDestino : 0,
                    colonia = destination2.SubLocality,
                    estado = destination2.AdminArea,
                    latitud = Convert.ToDecimal(destination2.Location.Latitude),
                    longitud = Convert.ToDecimal(destination2.Location.Longitude),
                    numeroExterior = destination2.SubThoroughfare,
                    numeroInterior = destination2.SubThoroughfare,
                    pais = destination2.CountryName,
                    isDirectionMap = true,
                };
                // LoadRoute is async void and returns at its first await, so the loader is removed
                // soon after the route request starts, not when it ends.
                await PopupNavigation.Instance.PushAsync(loader, true);
                LoadRoute();
                btnReCalulate.IsVisible = false;
                await PopupNavigation.Instance.RemovePageAsync(loader, true);
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "DirectionsMap.xaml.cs", "ReCalculateRoute_Tapped"));
            }
        }

        private void GoToStartRoute(object obj)
        {
            try
            {
                // Plays the button animation, then pans the map, animated, to a 3000 m radius
                // around the stored origin.
                anim.Play();
                // Uses the registration's origin, so after a drag or recalculation the camera
                // centres on the updated point.
                map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position((double)TaxiServicioClienteRegistro.DireccionOrigen.latitud, (double)TaxiServicioClienteRegistro.DireccionOrigen.longitud), Distance.FromMeters(3000)), true);
                return;
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "DirectionsMap.xaml.cs", "GoToStartRoute"));
            }
        }

        private void Cancel_Tapped(object sender, EventArgs e)
        {
            try
            {
                // CancelAction stays set until the confirm popup disappears, which blocks a second
                // confirm dialog meanwhile.
                if (!CancelAction)
                {
                    CancelAction = true;
                    Favors.ConfirmCancelFavor confirmCancelFavor = new Favors.ConfirmCancelFavor("Al cancelar se perderá toda la configuración de tu viaje.");
                    // The push is not awaited; both handlers are attached right after it starts.
                    PopupNavigation.Instance.PushAsync(confirmCancelFavor, true);
                    confirmCancelFavor.ConfirmTappedEvent += Confirm_ConfirmTappedEvent;
                    confirmCancelFavor.Disappearing += Confirm_Disappearing;
                }
            }
            catch (Exception ex)
            {
                CancelAction = false;
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ResumeFavor.xaml.cs", "Cancel_Tapped"));
            }
        }

        private void Confirm_Disappearing(object sender, EventArgs e)
        {
            // Clears the guard whether the dialog closed by confirming or by dismissal, so cancel
            // can be tapped again.
            CancelAction = false;
        }

        private void Confirm_ConfirmTappedEvent()
        {
            try
            {
                // GoToHomeAction is never cleared after success, so navigation to Home happens
                // once per page instance.
                if (!GoToHomeAction)
                {
                    GoToHomeAction = true;
                    var homePage = new Home();
                    // Navigation runs on the main thread: it pushes Home first and then removes
                    // every other page, so the stack is never left empty.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(homePage);
                        foreach (var item in Application.Current.MainPage.Navigation.NavigationStack.ToList())
                            if (item != homePage)
                            {
                                try
                                {
                                    // Pages that cannot be removed are skipped silently, so one
                                    // failure does not stop the loop.
                                    Application.Current.MainPage.Navigation.RemovePage(item);
                                }
                                catch (Exception)
                                { }
                            }
                        // Closes all popups, this one included, once Home is the only page left.
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.TryPopAllAsync();
                    });
                    // Cleared synchronously, before the queued navigation runs.
                    CancelAction = false;
                }

            }
            catch (Exception ex)
            {
                GoToHomeAction = false;
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ResumeFavor.xaml.cs", "Confirm_ConfirmTappedEvent"));
            }
        }

        private async void btnContinuar_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ContinueAction)
                {
                    ContinueAction = true;
                    // Writes the trip distance and time into the registration before passing it,
                    // together with the same values, to the resume popup.
                    TaxiServicioClienteRegistro.kmDestinoCliente = TripKm;
                    TaxiServicioClienteRegistro.tiempoAproximado = TripTime;
                    await PopupNavigation.Instance.PushAsync(new ProgramResumeTaxi(TaxiServicioClienteRegistro, FechaSelected, TripKm, TripTime), true);
                    // Reset only after the resume popup has been pushed, so taps during the push
                    // are ignored.
                    ContinueAction = false;
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ProgramDirectionsMapTaxi", "btnContinuar_Clicked"));
            }
        }
    }
}
