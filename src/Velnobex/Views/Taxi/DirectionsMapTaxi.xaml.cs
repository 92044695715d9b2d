/*
 * A popup page that shows a taxi trip's route between the origin and destination held in a
 * registration record, and lets the rider adjust both ends before continuing. The constructor
 * reads the record's coordinates into fields, fills the address labels, centres the map on the
 * origin and asks the view model taken from BindingContext to load the route. The resulting route
 * reaches Calculate through CalculateCommand, which draws the polyline and two draggable pins and
 * keeps the trip time and kilometres. Dragging a pin updates the coordinate fields and labels, and
 * recalculating geocodes both pins, rewrites the record's addresses and reloads the route.
 * Continuing copies time and kilometres into the record and opens the summary popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.Views.Favors;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using Position = Xamarin.Forms.GoogleMaps.Position;
using Address = Plugin.Geolocator.Abstractions.Address;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DirectionsMapTaxi : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Set from BindingContext in the constructor; LoadRoute calls it, so a BindingContext of
        /// another type leaves it null and that call lands in LoadRoute's catch.
        /// </summary>
        ViewModels.GoogleApiViewModel googleApiViewModel;

        /// <summary>
        /// Two-way bindable command whose owner type is given as MainPage; the constructor assigns
        /// it a Command that runs Calculate with a route helper argument.
        /// </summary>
        public static readonly BindableProperty CalculateCommandProperty = BindableProperty.Create(nameof(CalculateCommand), typeof(ICommand), typeof(MainPage), null, BindingMode.TwoWay);
        public ICommand CalculateCommand
        {
            get => (ICommand)GetValue(CalculateCommandProperty);
            set
            {
                // Assigning the same command again skips both SetValue and the change
                // notification.
                if (Equals(CalculateCommand, value))
                {
                    return;
                }

                SetValue(CalculateCommandProperty, value);
                OnPropertyChanged(nameof(CalculateCommand));
            }
        }

        public static readonly BindableProperty UpdateCommandProperty = BindableProperty.Create(nameof(UpdateCommand), typeof(ICommand), typeof(MainPage));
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
                OnPropertyChanged(nameof(UpdateCommand));
            }
        }

        ICommand backCommand;
        public ICommand BackCommand
        {
            get => backCommand;
            set
            {
                if (Equals(backCommand, value))
                {
                    return;
                }

                backCommand = value;
                OnPropertyChanged(nameof(BackCommand));
            }
        }

        ICommand goToCurrentPositionCommand;
        public ICommand GoToCurrentPositionCommand
        {
            get => goToCurrentPositionCommand;
            set
            {
                if (Equals(goToCurrentPositionCommand, value))
                {
                    return;
                }

                goToCurrentPositionCommand = value;
                OnPropertyChanged(nameof(GoToCurrentPositionCommand));
            }
        }

        Models.TaxiServicioClienteRegistro TaxiServicioClienteRegistro;
        /// <summary>
        /// Runs its steps in order: coordinates must be in the fields before the camera is placed
        /// and before LoadRoute reads them.
        /// </summary>
        public DirectionsMapTaxi(Models.TaxiServicioClienteRegistro taxiServicioClienteRegistro)
        {
            InitializeComponent();
            TaxiServicioClienteRegistro = taxiServicioClienteRegistro;

            CalculateCommand = new Command<ViewModels.GoogleApiViewModel.RouteHelper>(Calculate);
            UpdateCommand = new Command<List<Position>>(Update);

            GoToCurrentPositionCommand = new Command(GoToStartRoute);
            // The cast yields null when BindingContext is not a GoogleApiViewModel.
            googleApiViewModel = BindingContext as ViewModels.GoogleApiViewModel;

            // The record stores coordinates as decimals; they are converted to doubles here for
            // map positions and later route requests.
            LatOrigin = Convert.ToDouble(taxiServicioClienteRegistro.DireccionOrigen.latitud);
            LongOrigin = Convert.ToDouble(taxiServicioClienteRegistro.DireccionOrigen.longitud);
            LatDestiny = Convert.ToDouble(taxiServicioClienteRegistro.DireccionDestino.latitud);
            LongDestiny = Convert.ToDouble(taxiServicioClienteRegistro.DireccionDestino.longitud);

            // Each label joins street, exterior number and neighbourhood with single spaces, so a
            // missing part leaves a doubled space rather than an error.
            lblDirectionOrigin.Text = taxiServicioClienteRegistro.DireccionOrigen.calle + " " + taxiServicioClienteRegistro.DireccionOrigen.numeroExterior + " " + taxiServicioClienteRegistro.DireccionOrigen.colonia;
            lblDirectionDestino.Text = taxiServicioClienteRegistro.DireccionDestino.calle + " " + taxiServicioClienteRegistro.DireccionDestino.numeroExterior + " " + taxiServicioClienteRegistro.DireccionDestino.colonia;

            // Starts the camera on the origin at zoom 13 before any route is drawn.
            map.InitialCameraUpdate = CameraUpdateFactory.NewCameraPosition(new CameraPosition(new Position(LatOrigin, LongOrigin), 13 , 30, 0));

            LoadRoute();

            BackCommand = new Command(Back);

            NetworkService = NetworkService.Instance;
            // Subscribed here and again in OnAppearing, which removes the handler first so it is
            // never attached twice.
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing before adding keeps exactly one subscription even though the constructor
            // already subscribed.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Unsubscribing while hidden stops network changes from toggling this page's panels.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
        }

        private void Update(List<Position> obj)
        {
        }

        /// <summary>
        /// Draws the route carried by the helper; a route with fewer than two points cannot give
        /// distinct start and end pins, so it shows an error popup and stops.
        /// </summary>
        async void Calculate(ViewModels.GoogleApiViewModel.RouteHelper obj)
        {
            try
            {
                if (obj.Positions.Count < 2)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al trazar tu ruta, verifica tus direcciones.", Popups.Type.Error, false), true);
                    return;
                }

                // Kept for btnContinuar_Clicked, which copies them into the record and passes them
                // to the summary popup.
                TripTime = obj.time;
                TripKm = obj.km;

                // Clearing old lines and pins first leaves exactly one route and two pins, so
                // ReCalculateRoute_Tapped can treat Pins[0] as origin and Pins[1] as destination.
                map.Polylines.Clear();
                map.Pins.Clear();

                // Also stored on the shared AppEnvironment so code outside this page can read the
                // last calculated route.
                AppEnvironment.routeHelper = obj;

                Polyline polyline = new Polyline { StrokeColor = (Color)Xamarin.Forms.Application.Current.Resources["GreenVelnobex"], StrokeWidth = 3 };
                foreach (var i in obj.Positions)
                {
                    polyline.Positions.Add(i);
                }
                map.Polylines.Add(polyline);
                // The first route point becomes the draggable origin pin; map_PinDragEnd tells the
                // pins apart by the "Origen" label.
                var pinOrigen = new Pin
                {
                    Type = PinType.Place,
                    Position = new Position(polyline.Positions.First().Latitude, polyline.Positions.First().Longitude),
                    Label = "Origen",
                    Address = string.Empty,
                    Tag = string.Empty,
                    IsDraggable = true,
                    Icon = Device.RuntimePlatform == Device.Android ? BitmapDescriptorFactory.FromBundle("PinVerdeTaxi.png") : BitmapDescriptorFactory.FromView(new Image { Source = "PinVerdeTaxi.png", WidthRequest = 50, HeightRequest = 50 })
                };


                map.Pins.Add(pinOrigen);

                // The last route point becomes the destination pin, added after the origin so it
                // sits at index 1.
                var pinDestino = new Pin
                {
                    Type = PinType.Place,
                    Position = new Position(polyline.Positions.Last().Latitude, polyline.Positions.Last().Longitude),
                    Label = "Destino",
                    Address = string.Empty,
                    Tag = string.Empty,
                    IsDraggable = true,
                    Icon = Device.RuntimePlatform == Device.Android ? BitmapDescriptorFactory.FromBundle("PinAzulTaxi.png") : BitmapDescriptorFactory.FromView(new Image { Source = "PinAzulTaxi.png", WidthRequest = 50, HeightRequest = 50 })
                };

                map.Pins.Add(pinDestino);

                // Places the camera on the route start at zoom 18, closer than the constructor's
                // zoom 13.
                map.InitialCameraUpdate =
                   CameraUpdateFactory.NewCameraPosition(new CameraPosition(new Position(polyline.Positions.First().Latitude, polyline.Positions.First().Longitude), 18, 30, 0));
            }
            catch (Exception e)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "DirectionsMap.xaml.cs", "Calculate"));
            }
        }

        /// <summary>
        /// Requests a route using whatever is in the four coordinate fields at call time, which
        /// after a drag are the dragged pin positions.
        /// </summary>
        async void LoadRoute()
        {
            try
            {
                await googleApiViewModel.LoadRoute(LatOrigin.ToString(), LongOrigin.ToString(), LatDestiny.ToString(), LongDestiny.ToString());
            }
            catch(Exception e)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "DirectionsMap.xaml.cs", "LoadRoute"));
            }
        }

        private async System.Threading.Tasks.Task<Address> GetAdress(double lat, double lng)
        {
          // Reverse-geocodes one coordinate pair into a Geolocator Address for the drag handler's
          // labels.
          return  await CoordinatesService.GetCurrentAddressForPosition(new Plugin.Geolocator.Abstractions.Position { Latitude = lat, Longitude = lng });
        }

        /// <summary>
        /// After either pin is dropped, the recalculate button is shown and the matching label and
        /// coordinate fields are updated; the drawn route stays as it was until a recalculation.
        /// </summary>
        private async void map_PinDragEnd(object sender, PinDragEventArgs e)
        {
            try
            {
                btnReCalulate.IsVisible = true;

                // Only the pin labelled "Origen" updates the origin; any other pin is handled as
                // the destination.
                if (e.Pin.Label.Equals("Origen"))
                {
                    Address adress = await GetAdress(e.Pin.Position.Latitude, e.Pin.Position.Longitude);
                    // Label format is street, number, neighbourhood, city, state and postal code,
                    // separated by commas.
                    lblDirectionOrigin.Text = adress.Thoroughfare + " " + adress.SubThoroughfare + ", " + adress.SubLocality + ", " + adress.Locality + ", " + adress.AdminArea + ", " + adress.PostalCode;
                    LatOrigin = e.Pin.Position.Latitude;
                    LongOrigin = e.Pin.Position.Longitude;
                }
                else
                {

                    Address adress = await GetAdress(e.Pin.Position.Latitude, e.Pin.Position.Longitude);
                    lblDirectionDestino.Text = adress.Thoroughfare + " " + adress.SubThoroughfare + ", " + adress.SubLocality + ", " + adress.Locality + ", " + adress.AdminArea + ", " + adress.PostalCode;
                    LatDestiny = e.Pin.Position.Latitude;
                    LongDestiny = e.Pin.Position.Longitude;
                }
            }
            catch(Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "DirectionsMap.xaml.cs", "map_PindDragEnd"));
            }
        }

        #region"Properties"

        /// <summary>
        /// Re-entry flags: each stops a second tap from repeating its action while the first is
        /// still in progress.
        /// </summary>
        bool CancelAction = false;
        bool ContinueAction = false;
        bool OpenDirectionsAction = false;
        bool BackAction = false;
        bool GoToHomeAction = false;

        /// <summary>
        /// Current trip endpoints, set from the record in the constructor and overwritten by pin
        /// drags; LoadRoute and GoToStartRoute read them.
        /// </summary>
        double LatOrigin;
        double LongOrigin;
        double LatDestiny;
        double LongDestiny;
        string NameOrigin;
        string NameDestiny;

        /// <summary>
        /// Route duration and distance copied from the last helper Calculate received.
        /// </summary>
        int TripTime;
        int TripKm;

        #endregion

        #region"NetWorkManager"
        NetworkService NetworkService;

        /// <summary>
        /// Shows the main content only while there is internet access; any other NetworkAccess
        /// value swaps in the offline panel.
        /// </summary>
        private void NetworkService_NetworkListenerEvent()
        {
            if(NetworkService.NetworkStatus != NetworkAccess.Internet)
            {
                ContentMain.IsVisible = false;
                NoInternet.IsVisible = true;
            }
            else
            {
                ContentMain.IsVisible = true;
                NoInternet.IsVisible = false;
            }
        }

        /// <summary>
        /// While still offline, a retry tap only runs ShakeCommand with a null parameter; when back
        /// online nothing happens here, since the network event switches the panels.
        /// </summary>
        private void TryConnection_Clicked(object sender, EventArgs e)
        {
            if(NetworkService.NetworkStatus != NetworkAccess.Internet)
            {
                ShakeCommand.Execute(null);
            }
        }
        #endregion

        #region"General"
        /// <summary>
        /// Only the first tap removes the popup; BackAction is not cleared afterwards, so later
        /// taps do nothing.
        /// </summary>
        private void Back(object obj)
        {
            if (!BackAction)
            {
                BackAction = true;
                PopupNavigation.Instance.RemovePageAsync(this, true);
            }
        }

        ICommand shakeCommand;
        public ICommand ShakeCommand
        {
            get => shakeCommand;
            set
            {
                if (Equals(shakeCommand, value))
                {
                    return;
                }

                shakeCommand = value;
                OnPropertyChanged(nameof(ShakeCommand));
            }
        }

        /// <summary>
        /// Plays the animation and moves the map to a 3000 metre radius around the current origin
        /// field, which may be a dragged position.
        /// </summary>
        private void GoToStartRoute(object obj)
        {
            try
            {
                anim.Play();
                map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(LatOrigin, LongOrigin), Distance.FromMeters(3000)), true);
            }
            catch(Exception e)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "DirectionsMap.xaml.cs", "GoToStartRoute"));
            }
        }

        /// <summary>
        /// The flag is cleared only after the summary popup push completes, so repeated taps during
        /// the push are ignored.
        /// </summary>
        private async void btnContinuar_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ContinueAction)
                {
                    ContinueAction = true;
                    // The record receives the values from the last Calculate call, not values
                    // recomputed from dragged pins.
                    TaxiServicioClienteRegistro.kmDestinoCliente = TripKm;
                    TaxiServicioClienteRegistro.tiempoAproximado = TripTime;
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ResumeTaxi(TaxiServicioClienteRegistro,TripTime,TripKm), true);
                    ContinueAction = false;
                }
            }
            catch(Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "DirectionsMap.xaml.cs", "btnContinuar_Clicked"));
            }
        }

        /// <summary>
        /// Opens a confirmation popup once; its Disappearing handler clears CancelAction so the
        /// user can try again after dismissing it.
        /// </summary>
        private void Cancel_Tapped(object sender, EventArgs e)
        {
            if (!CancelAction)
            {
                CancelAction = true;
                var popup = new ConfirmCancelFavor("Al cancelar se perderá toda la configuración de tu viaje.");
                PopupNavigation.Instance.PushAsync(popup, true);
                popup.ConfirmTappedEvent += Confirm_ConfirmTappedEvent;
                popup.Disappearing += Confirm_Disappearing;
            }
        }

        private void Confirm_Disappearing(object sender, EventArgs e)
        {
            CancelAction = false;
        }

        /// <summary>
        /// Rebuilds the trip from the two pins currently on the map: checks their straight-line
        /// distance, geocodes each end into the record and reloads the route.
        /// </summary>
        private async void ReCalculateRoute_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Index 0 is the origin and 1 the destination because Calculate adds pins in that
                // order after clearing.
                var positionX = map.Pins[0].Position;
                var positionY = map.Pins[1].Position;

                Location a = new Location(positionX.Latitude, positionX.Longitude);
                Location b = new Location(positionY.Latitude, positionY.Longitude);

                
                // The distance is straight-line between the pins, not along roads; for example,
                // pins 0.25 km apart give 250 m, which is below 300 and triggers the alert.
                var distance = Xamarin.Forms.GoogleMaps.Distance.FromKilometers(Location.CalculateDistance(a, b, DistanceUnits.Kilometers));

                if (distance.Meters < 300)
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Velnobex.Views.Popups.AlertDialog("La distancia mínima para ordenar un taxi es de 300 mts.", Popups.Type.Error, false), true);
                    return;
                }
                
                var loader = Methods.Loader();

                // The new record addresses take their coordinates from the geocoded placemark
                // location rather than directly from the pin position.
                var (PlaceMarkOrigin, AddressOrigin) = await CoordinatesService.GeoCodingCoordinate(positionX.Latitude, positionX.Longitude);

                TaxiServicioClienteRegistro.DireccionOrigen = new DireccionFavorRegistro
                {
                    calle = PlaceMarkOrigin.Thoroughfare,
                    ciudad = PlaceMarkOrigin.Locality,
                    codigoPostal = int.TryParse(PlaceMarkOrigin.PostalCode, out var cpOrigen) ? cpOrigen : 0,
                    colonia = PlaceMarkOrigin.SubLocality,
                    estado = PlaceMarkOrigin.AdminArea,
                    latitud = Convert.ToDecimal(PlaceMarkOrigin.Location.Latitude),
                    longitud = Convert.ToDecimal(PlaceMarkOrigin.Location.Longitude),
                    numeroExterior = PlaceMarkOrigin.SubThoroughfare,
                    numeroInterior = PlaceMarkOrigin.SubThoroughfare,
                    pais = PlaceMarkOrigin.CountryName,
                    isDirectionMap = true
                };


                var (PlaceMarkDestination, AddressDestination) = await CoordinatesService.GeoCodingCoordinate(positionY.Latitude, positionY.Longitude);

                TaxiServicioClienteRegistro.DireccionDestino = new DireccionFavorRegistro
                {
                    calle = PlaceMarkDestination.Thoroughfare,
                    ciudad = PlaceMarkDestination.Locality,
                    codigoPostal = int.TryParse(PlaceMarkDestination.PostalCode, out var cpDestino) ? cpDestino : 0,
                    colonia = PlaceMarkDestination.SubLocality,
                    estado = PlaceMarkDestination.AdminArea,
                    latitud = Convert.ToDecimal(PlaceMarkDestination.Location.Latitude),
                    longitud = Convert.ToDecimal(PlaceMarkDestination.Location.Longitude),
                    numeroExterior = PlaceMarkDestination.SubThoroughfare,
                    numeroInterior = PlaceMarkDestination.SubThoroughfare,
                    pais = PlaceMarkDestination.CountryName,
                    isDirectionMap = true
                };

                // The loader is shown only after both geocoding calls have finished.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader, true);


                // LoadRoute reads the coordinate fields updated by pin drags, not the addresses
                // just written into the record, and it is not awaited here.
                LoadRoute();

                // Hidden again until the next pin drag shows it.
                btnReCalulate.IsVisible = false;

                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
            }
            catch(Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "DirectionsMap.xaml.cs", "ReCalculateRoute_Tapped"));
            }
        }

        /// <summary>
        /// On confirmation the app navigates home once; GoToHomeAction stays set so a repeated
        /// confirmation does not navigate again.
        /// </summary>
        private void Confirm_ConfirmTappedEvent()
        {
            if (!GoToHomeAction)
            {
                GoToHomeAction = true;
                Methods.GotoHome();
                CancelAction = false;
            }
        }
        #endregion
    }
}
