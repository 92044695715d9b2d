/*
 * Lets the user pick a location on a Google map inside a popup, then confirm it as a customer
 * address. The pin and the shared CurrentPosition field follow every way of moving the point:
 * dragging the pin, a long press, panning the camera, jumping to the device location, or a search
 * result reported by the view model's refreshMap event. Most of these moves start a
 * reverse-geocoding lookup that refills the address labels. On save, the point is checked for
 * coverage on the server and geocoded again. A confirmation popup then collects the details, which
 * are turned into a DireccionCliente, optionally registered, and reported through the page's
 * events.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

using Plugin.Geolocator;
using System.Collections.Generic;
using Velnobex.Models;
using Velnobex.Services;
using Xamarin.Essentials;
using System.Linq;
using Velnobex.Controller;
using Velnobex.Clases;
using Velnobex.ViewModels;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpMap : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// The command is kept in a plain backing field. The change notification is raised only
        /// when a different command is assigned, so bindings are not refreshed for the same
        /// instance. The constructor assigns it once.
        /// </summary>
        public ICommand GoToCurrentPositionCommand
        {
            get => _goToCurrentPositionCommand;
            set
            {
                if (object.Equals(_goToCurrentPositionCommand, value))
                {
                    return;
                }

                _goToCurrentPositionCommand = value;

                OnPropertyChanged(nameof(GoToCurrentPositionCommand));
            }
        }

        /// <summary>
        /// Bound to the X button. It uses the same guard against assigning an equal value as the
        /// command above.
        /// </summary>
        public ICommand CloseMap
        {
            get => _closeMap;
            set
            {
                if (object.Equals(_closeMap, value))
                {
                    return;
                }

                _closeMap = value;

                OnPropertyChanged(nameof(CloseMap));
            }
        }

        /// <summary>
        /// Unlike the two commands above, this one is stored through the bindable property
        /// FocusOriginCommandProperty with GetValue/SetValue. OnPropertyChanged is still raised
        /// explicitly after the value changes.
        /// </summary>
        public ICommand FocusOriginCommand
        {
            get => (ICommand)GetValue(FocusOriginCommandProperty);
            set
            {
                if (object.Equals(FocusOriginCommand, value))
                {
                    return;
                }

                SetValue(FocusOriginCommandProperty, value);

                OnPropertyChanged(nameof(FocusOriginCommand));
            }
        }

        //Variables
        Pin _pin;
        /// <summary>
        /// The point that saving uses. Every move handler overwrites it, and LoadPolygons seeds it
        /// from the constructor coordinates.
        /// </summary>
        Position CurrentPosition;
        /// <summary>
        /// The same object as BindingContext, cast once in the constructor so handlers can reach
        /// Expanded and refreshMap.
        /// </summary>
        GoogleApiViewModel googleApiViewModel;
        List<ZonaUrbana> ZonaUrbanas;
        /// <summary>
        /// Holds the last coverage result. AnalizarPunto and its callers both write it, and
        /// btnSave_Clicked recomputes it before every save.
        /// </summary>
        bool IsInside;
        /// <summary>
        /// Re-entry guards: ActionButton for the save button and ActionCancel for the cancel tap.
        /// </summary>
        bool ActionButton;
        bool ActionCancel;
        /// <summary>
        /// When false, confirming does not register the address on the server; only adressComplete
        /// is raised. The value is also passed to PopUpConfirmAddress.
        /// </summary>
        bool _SaveAddress;
        double _latitud;
        double _longitud;
        ICommand _goToCurrentPositionCommand;
        ICommand _closeMap;
        List<AreasCobertura> areasCoberturas = new List<AreasCobertura>();


        #region Events

        /// <summary>
        /// Raised after confirmation. It carries the geocoded address with street and number
        /// overwritten by the user's entries, the chosen position and the confirmation data.
        /// </summary>
        public delegate void AdressComplete(Plugin.Geolocator.Abstractions.Address address, Position position, DireccionHelper direccionHelper);
        public event AdressComplete adressComplete;

        /// <summary>
        /// Raised only after the server registration succeeds, with next set to true and the last
        /// address of the user's address list.
        /// </summary>
        public delegate void AddressSaved(bool next, DireccionCliente direccionCliente);
        public event AddressSaved AddressSavedEvent;

        /// <summary>
        /// Raised when the page is closed by the back button or the X command, but not by
        /// Cancel_Tapped.
        /// </summary>
        public delegate void CancellTaskAdress();
        public event CancellTaskAdress CancellTaskAdressEvent;

        #endregion

        /// <summary>
        /// Constructor que recibe como parametro las coordenadas registradas
        /// </summary>
        /// <param name="latitud"></param>
        /// <param name="longitud"></param>
        public PopUpMap(double latitud, double longitud, List<ZonaUrbana> zonaUrbanas,  bool saveAddress = true)
		{
			InitializeComponent();
            // A keyboard offset is applied on iOS only, so the popup shifts up there when the
            // keyboard opens.
            if(Device.RuntimePlatform == Device.iOS)
            {
                this.HasKeyboardOffset = true;

            }
            else
            {
                this.HasKeyboardOffset = false;

            }

            // The view model must exist before the refreshMap subscription below, since that
            // handler is attached to this same instance.
            BindingContext = new GoogleApiViewModel();

            ZonaUrbanas = zonaUrbanas;
            _SaveAddress = saveAddress;
            _latitud = latitud;
            _longitud = longitud;

            googleApiViewModel = BindingContext as GoogleApiViewModel;

            //Commands on MapView
            GoToCurrentPositionCommand = new Command(GoToCurrentPosition);
            CloseMap = new Command(CloseMapCommand);

            googleApiViewModel.refreshMap += GoogleApiViewModel_refreshMap;

            // LoadMap places the pin and starts a label lookup that is not awaited. LoadPolygons
            // then draws coverage areas and sets CurrentPosition. If ZonaUrbanas is null, the loop
            // throws, the catch swallows it, and CurrentPosition keeps its default (0,0) until the
            // user moves the point.
            LoadMap();
            LoadPolygons();
        }

        protected override void OnAppearing()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the tooltip popup is pushed when the "FirstOpenMap" preference is absent.
                // The timer fires once after one second, because returning false stops it. Nothing
                // shown here writes that key.
                if (!Preferences.ContainsKey("FirstOpenMap"))
                {
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                     {
                         PopupNavigation.Instance.PushAsync(new Velnobex.Views.Popups.ToolTips.ToolTip());
                         return false;
                     });
                }


            }

            base.OnAppearing();

        }

        /// <summary>
        /// Creacion de poligonos
        /// </summary>
        private void LoadPolygons()
        {
            try
            {
                // Each zone can hold several rings. Each list of Coordenada becomes one map
                // Polygon.
                foreach (ZonaUrbana zonaUrbana in ZonaUrbanas)
                {
                    foreach (List<Coordenada> _coordenadas in zonaUrbana.Poligonos)
                    {
                        Polygon polygon = new Polygon();
                        List<Position> Positions = new List<Position>();

                        //Pintamos los poligonos
                        foreach (Coordenada _coordenada in _coordenadas)
                        {
                            Positions.Add(new Position(_coordenada.latitud, _coordenada.longitud));
                            // One entry is added per vertex, and each entry references the same
                            // growing Positions list. A four-vertex ring therefore yields four
                            // entries that point at one list.
                            areasCoberturas.Add(new AreasCobertura() { Poligonos = Positions });
                        }

                        //Poligono dentro del mapa
                        polygon = new Polygon
                        {
                            StrokeWidth = 1,
                            StrokeColor = Color.FromHex("#3A506B"),
                            FillColor = Color.FromHex("#223A506B")

                        };

                        //Añadiendo la posicion del poligono
                        foreach (Position position in Positions)
                        {
                            polygon.Positions.Add(new Position(position.Latitude, position.Longitude));

                        }

                        map.Polygons.Add(polygon);
                    }
                }
                // Seeds the save position with the starting coordinates, matching where LoadMap
                // put the pin.
                CurrentPosition = new Position(_latitud, _longitud);


            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Creacion del mapa
        /// </summary>
        void LoadMap()
        {
            // The pin is draggable, so map_PinDragEnd can fire. Android loads the icon from the
            // bundle; other platforms render a 50x50 Image view as the icon.
            _pin = new Pin
            {
                Type = PinType.Place,
                Label = "",
                Position = new Position(_latitud, _longitud),
                IsDraggable = true,
                Icon = Device.RuntimePlatform == Device.Android ? BitmapDescriptorFactory.FromBundle("PIN_MAP.png") : BitmapDescriptorFactory.FromView(new Image { Source = "PIN_MAP.png", WidthRequest = 50, HeightRequest = 50 })
            };

            map.Pins.Add(_pin);

            // The first camera view is centered on the starting coordinates at zoom level 18.
            map.InitialCameraUpdate = CameraUpdateFactory.NewCameraPosition(new CameraPosition(new Position(_latitud, _longitud), 18, 30, 0));

            UpdateAddressUI(_latitud, _longitud);
        }

        #region Botones

        protected override bool OnBackButtonPressed()
        {
            // The cancel event is raised before the default back handling closes the popup.
            CancellTaskAdressEvent?.Invoke();

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Evento de la X para cerrar el mapa
        /// </summary>
        /// <param name="obj"></param>
        private async void CloseMapCommand(object obj)
        {
            // Listeners are told about the cancellation before the page is removed.
            CancellTaskAdressEvent?.Invoke();
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        /// <summary>
        /// Ir a la posicion automatica
        /// </summary>
        /// <param name="obj"></param>
        private async void GoToCurrentPosition(object obj)
        {

            anim.Play();

            (bool result, string Coordinate, string Error) = await CoordinatesService.GetLocation();
            if (!result)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog(Error, Type.Error));
                return;
            }

            // The coordinate arrives as "lat/lng" text. For example, "19.43/-99.13" gives latitude
            // 19.43 and longitude -99.13.
            var latitud = Convert.ToDouble(Coordinate.Split('/')[0]);
            var longitud = Convert.ToDouble(Coordinate.Split('/')[1]);

            // The camera is recentered with a 100 m radius, then the pin, the save position and
            // the labels are updated to match.
            map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(latitud, longitud), Distance.FromMeters(100)));
            _pin.Position = new Position(latitud, longitud);
            CurrentPosition = new Position(latitud, longitud);
            UpdateAddressUI(latitud, longitud);

        }

        /// <summary>
        /// Movimiento automatico al cambiar una dirección desde los filtros
        /// </summary>
        /// <param name="latitud"></param>
        /// <param name="longitud"></param>
        private async void GoogleApiViewModel_refreshMap(double latitud, double longitud)
        {
            // Runs when the view model reports a new point from the address search. It moves the
            // camera, pin and save position the same way GoToCurrentPosition does.
            map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(latitud, longitud), Distance.FromMeters(100)));
            _pin.Position = new Position(latitud, longitud);
            CurrentPosition = new Position(latitud, longitud);

            (Placemark placemark, string Error) = await CoordinatesService.GeoCodingCoordinate(CurrentPosition.Latitude, CurrentPosition.Longitude);
            if (placemark == null)
            {
                return;
            }

            // Missing parts become empty strings, so a street without a number displays as "street
            // " with a trailing space.
            string codePost = placemark.PostalCode == null ? "" : placemark.PostalCode;
            string locallity = placemark.Locality == null ? "" : placemark.Locality;
            string calle = placemark.Thoroughfare == null ? "" : placemark.Thoroughfare;
            string numero = placemark.SubThoroughfare == null ? "" : placemark.SubThoroughfare;

            lblCalle.Text = calle;
            lblCalle2.Text = (calle + " " + numero);
            lblColonia.Text = placemark.SubLocality == null ? "" : placemark.SubLocality;
            lblInfoDir.Text = (codePost + " " + locallity);
            lblPais.Text = placemark.CountryName == null ? "" : placemark.CountryName;



        }

        /// <summary>
        /// Detecta el movimiento de la camara
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void map_CameraMoving(object sender, CameraMovingEventArgs e)
        {
            // Panning drags the pin with the camera center. No lookup or coverage check runs here,
            // so the labels can lag until another handler refreshes them.
            _pin.Position = e.Position.Target;
            CurrentPosition = e.Position.Target;

        }



        /// <summary>
        /// Confirmar direccion, le puedes colocar nombres a las direcciones favorites,
        /// agregar numero, confirmar si es casa o apartamento, y añadir referencias a traves
        /// de un pop up
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnSave_Clicked(object sender, System.EventArgs e)
        {
            //Prevenir spam de botones
            if (!ActionButton)
            {
                // The guard is set before the first await, so a second tap during the server check
                // is ignored.
                ActionButton = true;

                //Comprobar si esta dentro del poligono
                IsInside = await AnalizarPunto(CurrentPosition.Latitude, CurrentPosition.Longitude);

                if (!IsInside)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Lo sentimos, por el momento no contamos con cobertura en tu zona.", Type.Error));
                    ActionButton = false;
                    return;
                }

                Plugin.Geolocator.Abstractions.Address direccion;

                // The address is geocoded again at save time rather than read back from the
                // labels.
                direccion = await GetAdress(CurrentPosition.Latitude, CurrentPosition.Longitude);


                if (direccion == null)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("No pudimos obtener tu ubicación. Asegurate de que tienes buena señal e intentalo de nuevo.", Type.Error));
                    ActionButton = false;
                    return;
                }

                // The confirmation popup is prefilled with the geocoded street and number.
                var confirmAddress = new PopUpConfirmAddress(direccion?.Thoroughfare, direccion?.SubThoroughfare, _SaveAddress);

                await PopupNavigation.Instance.PushAsync(confirmAddress);

                #region "Obtenemos una direccion ya llenada && Llamada a registrar o actualizar la direccion"

                // The handler is attached after the push completes and runs once the user finishes
                // the confirmation popup.
                confirmAddress.confirmAddressComplete += (DireccionHelper direccionHelper) =>
                {

                    // Both popups are removed without awaiting, so the code below runs while they
                    // close.
                    PopupNavigation.Instance.RemovePageAsync(this);
                    PopupNavigation.Instance.RemovePageAsync(confirmAddress);

                    #region "Creacion de la direccion cliente"


                    // The user's street and number overwrite the geocoded object, and that object
                    // is what adressComplete passes on.
                    direccion.Thoroughfare = direccionHelper.Calle;
                    direccion.SubThoroughfare = direccionHelper.Numero;

                    var cp = 0;

                    // TryParse leaves 0 for a null or non-numeric postal code. For example,
                    // "06600" gives 6600 while CP keeps the text "06600" with its leading zero.
                    int.TryParse(direccion.PostalCode, out cp);

                    DireccionCliente dir = new DireccionCliente()
                    {
                        nombre = direccionHelper.Nombre,
                        calle = direccionHelper.Calle,
                        numeroExterior = direccionHelper.Numero,
                        colonia = direccion.SubLocality,
                        ciudad = direccion.Locality,
                        estado = direccion.AdminArea,
                        codigoPostal = cp,
                        CP = direccion.PostalCode,
                        favorita = false,
                        id_cliente = AppEnvironment.LogInCliente.MiUsuario.id_usuario,
                        latitud = (decimal)CurrentPosition.Latitude,
                        longitud = (decimal)CurrentPosition.Longitude,
                        referencia = direccionHelper.Referencias,
                        codigoPais = direccion.CountryCode,
                        direccion = direccionHelper.Calle + " " + direccionHelper.Numero + " " + direccion.SubLocality + ", " + direccion.Locality + ", " + direccion.AdminArea
                    };
                    #endregion

                    if (_SaveAddress)
                    {
                        // RegisterOrUpdateAddress is async void and is not awaited, so
                        // adressComplete below fires before the server answers.
                        RegisterOrUpdateAddress(dir);
                    }


                    adressComplete?.Invoke(direccion, CurrentPosition, direccionHelper);


                };

                #endregion

                // The guard is released once the confirmation popup is shown, not when the user
                // finishes confirming.
                ActionButton = false;
            }


        }

        /// <summary>
        /// Obtener direccion dada una Coordenada
        /// </summary>
        /// <param name="lat"></param>
        /// <param name="lng"></param>
        /// <returns></returns>
        private async Task<Plugin.Geolocator.Abstractions.Address> GetAdress(double lat, double lng)
        {

            // The point is wrapped in a Plugin.Geolocator Position. Callers treat a null result as
            // a failed lookup.
            return await CoordinatesService.GetCurrentAddressForPosition(new Plugin.Geolocator.Abstractions.Position() { Latitude = lat, Longitude = lng });
        }

        /// <summary>
        /// Nuevo registro o actualizacion de la direccion
        /// </summary>
        /// <param name="direccion"></param>
        private async void RegisterOrUpdateAddress(DireccionCliente direccion)
        {
            try
            {


                // Registers the address, then reloads the user's full list. The local copy is
                // replaced and persisted with SaveClient only when both calls succeed.
                var res = await CoreController.RegisterAdress(direccion);
                if (res.IsSuccess())
                {
                    var addresses = await InformacionController.GetAdress(AppEnvironment.MiUsuario.id_usuario);

                    if (addresses.IsSuccess())
                    {
                        AppEnvironment.MiUsuario.Direcciones = addresses.Result;
                        Velnobex.Clases.Methods.SaveClient(AppEnvironment.MiUsuario);
                    }

                    // Rewrites the display text as "street #number neighborhood." with a line
                    // break before "city, state."
                    direccion.direccion = direccion.calle + " #" + direccion.numeroExterior + " " + direccion.colonia + ".\n" + direccion.ciudad + ", " + direccion.estado + ".";
                }
                else
                {
                    // On failure the server log is shown, and AddressSavedEvent is not raised.
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(res.Log, Type.Error, false));
                    return;
                }


                // Last() reads the reloaded list, or the previous list if the reload failed. An
                // empty list throws here, and the catch below swallows the exception.
                AddressSavedEvent?.Invoke(true, AppEnvironment.MiUsuario.Direcciones.Last());

            }
            catch (System.Exception)
            {

            }

        }

        /// <summary>
        /// Cancelar el registro de la direccion
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Cancel_Tapped(object sender, System.EventArgs e)
        {
            // Closes the popup without raising CancellTaskAdressEvent, unlike the X command and
            // the back button.
            if (!ActionCancel)
            {
                ActionCancel = true;
                await PopupNavigation.Instance.RemovePageAsync(this);
                ActionCancel = false;

            }


        }

        private void btnClosePopUp_Clicked(object sender, System.EventArgs e)
        {

        }

        private void entryCorreo_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing any non-empty text collapses the bottom panel through the view model.
            if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                googleApiViewModel.Expanded = false;
            }
        }

        /// <summary>
        /// Expandir el panel inferior con la información de la direccion
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // Toggles from the expander's current state and stores the new value as both the
            // previous and the current Expanded value.
            bool ExpanderIsExpanded = !expanderInfo.IsExpanded;
            googleApiViewModel.ExpandedPreviousValue = ExpanderIsExpanded;
            googleApiViewModel.Expanded = ExpanderIsExpanded;

        }

        #endregion

        /// <summary>
        /// Evento una vez que se levanta el PIN
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void map_PinDragEnd(object sender, PinDragEventArgs e)
        {
            // The save position, the coverage flag and the labels all follow the pin's final drop
            // point. A failed coverage request shows its alert here too.
            CurrentPosition = new Position(e.Pin.Position.Latitude, e.Pin.Position.Longitude);
            var res = await AnalizarPunto(e.Pin.Position.Latitude, e.Pin.Position.Longitude);
            IsInside = res;
            UpdateAddressUI(e.Pin.Position.Latitude, e.Pin.Position.Longitude);
        }

        /// <summary>
        /// Actualizar la IU con la dirección nueva
        /// </summary>
        /// <param name="lat"></param>
        /// <param name="lng"></param>
        private async void UpdateAddressUI(double lat, double lng)
        {
            Plugin.Geolocator.Abstractions.Address direccion;

            // Each call is fired without awaiting, so when several lookups overlap, the labels
            // show whichever one finishes last.
            direccion = await GetAdress(lat, lng);

            if (direccion == null)
            {
                // When the lookup returns nothing, the labels keep their previous text.
                return;
            }


            // Missing parts become empty strings. For example, postal code "06600" with no
            // locality displays "06600 ".
            string codePost = direccion.PostalCode == null ? "" : direccion.PostalCode;
            string locallity = direccion.Locality == null ? "" : direccion.Locality;
            string calle = direccion.Thoroughfare == null ? "" : direccion.Thoroughfare;
            string numero = direccion.SubThoroughfare == null ? "" : direccion.SubThoroughfare;


            lblCalle.Text = calle;
            lblCalle2.Text = (calle + " " + numero);
            lblColonia.Text = direccion.SubLocality == null ? "" : direccion.SubLocality;
            lblInfoDir.Text = (codePost + " " + locallity);
            lblPais.Text = direccion.CountryName == null ? "" : direccion.CountryName;
        }

        /// <summary>
        /// Evento al mantener presionado un punto en el mapa
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void map_MapLongClicked(object sender, MapLongClickedEventArgs e)
        {

            // A long press moves the pin and the save position but leaves the camera where it is.
            double latitud = e.Point.Latitude;
            double longitud = e.Point.Longitude;
            _pin.Position = new Position(latitud, longitud);
            CurrentPosition = new Position(latitud, longitud);
            UpdateAddressUI(latitud, longitud);
        }

        /// <summary>
        /// Analizar si la direccion esta dentro de la cobertura de los productos
        /// </summary>
        /// <param name="lat"></param>
        /// <param name="lng"></param>
        private async Task<bool> AnalizarPunto(double lat, double lng)
        {
            // The coordinates are sent as decimals. The point counts as inside when the returned
            // value is neither null nor 0, so 0 or null means outside and any other value means
            // inside.
            var resDep = await InformacionController.ValidateCoordinatesZone(Convert.ToDecimal(lat), Convert.ToDecimal(lng));

            if (resDep.IsSuccess())
            {
                IsInside = resDep.Result.Result != null && resDep.Result.Result != 0;
            }
            else
            {
                // A failed request is reported to the user and treated as no coverage.
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema al validar tu dirección, reintenta más tarde", Type.Error));

                IsInside = false;
            }

            return IsInside;
        }

        /// <summary>
        /// Indica si un punto esta dentro del poligono
        /// </summary>
        /// <param name="tap"></param>
        /// <param name="vertices"></param>
        /// <returns></returns>
        private bool isPointInPolygon(Position tap, List<Position> vertices)
        {
            // An even-odd ray cast over consecutive vertex pairs. Only pairs j and j+1 are tested,
            // so the closing edge counts only when the list repeats its first vertex at the end.
            // An empty or single-vertex list gives 0 crossings, which means false.
            int intersectCount = 0;
            for (int j = 0; j < vertices.Count - 1; j++)
            {
                if (rayCastIntersect(tap, vertices[j], vertices[j + 1]))
                {
                    intersectCount++;
                }
            }

            return ((intersectCount % 2) == 1); // odd = inside, even = outside;
        }

        /// <summary>
        /// LOgica para saber si un punto intersecta con las posiciones del poligono
        /// </summary>
        /// <param name="tap"></param>
        /// <param name="vertA"></param>
        /// <param name="vertB"></param>
        /// <returns></returns>
        private bool rayCastIntersect(Position tap, Position vertA, Position vertB)
        {
            // Latitude is treated as Y and longitude as X. The ray runs from the point toward
            // increasing longitude.
            double aY = vertA.Latitude;
            double bY = vertB.Latitude;
            double aX = vertA.Longitude;
            double bX = vertB.Longitude;
            double pY = tap.Latitude;
            double pX = tap.Longitude;

            // An edge is skipped when both ends lie strictly north of the point, both strictly
            // south, or both strictly west.
            if ((aY > pY && bY > pY) || (aY < pY && bY < pY) || (aX < pX && bX < pX))
            {
                return false; // a and b can't both be above or below pt.y, and a or
                              // b must be east of pt.x
            }

            // The edge's line is solved for where it crosses the point's latitude. For example,
            // with the point at (0,0) and an edge from lat -1, lng 1 to lat 1, lng 3: m = 1, bee =
            // -2 and x = 2, which is greater than 0, so the edge counts.
            var m = (aY - bY) / (aX - bX); // Rise over run
            var bee = (-aX) * m + aY; // y = mx + b
            var x = (pY - bee) / m;

            return x > pX;
        }



    }
}
