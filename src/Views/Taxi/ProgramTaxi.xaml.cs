/*
 * A popup page for scheduling a taxi ride. The user picks a day and a half-hour slot from the view
 * model's lists, and chooses an origin and a destination either from a saved-address popup or from
 * a map. Then the user continues to a map page. Choices build up in the shared
 * TaxiServicioClienteRegistro object and in FechaSelected, and the labels show the current
 * choices. ValidationsAsync reads those labels before anything moves on, so a date must be saved
 * and both addresses chosen first. Boolean flags stop repeated taps from opening duplicate popups,
 * and a network listener swaps the content for an offline panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Pages;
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
using static Velnobex.ViewModels.Taxi.ProgramTaxiViewModel;
using Velnobex.ViewModels.Taxi;
using Type = Velnobex.Views.Popups.Type;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramTaxi : PopupPage
    {
        /// <summary>
        /// Backing fields for the four bindable commands below.
        /// </summary>
        ICommand day, hour, back, shake;
        /// <summary>
        /// Each command setter returns early when the value is unchanged, so OnPropertyChanged
        /// fires only on a real change and bindings refresh once.
        /// </summary>
        public ICommand DayCommand
        {
            get { return day; }
            set
            {
                if (Equals(day, value))
                    return;
                day = value;
                OnPropertyChanged("DayCommand");
            }
        }
        public ICommand HourCommand
        {
            get { return hour; }
            set
            {
                if (Equals(hour, value))
                    return;
                hour = value;
                OnPropertyChanged("HourCommand");
            }
        }
        public ICommand BackCommand
        {
            get { return back; }
            set
            {
                if (Equals(back, value))
                    return;
                back = value;
                OnPropertyChanged("BackCommand");
            }
        }
        /// <summary>
        /// Executed by TryConnection_Clicked when the device is still offline, so the command
        /// assigned here decides what feedback the user sees.
        /// </summary>
        public ICommand ShakeCommand
        {
            get { return shake; }
            set
            {
                if (Equals(shake, value))
                    return;
                shake = value;
                OnPropertyChanged("ShakeCommand");
            }
        }
        /// <summary>
        /// Re-entry guards: each flag is set to true when its action starts or its popup opens, and
        /// is set back to false by the matching completion or Disappearing handler, so a double tap
        /// cannot start the action twice.
        /// </summary>
        bool BackAction = false, OpenDirectionsAction = false, ContinueAction = false, GoToHomeAction = false, CancelAction = false;
        /// <summary>
        /// Stays DateTime.MinValue (the default) until btnSaveDays_Clicked builds it from the
        /// chosen day and hour; ValidationsAsync checks lblDate's text, not this field.
        /// </summary>
        DateTime FechaSelected = new DateTime();
        NetworkService NetworkService;
        /// <summary>
        /// Urban zones handed to PointIsInside and PopUpMap for coverage checks; the list starts
        /// empty.
        /// </summary>
        List<ZonaUrbana> ZonasUrbanas = new List<ZonaUrbana>();
        List<AreasCobertura> AreasCobertura = new List<AreasCobertura>();
        ProgramTaxiViewModel _ViewModel;
        /// <summary>
        /// Collects origin, destination and scheduled date; the same instance is passed to
        /// ProgramDirectionsMapTaxi, so changes made there are visible in MapPage_Disappearing.
        /// </summary>
        TaxiServicioClienteRegistroProgram TaxiServicioClienteRegistro;
        public ProgramTaxi()
        {
            InitializeComponent();
            TaxiServicioClienteRegistro = new TaxiServicioClienteRegistroProgram();
            BindingContext = _ViewModel = new ProgramTaxiViewModel();
            DayCommand = new Command(DayTapped);
            HourCommand = new Command(HourTapped);
            BackCommand = new Command(Back);
            // Adjusts spacing before the page is shown; it depends only on the display size.
            ResizeView();
            NetworkService = NetworkService.Instance;
            // Subscribes to the singleton's network events; OnDisappearing removes this handler
            // again.
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Unsubscribing keeps the singleton NetworkService from holding this page and toggling
            // its views after it has closed.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
        }
        private void ResizeView()
        {
            // MainDisplayInfo.Height is in physical pixels, so only tall screens of at least 2340
            // pixels get the wider row spacing.
            if (DeviceDisplay.MainDisplayInfo.Height >= 2340)
                gridMain.RowSpacing = 60;
        }
        private void NetworkService_NetworkListenerEvent()
        {
            // Any status other than full Internet access, including constrained or local-only
            // access, shows the offline panel.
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

        private void TryConnection_Clicked(object sender, EventArgs e)
        {
            if (NetworkService.NetworkStatus != NetworkAccess.Internet)
                ShakeCommand.Execute(null);
        }

        void Back(object obj)
        {
            // BackAction is never reset here because the page itself is removed, which blocks a
            // second removal request on a double tap.
            if (!BackAction)
            {
                BackAction = true;
                PopupNavigation.Instance.RemovePageAsync(this);
            }
        }
        /// <summary>
        /// ContinueAction blocks a second tap while validation awaits its alerts; it is reset after
        /// the map page is pushed or after validation fails.
        /// </summary>
        private async void btnContinuar_Clicked(object sender, EventArgs e)
        {
            if (!ContinueAction)
            {
                ContinueAction = true;
                if (await ValidationsAsync())
                {
                    // The date is copied into the registration before the map page is built, so
                    // the next page receives both the object and the date.
                    TaxiServicioClienteRegistro.fechaProgramada = FechaSelected;
                    ProgramDirectionsMapTaxi mapPage = new ProgramDirectionsMapTaxi(TaxiServicioClienteRegistro, FechaSelected);
                    await PopupNavigation.Instance.PushAsync(mapPage);
                    // The handler is attached after the push completes; when the map page closes,
                    // the origin and destination labels are refreshed from the shared
                    // registration.
                    mapPage.Disappearing += MapPage_Disappearing;
                }
                ContinueAction = false;
            }
        }

        /// <summary>
        /// Only addresses marked isDirectionMap get a rebuilt label (street, number, neighbourhood,
        /// city, state, postal code). Saved addresses keep the name shown at selection. Any
        /// exception here, such as an unset address, is swallowed.
        /// </summary>
        private void MapPage_Disappearing(object sender, EventArgs e)
        {
            try
            {
                if (TaxiServicioClienteRegistro.DireccionOrigen.isDirectionMap)
                    lblDirectionOrigin.Text = $"{TaxiServicioClienteRegistro.DireccionOrigen.calle} {TaxiServicioClienteRegistro.DireccionOrigen.numeroExterior}, {TaxiServicioClienteRegistro.DireccionOrigen.colonia}, {TaxiServicioClienteRegistro.DireccionOrigen.ciudad}, {TaxiServicioClienteRegistro.DireccionOrigen.estado}, {TaxiServicioClienteRegistro.DireccionOrigen.codigoPostal}";
                if (TaxiServicioClienteRegistro.DireccionDestino.isDirectionMap)
                    lblDirectionDestiny.Text= $"{TaxiServicioClienteRegistro.DireccionDestino.calle} {TaxiServicioClienteRegistro.DireccionDestino.numeroExterior}, {TaxiServicioClienteRegistro.DireccionDestino.colonia}, {TaxiServicioClienteRegistro.DireccionDestino.ciudad}, {TaxiServicioClienteRegistro.DireccionDestino.estado}, {TaxiServicioClienteRegistro.DireccionDestino.codigoPostal}";
                ContinueAction = false;
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Runs the checks in order and stops at the first failure: date, origin, destination,
        /// identical saved addresses, minimum distance. Each failure shows an error alert and
        /// returns false. The first three checks compare label text with the placeholder text, so
        /// those placeholders must match the XAML.
        /// </summary>
        async System.Threading.Tasks.Task<bool> ValidationsAsync()
        {
            if (lblDate.Text.Equals("Selecciona una fecha"))
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona una fecha para tu viaje.", Type.Error, false));
                return false;
            }
            if (lblDirectionOrigin.Text == "Agrega la dirección")
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona una dirección de origen.", Type.Error, false));
                return false;
            }
            if (lblDirectionDestiny.Text == "Agrega la dirección")
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona una dirección de destino.", Type.Error, false));
                return false;
            }
            // The id comparison runs only when both addresses come from the saved list; map-picked
            // addresses never set id_direccion here, so comparing them would be meaningless.
            if (!TaxiServicioClienteRegistro.DireccionOrigen.isDirectionMap && !TaxiServicioClienteRegistro.DireccionDestino.isDirectionMap)
            {
                if (TaxiServicioClienteRegistro.DireccionOrigen.id_direccion.Equals(TaxiServicioClienteRegistro.DireccionDestino.id_direccion))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("La dirección de origen y destino no pueden ser las mismas.", Type.Error, false));
                    ContinueAction = false;
                    return false;
                }
            }
            // Coordinates are stored as decimal and cast to double for Xamarin.Essentials'
            // Location.
            Location origenPlace = new Location((double)TaxiServicioClienteRegistro.DireccionOrigen.latitud, (double)TaxiServicioClienteRegistro.DireccionOrigen.longitud);
            Location destinoPlace = new Location((double)TaxiServicioClienteRegistro.DireccionDestino.latitud, (double)TaxiServicioClienteRegistro.DireccionDestino.longitud);
            // The distance is the straight-line distance between the points, not a road distance.
            // For example, 0.25 km gives 250 m and is rejected, while exactly 300 m passes because
            // the test is strictly less than.
            Distance distance = Distance.FromKilometers(Location.CalculateDistance(origenPlace, destinoPlace, DistanceUnits.Kilometers));
            if (distance.Meters < 300)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("La distancia mínima para ordenar un taxi es de 300 mts, verifica tus direcciones.", Type.Error, false));
                return false;
            }
            return true;
        }

        /// <summary>
        /// The confirm popup is pushed without awaiting; CancelAction is cleared when the popup
        /// disappears, whether or not the user confirmed.
        /// </summary>
        private void Cancel_Tapped(object sender, EventArgs e)
        {
            if (!CancelAction)
            {
                CancelAction = true;
                ConfirmCancelFavor confirm = new ConfirmCancelFavor("Al cancelar se perderá toda la configuración de tu viaje.");
                PopupNavigation.Instance.PushAsync(confirm);
                confirm.ConfirmTappedEvent += Confirm_ConfirmTappedEvent;
                confirm.Disappearing += Confirm_Disappearing;
            }
        }

        private void Confirm_Disappearing(object sender, EventArgs e)
        {
            CancelAction = false;
        }

        /// <summary>
        /// GoToHomeAction is never cleared, so navigation home can start only once for this page.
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

        /// <summary>
        /// Keeps a single selection: every hour is cleared to white and unselected, then only the
        /// tapped hour gets the highlight colour and isSelected.
        /// </summary>
        private void HourTapped(object obj)
        {
            var HourSelected = (Hour)obj;
            _ViewModel.Hours.ForEach(ih =>
            {
                ih.BackgroundColorHour = Color.White;
                ih.isSelected = false;
            });
            HourSelected.BackgroundColorHour = (Color.FromHex("#223A506B"));
            HourSelected.isSelected = true;
        }

        /// <summary>
        /// Same single-selection rule for days; choosing the day whose text is "Hoy" also limits
        /// the hours to the upcoming slots.
        /// </summary>
        private void DayTapped(object obj)
        {
            var DaySelected = (Day)obj;
            foreach (var day in _ViewModel.Days)
            {
                day.BackgroundColorDay = Color.White;
                day.isSeleceted = false;
            }
            DaySelected.BackgroundColorDay = Color.FromHex("#223A506B");
            DaySelected.isSeleceted = true;
            if (DaySelected.dayText.Equals("Hoy"))
            {
                DateTime d1 = DateTime.Now;
                // Rounds the current time up to the next half hour. For example, 10:07 becomes
                // 10:30, and 10:30:00 exactly stays 10:30.
                DateTime dt = RoundUp(d1, TimeSpan.FromMinutes(30));
                // Slots are matched by exact TimeOfDay. If none matches, for example late at night
                // when rounding passes the last slot, nothing below runs and earlier slots stay
                // enabled.
                Hour h = _ViewModel.Hours.Find(x => x.hour.Equals(dt.TimeOfDay));
                if (h != null)
                {
                    _ViewModel.Hours.ForEach(x => x.isSelected = false);
                    // The list scrolls so the first available slot is at the top.
                    listHours.ScrollTo(h, ScrollToPosition.Start, true);
                    foreach (var hour in _ViewModel.Hours)
                    {
                        hour.BackgroundColorHour = Color.White;
                        // Slots earlier than the rounded time are greyed to half opacity and
                        // disabled. For example, at 10:07 the 10:00 slot is disabled and 10:30
                        // stays enabled.
                        if (hour.hour < dt.TimeOfDay)
                        {
                            hour.OpacityHour = 0.5m;
                            hour.EnabledHour = false;
                        }
                    }
                    // The first available slot is preselected, so saving right away schedules the
                    // earliest possible time today.
                    h.BackgroundColorHour = (Color.FromHex("#223A506B"));
                    h.isSelected = true;
                }
            }
            else
            {
                // For any other day, every slot is enabled again and un-highlighted; isSelected is
                // not changed here, so an earlier hour choice is still found by
                // btnSaveDays_Clicked.
                _ViewModel.Hours.ForEach(ih =>
                {
                    ih.EnabledHour = true;
                    ih.BackgroundColorHour = Color.White;
                    ih.OpacityHour = 1;
                });
            }
        }
        /// <summary>
        /// Ceiling division on ticks: adding d minus one tick before the integer division rounds up
        /// unless dt is already a multiple of d. The original DateTimeKind is kept.
        /// </summary>
        static DateTime RoundUp(DateTime dt, TimeSpan d)
        {
            return new DateTime((dt.Ticks + d.Ticks - 1) / d.Ticks * d.Ticks, dt.Kind);
        }

        /// <summary>
        /// Commits the calendar choice; both a selected day and a selected hour are required,
        /// otherwise an alert is shown and nothing changes.
        /// </summary>
        private async void btnSaveDays_Clicked(object sender, EventArgs e)
        {
            Day day = _ViewModel.Days.Find(x => x.isSeleceted);
            Hour Hour = _ViewModel.Hours.Find(x => x.isSelected);
            if (day == null)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona un día.", Type.Error, false)); ;
                return;
            }
            if (Hour == null)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona una hora.", Type.Error, false)); ;
                return;
            }

            // This label text is what ValidationsAsync compares against its placeholder, so a
            // successful save is what lets the date check pass.
            lblDate.Text = day.dayText + ", " + Hour.hourText;
            // Combines the day's date with the hour's TimeSpan. For example, a day on the 5th and
            // an hour of 14:30 give 14:30:00.000 on the 5th.
            FechaSelected = new DateTime(day.day.Year, day.day.Month, day.day.Day, Hour.hour.Hours, Hour.hour.Minutes, Hour.hour.Seconds, Hour.hour.Milliseconds);
            // Collapses the calendar expander once the date is committed.
            expanderCalendar.IsExpanded = false;
        }

        /// <summary>
        /// Opens the saved-address popup for the origin; the push is not awaited and the handlers
        /// are attached right after it. The flag is cleared by a selection, by the map option or
        /// when the popup disappears.
        /// </summary>
        private void DirectionsOrigin_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!OpenDirectionsAction)
                {
                    OpenDirectionsAction = true;
                    PopUpDirections locationsPopup = new PopUpDirections();
                    PopupNavigation.Instance.PushAsync(locationsPopup);
                    locationsPopup.DirectionSelectedEvent += PopUpDirections_DirectionSelectedEvent;
                    locationsPopup.MapaSelectedEvent += PopUpDirections_MapaSelectedEvent;
                    locationsPopup.Disappearing += PopUpDirections_Disappearing;
                }
            }
            catch (Exception ex)
            {
                OpenDirectionsAction = false;
                // On failure the guard is released so the user can try again, and the error is
                // logged with device info.
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "DirectionsFavor.xaml.cs", "OpenDirectionsOrigin_Tapped"));
            }
        }

        /// <summary>
        /// The entry named "Ubicación Actual" must first pass PointIsInside against ZonasUrbanas;
        /// any other saved address is accepted as is. In both accepted cases the references label
        /// is cleared and the country is set to "México".
        /// </summary>
        private async void PopUpDirections_DirectionSelectedEvent(DireccionCliente direccionCliente)
        {
            OpenDirectionsAction = false;
            if (direccionCliente.nombre.Equals("Ubicación Actual"))
            {
                if (await PointIsInside(ZonasUrbanas, (double)direccionCliente.latitud, (double)direccionCliente.longitud))
                {
                    lblDirectionOrigin.Text = direccionCliente.nombre;
                    referenciasOrigin.Text = "";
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
                    };
                }
                else
                {
                    // An address outside every urban zone leaves the current origin untouched and
                    // only shows the no-coverage alert.
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento no tenemos cobertura en tu zona.", Type.Error, false));
                }
            }
            else
            {
                lblDirectionOrigin.Text = direccionCliente.nombre;
                referenciasOrigin.Text = "";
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
                };
            }
        }
        /// <summary>
        /// Shows a loader, reads the device position, then opens PopUpMap at that point so the
        /// origin can be picked on the map.
        /// </summary>
        async void PopUpDirections_MapaSelectedEvent()
        {

            PopupPage loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader);
                OpenDirectionsAction = false;
                var (CoordinadesAccess, lat, lon) = await CoordinatesService.GetLocation();
                // Without location access the loader is removed before the alert, so the alert is
                // not left behind the loader.
                if (!CoordinadesAccess)
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("No se pudo obtener tu ubicación. Asegurate de tener habilidato el GPS del dispositivo o tener mejor cobertura.", Type.Error, false));
                    return;
                }
                double latitude, longitude;
                latitude = Convert.ToDouble(lat.Split('/')[0]);
                longitude = Convert.ToDouble(lat.Split('/')[1]);
                PopUpMap popUpMap = new PopUpMap(latitude, longitude, ZonasUrbanas, false);
                if (PopupNavigation.Instance.PopupStack.Contains(popUpMap))
                {
                    OpenDirectionsAction = false;
                    return;
                }
                else
                {
                    // When the map returns an address, the origin label shows the composed
                    // address. The references label changes only when references are non-empty.
                    // The origin is rebuilt with isDirectionMap set to true, which makes
                    // MapPage_Disappearing refresh its label and keeps ValidationsAsync from
                    // comparing ids. A postal code that is not an integer becomes 0.
                    popUpMap.adressComplete += async (Address, Position, referencias) =>
                    {
                        if (Address != null)
                        {
                            lblDirectionOrigin.Text = Address.Thoroughfare + " " + Address.SubThoroughfare + ", " + Address.SubLocality + ", " + Address.Locality + ", " + Address.AdminArea + ", " + Address.PostalCode;
                            if (!string.IsNullOrEmpty(referencias.Referencias))
                            {
                                referenciasOrigin.Text = referencias.Referencias;
                            }
                            TaxiServicioClienteRegistro.DireccionOrigen = new DireccionFavorRegistro
                            {
                                calle = Address.Thoroughfare,
                                ciudad = Address.Locality,
                                codigoPostal = int.TryParse(Address.PostalCode, out int cpOrigen) ? cpOrigen : 0,
                                colonia = Address.SubLocality,
                                estado = Address.AdminArea,
                                latitud = Convert.ToDecimal(Address.Latitude),
                                longitud = Convert.ToDecimal(Address.Longitude),
                                numeroExterior = Address.SubThoroughfare,
                                numeroInterior = Address.SubThoroughfare,
                                pais = Address.CountryName,
                                referencia = referencias.Referencias,
                                isDirectionMap = true

                            };
                        }
                    };
                    // The Forms modal stack, not the popup stack, is searched for an open PopUpMap
                    // before pushing a new one.
                    var lstModals = Application.Current.MainPage.Navigation.ModalStack.ToList();
                    if (lstModals.Find(x => x.GetType() == typeof(PopUpMap)) == null)
                    {
                        await PopupNavigation.Instance.PushAsync(popUpMap);
                    }
                    // The loader is removed only after the map is pushed, so the user never sees
                    // an empty gap between them.
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
            }
            catch (Exception)
            {
                // Any failure, such as a location string that does not parse, removes the loader
                // so it does not stay on screen.
                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }

        /// <summary>
        /// Shared by the origin and destination popups, so closing either one releases the guard.
        /// </summary>
        private void PopUpDirections_Disappearing(object sender, EventArgs e)
        {
            OpenDirectionsAction = false;
        }

        /// <summary>
        /// Destination counterpart of DirectionsOrigin_Tapped, with destination handlers and no
        /// exception handling around the push.
        /// </summary>
        private void DirectionsDestiny_Tapped(object sender, EventArgs e)
        {
            if (!OpenDirectionsAction)
            {
                OpenDirectionsAction = true;
                PopUpDirections locationsPopup = new PopUpDirections();
                PopupNavigation.Instance.PushAsync(locationsPopup);
                locationsPopup.DirectionSelectedEvent += PopUpDirections_DirectionSelectedEventDestiny;
                locationsPopup.MapaSelectedEvent += PopUpDirections_MapaSelectedEventDestiny;
                locationsPopup.Disappearing += PopUpDirections_Disappearing;
            }
        }

        /// <summary>
        /// Destination counterpart of PopUpDirections_MapaSelectedEvent: the same loader, location
        /// parsing and modal-stack check. The map result fills DireccionDestino,
        /// lblDirectionDestiny and referenciasDestiny, again with isDirectionMap set to true.
        /// </summary>
        async void PopUpDirections_MapaSelectedEventDestiny()
        {
            PopupPage loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader);
                OpenDirectionsAction = false;
                var (CoordinadesAccess, lat, lon) = await CoordinatesService.GetLocation();
                if (!CoordinadesAccess)
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("No se pudo obtener tu ubicación. Asegurate de tener habilidato el GPS del dispositivo o tener mejor cobertura.", Type.Error, false));
                    return;
                }
                double latitude, longitude;
                latitude = Convert.ToDouble(lat.Split('/')[0]);
                longitude = Convert.ToDouble(lat.Split('/')[1]);
                PopUpMap popUpMap = new PopUpMap(latitude, longitude, ZonasUrbanas, false);
                if (PopupNavigation.Instance.PopupStack.Contains(popUpMap))
                {
                    return;
                }
                else
                {
                    popUpMap.adressComplete += async (Address, Position, referencias) =>
                    {
                        if (Address != null)
                        {
                            lblDirectionDestiny.Text = Address.Thoroughfare + " " + Address.SubThoroughfare + ", " + Address.SubLocality + ", " + Address.Locality + ", " + Address.AdminArea + ", " + Address.PostalCode;
                            if (!string.IsNullOrEmpty(referencias.Referencias))
                            {
                                referenciasDestiny.Text = referencias.Referencias;
                            }
                            TaxiServicioClienteRegistro.DireccionDestino = new DireccionFavorRegistro
                            {
                                calle = Address.Thoroughfare,
                                ciudad = Address.Locality,
                                codigoPostal = int.TryParse(Address.PostalCode, out int cpDestino) ? cpDestino : 0,
                                colonia = Address.SubLocality,
                                estado = Address.AdminArea,
                                latitud = Convert.ToDecimal(Address.Latitude),
                                longitud = Convert.ToDecimal(Address.Longitude),
                                numeroExterior = Address.SubThoroughfare,
                                numeroInterior = Address.SubThoroughfare,
                                pais = Address.CountryName,
                                referencia = referencias.Referencias,
                                isDirectionMap = true

                            };
                        }
                    };
                    var lstModals = Application.Current.MainPage.Navigation.ModalStack.ToList();
                    if (lstModals.Find(x => x.GetType() == typeof(PopUpMap)) == null)
                    {
                        await PopupNavigation.Instance.PushAsync(popUpMap);
                    }
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
            }
            catch (Exception)
            {
                // Removes the loader on any failure, as in the origin handler.
                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }

    }
}
