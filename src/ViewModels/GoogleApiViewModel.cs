/*
 * Backs a map search screen with Google place lookups and route loading, exposing bindable state
 * through INotifyPropertyChanged. Typing into PickupText or OriginText runs GetPlacesCommand,
 * which fetches autocomplete predictions and switches the result list, its corner rounding and the
 * recent-places panel together. Choosing a prediction through PlaceSelected runs
 * GetPlaceDetailcommand, which looks up coordinates, hides the list and raises refreshMap so the
 * view can move the map. LoadRoute fetches directions, decodes the first route's polyline and
 * passes the points and totals to CalculateRouteCommand. Every setter returns early on an
 * unchanged value and notifies through OnPropertyChange.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Helpers;
using Velnobex.Interfaces;
using Velnobex.Models.Google;
using Velnobex.Services;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Internals;

namespace Velnobex.ViewModels
{
    public class GoogleApiViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// One service instance is shared by LoadRoute, GetPlacesByName and GetPlacesDetail.
        /// </summary>
        IGoogleMapsApiService googleMapsApi = new GoogleMapsApiService();
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _hasRouteRunning = false;

        private ICommand _calculateRouteCommand;
        /// <summary>
        /// Assigned from outside this class; LoadRoute executes it whenever directions contain a
        /// route, so it must be set before then or that call throws.
        /// </summary>
        public ICommand CalculateRouteCommand
        {
            get => _calculateRouteCommand;
            set
            {
                if (Equals(_calculateRouteCommand, value)) return;

                _calculateRouteCommand = value;
                OnPropertyChange();
            }
        }

        private ICommand _updatePositionCommand;
        public ICommand UpdatePositionCommand
        {
            get => _updatePositionCommand;
            set
            {
                if (Equals(_updatePositionCommand, value)) return;

                _updatePositionCommand = value;
                OnPropertyChange();
            }
        }

        private ICommand _loadRouteCommand;
        public ICommand LoadRouteCommand
        {
            get => _loadRouteCommand;
            set
            {
                if (Equals(_loadRouteCommand, value)) return;

                _loadRouteCommand = value;
                OnPropertyChange();
            }
        }

        private ICommand _stopRouteCommand;

        public ICommand StopRouteCommand
        {
            get => _stopRouteCommand;
            set
            {
                if (Equals(_stopRouteCommand, value)) return;

                _stopRouteCommand = value;
                OnPropertyChange();
            }
        }

        /// <summary>
        /// Starts expanded, so rotationArrow begins at 0.
        /// </summary>
        private bool expanded = true;
        public bool Expanded
        {
            get
            {
                return expanded;
            }
            set
            {
                if (expanded == value) return;

                expanded = value;

                // rotationArrow has no setter and is computed from Expanded, so its change is
                // announced here; without it, bindings to the arrow would keep the old value.
                OnPropertyChange(nameof(rotationArrow));
                OnPropertyChange(nameof(Expanded));
            }
        }

        /// <summary>
        /// Example: Expanded true gives 0 and Expanded false gives -180.
        /// </summary>
        public int rotationArrow
        {
            get
            {
                if (Expanded)
                    return 0;

                return -180;
            }
        }

        private GooglePlaceAutoCompletePrediction _placeSelected;

        public GooglePlaceAutoCompletePrediction PlaceSelected
        {
            get => _placeSelected;
            set
            {
                if (Equals(_placeSelected, value)) return;

                _placeSelected = value;
                OnPropertyChange();

                // Setting the selection to null only notifies; a real prediction starts the detail
                // lookup and restores Expanded from ExpandedPreviousValue.
                if (_placeSelected != null)
                {
                    // Execute starts the async lookup and returns at once, so Expanded is restored
                    // before the place details arrive.
                    GetPlaceDetailcommand.Execute(_placeSelected);
                    Expanded = ExpandedPreviousValue;
                }
            }
        }

        /// <summary>
        /// Records which box last started a search: true after PickupText changes, false after
        /// OriginText gets non-empty text.
        /// </summary>
        private bool _isPickupFocused = true;

        private ICommand _focusOriginCommand;
        public ICommand FocusOriginCommand
        {
            get => _focusOriginCommand;
            set
            {
                if (Equals(_focusOriginCommand, value)) return;

                _focusOriginCommand = value;
                OnPropertyChange();
            }
        }

        private ICommand _getPlacesCommand;
        public ICommand GetPlacesCommand
        {
            get => _getPlacesCommand;
            set
            {
                if (Equals(_getPlacesCommand, value)) return;

                _getPlacesCommand = value;
                OnPropertyChange();
            }
        }

        private ICommand _getPlaceDetailcommand;
        public ICommand GetPlaceDetailcommand
        {
            get => _getPlaceDetailcommand;
            set
            {
                if (Equals(_getPlaceDetailcommand, value)) return;

                _getPlaceDetailcommand = value;
                OnPropertyChange();
            }
        }

        private ObservableCollection<GooglePlaceAutoCompletePrediction> _places;
        public ObservableCollection<GooglePlaceAutoCompletePrediction> Places
        {
            get => _places;
            set
            {
                if (Equals(_places, value)) return;

                _places = value;
                OnPropertyChange();
            }
        }

        private ObservableCollection<GooglePlaceAutoCompletePrediction> _recentPlaces;
        public ObservableCollection<GooglePlaceAutoCompletePrediction> RecentPlaces
        {
            get => _recentPlaces;
            set
            {
                if (Equals(_recentPlaces, value)) return;

                _recentPlaces = value;
                OnPropertyChange();
            }
        }

        private bool _showRecentPlaces;

        public bool ShowRecentPlaces
        {
            get => _showRecentPlaces;
            set
            {
                if (_showRecentPlaces == value) return;

                _showRecentPlaces = value;
                OnPropertyChange();
            }
        }

        private string _pickupText;

        public string PickupText
        {
            get => _pickupText;
            set
            {
                // Ordinal comparison treats a casing change, such as "a" to "A", as new text and
                // starts a new search.
                if (string.Equals(_pickupText, value, StringComparison.Ordinal)) return;

                _pickupText = value;
                OnPropertyChange();

                // Unlike OriginText, this starts a search even when the new text is null or empty.
                _isPickupFocused = true;
                GetPlacesCommand.Execute(_pickupText);
            }
        }

        /// <summary>
        /// Backing flag behind VisibleList; the setter raises change events for both names so
        /// bindings to either stay in step.
        /// </summary>
        bool _visibleList = false;
        bool visibleList
        {
            get
            {
                return _visibleList;
            }
            set
            {
                if (_visibleList == value) return;

                _visibleList = value;
                OnPropertyChange(nameof(VisibleList));
                OnPropertyChange(nameof(visibleList));
            }
        }

        public bool VisibleList
        {
            get
            {
                return visibleList;
            }
            set
            {
                if (visibleList == value) return;

                visibleList = value;
                OnPropertyChange();
            }
        }

        private string _originText;

        public string OriginText
        {
            get => _originText;
            set
            {
                if (string.Equals(_originText, value, StringComparison.Ordinal)) return;

                _originText = value;
                OnPropertyChange();

                if (!string.IsNullOrEmpty(_originText))
                {
                    _isPickupFocused = false;
                    GetPlacesCommand.Execute(_originText);
                }
            }
        }

        /// <summary>
        /// Solo un primitivo de la propiedad
        /// </summary>
        Thickness _cornerRadiusPancake = new Thickness(0, 0, 0, 0);
        /// <summary>
        /// Same pattern as visibleList: the setter announces both the private name and
        /// CornerRadiusPancake.
        /// </summary>
        Thickness cornerRadiusPancake
        {
            get { return _cornerRadiusPancake; }
            set
            {
                if (_cornerRadiusPancake == value) return;

                _cornerRadiusPancake = value;

                OnPropertyChange(nameof(CornerRadiusPancake));
                OnPropertyChange(nameof(cornerRadiusPancake));
            }
        }

        public Thickness CornerRadiusPancake
        {
            get { return cornerRadiusPancake; }
            set
            {
                if (cornerRadiusPancake == value) return;

                cornerRadiusPancake = value;

                OnPropertyChange(nameof(CornerRadiusPancake));
                OnPropertyChange(nameof(CornerRadiusPancake));
            }
        }

        public GoogleApiViewModel()
        {
            StopRouteCommand = new Command(StopRoute);
            // The async lambdas make Execute fire and forget, so setters that call these commands
            // never wait for the network request.
            GetPlacesCommand = new Command<string>(async (param) => await GetPlacesByName(param));
            GetPlaceDetailcommand = new Command<GooglePlaceAutoCompletePrediction>(async (param) => await GetPlacesDetail(param));
        }

        public void StopRoute()
        {
            _hasRouteRunning = false;
        }

        public async Task LoadRoute(string originLatitude, string originLongitude, string destinyLatitude, string destinyLongitude)
        {
            // There is no catch here, unlike the other two lookups, so a failed request or a null
            // response reaches the awaiting caller.
            var direction = await googleMapsApi.GetDireccion(originLatitude, originLongitude, destinyLatitude, destinyLongitude);
            if (direction.Routes != null && direction.Routes.Count > 0)
            {
                // Only the first route's overview polyline is decoded into map positions.
                var positions = (PolylineHelper.Decode(direction.Routes.First().OverviewPolyline.Points)).ToList();

                int time = 0, km = 0;

                // Each route overwrites both totals, so the values kept are the sums over the last
                // route's legs; for example, leg durations 300 and 420 give time 720.
                direction.Routes.ForEach(r =>
                {
                    time = r.Legs.Sum(l => l.Duration.Value);
                    km = r.Legs.Sum(l => l.Distance.Value);
                });

                RouteHelper routeHelper = new RouteHelper
                {
                    Positions = positions,
                    km = km,
                    time = time
                };
                // The RouteHelper carries the decoded positions together with the time and km
                // totals.
                CalculateRouteCommand.Execute(routeHelper);
            }
        }

        public async Task GetPlacesByName(string placeText)
        {
            try
            {
                // A null response makes the next line throw, which ends in the catch block with
                // the list untouched.
                var placesGoogleQuery = await googleMapsApi.GetPlaces(placeText);
                List<GooglePlaceAutoCompletePrediction> placesGoogle = placesGoogleQuery.AutoCompletePlaces;

                //Checa que existan los resultados
                if (placesGoogle != null && placesGoogle.Count > 0)
                {
                    VisibleList = true;
                    Places = new ObservableCollection<GooglePlaceAutoCompletePrediction>(placesGoogle);
                    // The top two corners are rounded to 40 while the list is visible and reset to
                    // 0 when it hides.
                    cornerRadiusPancake = new Thickness(40, 40, 0, 0);
                }
                else
                {
                    // The private property is used here, but it still raises the VisibleList
                    // change event.
                    visibleList = false;
                    cornerRadiusPancake = new Thickness(0, 0, 0, 0);
                }

                // Recent places show exactly when there are no predictions; for example, 0 results
                // give true and 3 results give false.
                ShowRecentPlaces = placesGoogle == null || placesGoogle.Count == 0;
            }
            catch (Exception e)
            {
                // The error is logged with the class and method name, and the method then returns
                // without changing any view state.
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "GoogleApiViewModel", "GetPlacesByName"));
            }
        }

        public async Task GetPlacesDetail(GooglePlaceAutoCompletePrediction placeA)
        {
            try
            {
                // A null prediction throws on PlaceId and is logged by the catch block below.
                var placesGooglePrincipal = await googleMapsApi.GetPlaceDetails(placeA.PlaceId);

                if (placesGooglePrincipal != null)
                {
                    // The list is hidden only when details came back; a null detail leaves the
                    // list as it was.
                    CleanFields();
                    // With no subscriber the map is not moved, but the list is still hidden.
                    refreshMap?.Invoke(placesGooglePrincipal.Latitude, placesGooglePrincipal.Longitude);
                }
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "GoogleApiViewModel", "GetPlacesDetail"));
            }
        }

        private void CleanFields()
        {
            VisibleList = false;
        }

        /// <summary>
        /// Payload type for CalculateRouteCommand, built by LoadRoute.
        /// </summary>
        public class RouteHelper
        {
            public List<Position> Positions { get; set; }
            public int time { get; set; }
            public int km { get; set; }
        }

        public class DireccionesEncontradas
        {
            public string Direccion { get; set; }
        }

        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        List<DireccionesEncontradas> _direccionesEncontradas = new List<DireccionesEncontradas>();

        public List<DireccionesEncontradas> direccionesEncontradas
        {
            get { return _direccionesEncontradas; }
            set
            {
                if (Equals(direccionesEncontradas, value)) return;

                _direccionesEncontradas = value;
                OnPropertyChange();
            }
        }

        public event RefreshMap refreshMap;
        /// <summary>
        /// Handlers receive latitude first, then longitude, taken from the place detail.
        /// </summary>
        public delegate void RefreshMap(double latitud, double longitud);

        bool _expandedPreviousValue;

        /// <summary>
        /// Only code in the same assembly can set this; PlaceSelected copies it back into Expanded
        /// after a selection.
        /// </summary>
        public bool ExpandedPreviousValue
        {
            get => _expandedPreviousValue;
            internal set
            {
                if (_expandedPreviousValue == value) return;

                _expandedPreviousValue = value;
                OnPropertyChange();
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters pass a name explicitly
        /// only when announcing a different property.
        /// </summary>
        void OnPropertyChange([CallerMemberName] string property = null)
         => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }
}
