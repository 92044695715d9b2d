/*
 * Lets a rider choose the origin and destination of a taxi trip and then opens a map page for the
 * chosen trip. Each end can come from a saved-address list popup or from a point picked on a map
 * popup. Each choice updates a label and fills DireccionOrigen or DireccionDestino on one shared
 * TaxiServicioClienteRegistro record. btnContinuar_Clicked checks that both ends were chosen, that
 * two saved addresses are not the same id and that they are at least 300 m apart, then passes the
 * record to DirectionsMapTaxi. Boolean flags stop repeated taps from stacking popups, and
 * disappearing handlers or error paths clear them. OnAppearing loads urban-zone polygons in the
 * background and follows network changes, swapping the main content for a no-internet panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Behaviors;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.ViewModels;
using Velnobex.Views.Favors;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DirectionsTaxi : PopupPage
    {
        #region PROPIEDADES

        /// <summary>
        /// Backing field for BackCommand; the constructor sets it to a Command that runs Back.
        /// </summary>
        ICommand _BackCommand;
        /// <summary>
        /// The setter raises PropertyChanged only when a different command instance is assigned, so
        /// bindings refresh only on a real change.
        /// </summary>
        public ICommand BackCommand
        {
            get
            {
                return _BackCommand;
            }
            set
            {
                if (!Equals(_BackCommand, value))
                {
                    _BackCommand = value;
                    OnPropertyChanged(nameof(BackCommand));
                }
            }
        }

        /// <summary>
        /// TryConnection_Clicked executes this command while the device is offline; nothing in this
        /// class assigns it, so it has to be set from elsewhere before that button is tapped.
        /// </summary>
        ICommand _ShakeCommand;
        public ICommand ShakeCommand
        {
            get => _ShakeCommand;
            set
            {
                if (!Equals(_ShakeCommand, value))
                {
                    _ShakeCommand = value;
                    OnPropertyChanged(nameof(ShakeCommand));
                }
            }
        }

        /// <summary>
        /// Zone polygons that OnAppearing replaces after its background load finishes. The list is
        /// handed to each PopUpMap and stays empty until that load completes.
        /// </summary>
        List<ZonaUrbana> ZonasUrbanas = new List<ZonaUrbana>();
        List<AreasCobertura> AreasCobertura = new List<AreasCobertura>();
        NetworkService NetworkService;
        /// <summary>
        /// Single record that collects both ends of the trip. It is passed by reference to
        /// DirectionsMapTaxi and read back in MapPage_Disappearing.
        /// </summary>
        TaxiServicioClienteRegistro TaxiServicioClienteRegistro;

        /// <summary>
        /// Re-entry guards. Each one is set when its action starts, and later taps are ignored
        /// until a disappearing handler, an error path or an early return clears it.
        /// </summary>
        bool CancelAction;
        bool ContinueAction;
        bool OpenDirectionsAction;
        bool BackAction;
        bool GoToHomeAction;

        /// <summary>
        /// Plain copies of the chosen coordinates, kept next to the record. List selections set
        /// both pairs, and map selections set only the destination pair.
        /// </summary>
        double latOrigin;
        double longOrigin;
        double latDestiny;
        double longDestiny;

        /// <summary>
        /// Text form of each chosen address: street, number and neighbourhood for list choices, or
        /// the full placemark line for map choices.
        /// </summary>
        string nameOrigin;
        string nameDestiny;


        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Subscribes to the shared network service here. OnAppearing unsubscribes and then
        /// subscribes again, so the handler stays attached only once.
        /// </summary>
        public DirectionsTaxi()
        {
            InitializeComponent();
            TaxiServicioClienteRegistro = new TaxiServicioClienteRegistro();
            BackCommand = new Command(Back);
            NetworkService = NetworkService.Instance;
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
        }
        /// <summary>
        /// Any status other than NetworkAccess.Internet counts as offline, for example
        /// ConstrainedInternet, and hides the main content.
        /// </summary>
        private void NetworkService_NetworkListenerEvent()
        {
            if (NetworkService.NetworkStatus != NetworkAccess.Internet)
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
        /// Opens the address chooser for the origin. The flag is set before the push, so a second
        /// tap is ignored while the popup is opening. The handlers are attached after the push
        /// call, which is not awaited.
        /// </summary>
        private void OpenDirectionsOrigin_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!OpenDirectionsAction)
                {
                    OpenDirectionsAction = true;
                    var popup = new PopUpDirections();
                    PopupNavigation.Instance.PushAsync(popup, true);
                    popup.DirectionSelectedEvent += PopUpDirections_DirectionSelectedEvent;
                    popup.MapaSelectedEvent += PopUpDirections_MapaSelectedEvent;
                    popup.Disappearing += PopUpDirections_Disappearing;
                }
            }
            catch (Exception ex)
            {
                // Clears the guard so the user can try to open the chooser again.
                OpenDirectionsAction = false;
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "DirectionsFavor.xaml.cs", "OpenDirectionsOrigin_Tapped"));
            }
        }

        /// <summary>
        /// Handles the chooser's "pick on map" option for the origin. It shows a loader, gets the
        /// device location to centre the map, and opens PopUpMap. The result comes back later
        /// through adressComplete.
        /// </summary>
        private async void PopUpDirections_MapaSelectedEvent()
        {
            var loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader, true);

                // The chooser has handed off to the map flow, so the guard is cleared here rather
                // than waiting for Disappearing.
                OpenDirectionsAction = false;
                var (isSuccess, location, errorMsg) = await CoordinatesService.GetLocation();
                if (!isSuccess)
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(errorMsg, Views.Popups.Type.Error), true);
                    return;
                }
                // The location comes back as "lat/lon". For example, "19.43/-99.13" gives Lat
                // 19.43 and Lon -99.13.
                double Lat = Convert.ToDouble(location.Split('/')[0]);
                double Lon = Convert.ToDouble(location.Split('/')[1]);
                var map = new PopUpMap(Lat, Lon, ZonasUrbanas, false);

                if (PopupNavigation.Instance.PopupStack.Contains(map))
                {
                    OpenDirectionsAction = false;
                    return;
                }


                // Runs when the user confirms a point on the map. A null placemark leaves the
                // label and the record as they were.
                map.adressComplete += async (placemark, position, direccionHelper) =>
                {
                    if (placemark != null)

                    {
                        // Reference text is copied only when it is present, so an empty value
                        // keeps whatever text the field already shows.
                        lblDirectionOrigin.Text = $"{placemark.Thoroughfare} {placemark.SubThoroughfare}, {placemark.SubLocality}, {placemark.Locality}, {placemark.AdminArea}, {placemark.PostalCode}";

                        if (!String.IsNullOrEmpty(direccionHelper.Referencias))
                        {
                            referenciasOrigin.Text = direccionHelper.Referencias;
                        }
                        nameOrigin = placemark.Thoroughfare + " " + placemark.SubThoroughfare + ", " + placemark.SubLocality + ", " + placemark.Locality + ", " + placemark.AdminArea + ", " + placemark.PostalCode;

                        // codigoPostal becomes 0 when the postal code is missing or not numeric;
                        // "06700" parses to 6700. isDirectionMap = true skips the same-id check in
                        // btnContinuar_Clicked and makes MapPage_Disappearing rebuild the label
                        // from this record. numeroInterior gets the same value as numeroExterior.
                        TaxiServicioClienteRegistro.DireccionOrigen = new DireccionFavorRegistro
                        {
                            calle = placemark.Thoroughfare,
                            ciudad = placemark.Locality,
                            codigoPostal = int.TryParse(placemark.PostalCode, out var cpOrigen) ? cpOrigen : 0,
                            colonia = placemark.SubLocality,
                            estado = placemark.AdminArea,
                            latitud = Convert.ToDecimal(placemark.Latitude),
                            longitud = Convert.ToDecimal(placemark.Longitude),
                            numeroExterior = placemark.SubThoroughfare,
                            numeroInterior = placemark.SubThoroughfare,
                            pais = placemark.CountryName,
                            referencia = direccionHelper.Referencias,
                            isDirectionMap = true,
                        };
                    }
                };

                // Pushes the map only when no PopUpMap is already in the main page's modal stack.
                if (Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.ToList().Find(x => x.GetType() == typeof(PopUpMap)) == null)
                {
                    await PopupNavigation.Instance.PushAsync(map, true);
                }
                await PopupNavigation.Instance.RemovePageAsync(loader, true);

            }
            catch (Exception ex)
            {
                // Errors are discarded. Removing the loader keeps the page usable after a failure.
                _ = ex;
                await PopupNavigation.Instance.RemovePageAsync(loader, true);
            }
        }

        /// <summary>
        /// Handles a saved address chosen for the origin. The "Ubicación Actual" entry is accepted
        /// only if the server says it lies in a covered zone, and every other entry is accepted
        /// without that check.
        /// </summary>
        private async void PopUpDirections_DirectionSelectedEvent(DireccionCliente direccionCliente)
        {
            OpenDirectionsAction = false;

            if (direccionCliente.nombre.Equals("Ubicación Actual"))
            {
                // Awaits a server round trip. The label and record change only after a positive
                // answer.
                var isInside = await PointIsInside(ZonasUrbanas, Convert.ToDouble(direccionCliente.latitud), Convert.ToDouble(direccionCliente.longitud));
                if (isInside)
                {
                    lblDirectionOrigin.Text = direccionCliente.nombre;
                    referenciasOrigin.Text = "";
                    latOrigin = Convert.ToDouble(direccionCliente.latitud);
                    longOrigin = Convert.ToDouble(direccionCliente.longitud);
                    nameOrigin = direccionCliente.calle + " " + direccionCliente.numeroExterior + " " + direccionCliente.colonia;

                    // pais is fixed to "México". id_direccion is copied so btnContinuar_Clicked
                    // can compare saved ids. isDirectionMap is not set, so it keeps its default.
                    TaxiServicioClienteRegistro.DireccionOrigen = new DireccionFavorRegistro
                    {
                        calle = direccionCliente.calle,
                        ciudad = direccionCliente.ciudad,
                        codigoPostal = direccionCliente.codigoPostal,
                        CP = direccionCliente.CP,
                        colonia = direccionCliente.colonia,
                        estado = direccionCliente.estado,
                        latitud = direccionCliente.latitud,
                        longitud = direccionCliente.longitud,
                        numeroExterior = direccionCliente.numeroExterior,
                        numeroInterior = direccionCliente.numeroInterior,
                        referencia = direccionCliente.referencia,
                        id_direccion = direccionCliente.ID,
                        pais = "México",
                        idZona = direccionCliente.id_zona_urbana
                    };
                }
                else
                {
                    // Out of coverage: the alert is shown and any earlier origin is kept
                    // unchanged.
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento no tenemos cobertura en tu zona.", Views.Popups.Type.Error), true);
                }

            }
            else
            {
                // Saved entries other than the current location skip the coverage check and are
                // used as they are.
                lblDirectionOrigin.Text = direccionCliente.nombre;
                referenciasOrigin.Text = "";
                latOrigin = Convert.ToDouble(direccionCliente.latitud);
                longOrigin = Convert.ToDouble(direccionCliente.longitud);
                nameOrigin = direccionCliente.calle + " " + direccionCliente.numeroExterior + " " + direccionCliente.colonia;

                TaxiServicioClienteRegistro.DireccionOrigen = new DireccionFavorRegistro
                {
                    calle = direccionCliente.calle,
                    ciudad = direccionCliente.ciudad,
                    codigoPostal = direccionCliente.codigoPostal,
                    CP = direccionCliente.CP,
                    colonia = direccionCliente.colonia,
                    estado = direccionCliente.estado,
                    latitud = direccionCliente.latitud,
                    longitud = direccionCliente.longitud,
                    numeroExterior = direccionCliente.numeroExterior,
                    numeroInterior = direccionCliente.numeroInterior,
                    referencia = direccionCliente.referencia,
                    id_direccion = direccionCliente.ID,
                    pais = "México",
                    idZona = direccionCliente.id_zona_urbana
                };
            }
        }

        /// <summary>
        /// Shared by the origin and destination choosers. It clears the guard however the popup
        /// closes.
        /// </summary>
        private void PopUpDirections_Disappearing(object sender, EventArgs e)
        {
            OpenDirectionsAction = false;
        }

        /// <summary>
        /// Only shakes while still offline. When the connection is back, the network event has
        /// already swapped the panels.
        /// </summary>
        private void TryConnection_Clicked(object sender, EventArgs e)
        {
            if (!NetworkService.NetworkStatus.Equals(NetworkAccess.Internet))
            {
                ShakeCommand.Execute(null);
                return;
            }
        }

        /// <summary>
        /// Destination counterpart of the origin map flow. It also stores latDestiny and
        /// longDestiny, uses a fixed GPS message, and checks the Rg popup stack instead of the
        /// modal stack.
        /// </summary>
        private async void PopUpDirections_MapaSelectedEventDestiny()
        {
            var loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader, true);

                OpenDirectionsAction = false;
                var (isSuccess, location, errorMsg) = await CoordinatesService.GetLocation();
                if (!isSuccess)
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("No se pudo obtener tu ubicación. Asegurate de tener habilidato el GPS del dispositivo o tener mejor cobertura.", Views.Popups.Type.Error), true);
                    return;
                }
                // Same "lat/lon" split as the origin flow.
                double Lat = Convert.ToDouble(location.Split('/')[0]);
                double Lon = Convert.ToDouble(location.Split('/')[1]);
                var map = new PopUpMap(Lat, Lon, ZonasUrbanas, false);

                if (PopupNavigation.Instance.PopupStack.Contains(map))
                {
                    return;
                }


                // A non-null placemark fills the destination label, the coordinates and
                // DireccionDestino. A null placemark changes nothing.
                map.adressComplete += async (placemark, position, direccionHelper) =>
                {
                    if (placemark != null)

                    {
                        lblDirectionDestiny.Text = $"{placemark.Thoroughfare} {placemark.SubThoroughfare}, {placemark.SubLocality}, {placemark.Locality}, {placemark.AdminArea}, {placemark.PostalCode}";

                        if (!String.IsNullOrEmpty(direccionHelper.Referencias))
                        {
                            referenciasDestiny.Text = direccionHelper.Referencias;
                        }
                        latDestiny = placemark.Latitude;
                        longDestiny = placemark.Longitude;
                        nameDestiny = placemark.Thoroughfare + " " + placemark.SubThoroughfare + ", " + placemark.SubLocality + ", " + placemark.Locality + ", " + placemark.AdminArea + ", " + placemark.PostalCode;

                        // Same mapping and 0 postal-code fallback as the origin. isDirectionMap
                        // marks the address as picked on the map.
                        TaxiServicioClienteRegistro.DireccionDestino = new DireccionFavorRegistro
                        {
                            calle = placemark.Thoroughfare,
                            ciudad = placemark.Locality,
                            codigoPostal = int.TryParse(placemark.PostalCode, out var cpDestino) ? cpDestino : 0,
                            colonia = placemark.SubLocality,
                            estado = placemark.AdminArea,
                            latitud = Convert.ToDecimal(placemark.Latitude),
                            longitud = Convert.ToDecimal(placemark.Longitude),
                            numeroExterior = placemark.SubThoroughfare,
                            numeroInterior = placemark.SubThoroughfare,
                            pais = placemark.CountryName,
                            referencia = direccionHelper.Referencias,
                            isDirectionMap = true,
                        };
                    }
                };

                // Pushes the map only if no PopUpMap is already on the popup stack.
                if (PopupNavigation.Instance.PopupStack.ToList().Find(x => x.GetType() == typeof(PopUpMap)) == null)
                {
                    await PopupNavigation.Instance.PushAsync(map, true);
                }

                await PopupNavigation.Instance.RemovePageAsync(loader, true);

            }
            catch (Exception ex)
            {
                _ = ex;
                await PopupNavigation.Instance.RemovePageAsync(loader, true);
            }
        }

        /// <summary>
        /// Saved address chosen for the destination. There is no coverage check here, even for the
        /// current-location entry.
        /// </summary>
        private void PopUpDirections_DirectionSelectedEventDestiny(DireccionCliente direccionCliente)
        {
            OpenDirectionsAction = false;

            lblDirectionDestiny.Text = direccionCliente.nombre;
            referenciasDestiny.Text = "";
            latDestiny = Convert.ToDouble(direccionCliente.latitud);
            longDestiny = Convert.ToDouble(direccionCliente.longitud);
            nameDestiny = direccionCliente.calle + " " + direccionCliente.numeroExterior + " " + direccionCliente.colonia;

            // Same field mapping as the saved origin, including the fixed country and the copied
            // id.
            TaxiServicioClienteRegistro.DireccionDestino = new DireccionFavorRegistro
            {
                calle = direccionCliente.calle,
                ciudad = direccionCliente.ciudad,
                codigoPostal = direccionCliente.codigoPostal,
                CP = direccionCliente.CP,
                colonia = direccionCliente.colonia,
                estado = direccionCliente.estado,
                latitud = direccionCliente.latitud,
                longitud = direccionCliente.longitud,
                numeroExterior = direccionCliente.numeroExterior,
                numeroInterior = direccionCliente.numeroInterior,
                referencia = direccionCliente.referencia,
                id_direccion = direccionCliente.ID,
                pais = "México",
                idZona = direccionCliente.id_zona_urbana
            };
        }

        /// <summary>
        /// Destination chooser. It uses the same OpenDirectionsAction guard as the origin, so only
        /// one chooser can be open at a time.
        /// </summary>
        private void OpenDirectionsDestiny_Tapped(object sender, EventArgs e)
        {
            if (!OpenDirectionsAction)
            {
                OpenDirectionsAction = true;
                var popup = new PopUpDirections();
                PopupNavigation.Instance.PushAsync(popup, true);
                popup.DirectionSelectedEvent += PopUpDirections_DirectionSelectedEventDestiny;
                popup.MapaSelectedEvent += PopUpDirections_MapaSelectedEventDestiny;
                popup.Disappearing += PopUpDirections_Disappearing;
            }
        }

        /// <summary>
        /// ContinueAction is set first and cleared on every early return, so the button works again
        /// after an alert. On success it stays set until MapPage_Disappearing clears it.
        /// </summary>
        private async void btnContinuar_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ContinueAction)
                {
                    ContinueAction = true;

                    // A label that still shows the placeholder "Agrega la dirección" means no
                    // address was chosen. This works only while the text matches the XAML
                    // placeholder exactly.
                    if (lblDirectionOrigin.Text.Equals("Agrega la dirección"))
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona una dirección de origen.", Views.Popups.Type.Error), true);
                        ContinueAction = false;
                        return;
                    }

                    if (lblDirectionDestiny.Text.Equals("Agrega la dirección"))
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona una dirección de destino.", Views.Popups.Type.Error), true);
                        ContinueAction = false;
                        return;
                    }

                    // The same-address check runs only when both ends are saved addresses, by
                    // comparing id_direccion. Addresses picked on the map are not compared.
                    if (!TaxiServicioClienteRegistro.DireccionOrigen.isDirectionMap && !TaxiServicioClienteRegistro.DireccionDestino.isDirectionMap)
                    {
                        if (TaxiServicioClienteRegistro.DireccionOrigen.id_direccion.Equals(TaxiServicioClienteRegistro.DireccionDestino.id_direccion))
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("La dirección de origen y destino no pueden ser las mismas.", Views.Popups.Type.Error), true);
                            ContinueAction = false;
                            return;
                        }
                    }

                    // The decimal coordinates are converted to double for the Xamarin.Essentials
                    // Location type.
                    var latLngOrigin = new Location(Convert.ToDouble(TaxiServicioClienteRegistro.DireccionOrigen.latitud), Convert.ToDouble(TaxiServicioClienteRegistro.DireccionOrigen.longitud));
                    var latLngDestino = new Location(Convert.ToDouble(TaxiServicioClienteRegistro.DireccionDestino.latitud), Convert.ToDouble(TaxiServicioClienteRegistro.DireccionDestino.longitud));

                    // Great-circle distance in kilometres. For example, 0.25 km gives 250 m and is
                    // rejected, while 0.3 km gives 300 m and passes.
                    var distance = Distance.FromKilometers(Location.CalculateDistance(latLngOrigin, latLngDestino, DistanceUnits.Kilometers));

                    if (distance.Meters < 300)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("La distancia mínima para ordenar un taxi es de 300 mts, verifica tus direcciones.", Views.Popups.Type.Error), true);
                        ContinueAction = false;
                        return;
                    }

                    // The page gets the same record instance, so its changes are visible here when
                    // it closes.
                    DirectionsMapTaxi mapPage = new DirectionsMapTaxi(TaxiServicioClienteRegistro);
                    await PopupNavigation.Instance.PushAsync(mapPage, true);
                    // Subscribed after the push, so relabelling and clearing the guard happen when
                    // the map page closes.
                    mapPage.Disappearing += MapPage_Disappearing;
                }

            }
            catch (Exception ex)
            {
                ContinueAction = false;
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "DirectionsFavor.xaml.cs", "btnContinuar_Clicked"));
            }


        }

        /// <summary>
        /// Rebuilds labels only for map-picked ends, from the record fields the map page may have
        /// edited. Saved addresses keep their name. Exceptions are swallowed, and ContinueAction is
        /// then left set.
        /// </summary>
        private void MapPage_Disappearing(object sender, EventArgs e)
        {
            try
            {
                if (TaxiServicioClienteRegistro.DireccionOrigen.isDirectionMap)
                {
                    lblDirectionOrigin.Text = $"{TaxiServicioClienteRegistro.DireccionOrigen.calle} {TaxiServicioClienteRegistro.DireccionOrigen.numeroExterior}, {TaxiServicioClienteRegistro.DireccionOrigen.colonia}, {TaxiServicioClienteRegistro.DireccionOrigen.ciudad}, {TaxiServicioClienteRegistro.DireccionOrigen.estado}, {TaxiServicioClienteRegistro.DireccionOrigen.codigoPostal}";
                }
                if (TaxiServicioClienteRegistro.DireccionDestino.isDirectionMap)
                {
                    lblDirectionDestiny.Text = $"{TaxiServicioClienteRegistro.DireccionDestino.calle} {TaxiServicioClienteRegistro.DireccionDestino.numeroExterior}, {TaxiServicioClienteRegistro.DireccionDestino.colonia}, {TaxiServicioClienteRegistro.DireccionDestino.ciudad}, {TaxiServicioClienteRegistro.DireccionDestino.estado}, {TaxiServicioClienteRegistro.DireccionDestino.codigoPostal}";
                }
                ContinueAction = false;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Asks for confirmation before leaving. CancelAction blocks a second dialog until this one
        /// disappears.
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
        /// GoToHomeAction is never cleared, so confirming sends the user home at most once per page
        /// instance.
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


        #region FUNCIONES

        /// <summary>
        /// BackAction is never cleared, so only the first back command removes the page.
        /// </summary>
        private void Back(object obj)
        {
            if (!BackAction)
            {
                BackAction = true;
                PopupNavigation.Instance.RemovePageAsync(this, true);
            }  
        }
        /// <summary>
        /// Asks the server whether the coordinates fall in a zone, and returns true when the call
        /// succeeds and the result has a value. A failed call shows an alert and then yields false
        /// through ContinueWith, and an exception also yields false.
        /// </summary>
        async Task<bool> PointIsInside(List<ZonaUrbana> zonasUrbanas, double lat, double lng)
        {
            try
            {
                var response = await InformacionController.ValidateCoordinatesZone(Convert.ToDecimal(lat), Convert.ToDecimal(lng));
                return response.IsSuccess() ? response.Result.Result.HasValue : await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema al validar tu dirección, reintenta más tarde", Views.Popups.Type.Error), true).ContinueWith(task => false);
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Clears ContinueAction each time the page shows. Polygons load on a background task that
        /// is not awaited, so ZonasUrbanas can still be empty if a map opens right away.
        /// </summary>
        protected override void OnAppearing()
        {
            ContinueAction = false;

            Task.Run(async () =>
            {
                var poligonos = await InformacionController.GetPoligonos();
                // The zone list is replaced only when both the outer and inner responses succeed.
                // A null list becomes an empty one.
                if (poligonos.IsSuccess() && poligonos.Result.IsSuccess()) { ZonasUrbanas = poligonos.Result.Result ?? new List<ZonaUrbana>(); }
            });

            // Removing the handler first prevents a double subscription on top of the one made in
            // the constructor.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;

            base.OnAppearing();
        }

        /// <summary>
        /// Unsubscribes so the shared service does not update this page's panels while it is
        /// hidden. OnAppearing subscribes again.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
        }
        #endregion
    }
}
