/*
 * Lets the user pick the origin and destination addresses of a favor and, once they pass
 * validation, moves on to product selection. Tapping either address opens PopUpDirections, which
 * returns a saved address or asks for the map. The map path gets the device location and opens
 * PopUpMap, whose callback fills the address from a placemark. Each chosen address replaces the
 * matching DireccionOrigen or DireccionDestino on the shared FavorClienteRegistro and updates its
 * label, and Continue hands that record to ProductsFavor. Boolean flags block repeated taps until
 * a popup closes or an action fails, and a network listener swaps the main content for a
 * no-internet view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Behaviors;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Controls;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.ViewModels;
using Velnobex.Views.Favors;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Type = Velnobex.Views.Popups.Type;

namespace Velnobex.Views.Favors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DirectionsFavor : ContentPage
    {
        /// <summary>
        /// TryConnection_Clicked runs this with a null parameter while the device is still offline.
        /// The setter raises PropertyChanged only when the reference changes, so a binding picks up
        /// a command assigned later.
        /// </summary>
        public ICommand ShakeCommand { get { return shakeCommand; } set { if (Equals(shakeCommand, value)) return; shakeCommand = value; OnPropertyChanged(nameof(ShakeCommand)); } }
        /// <summary>
        /// The constructor assigns Back here. Like ShakeCommand, the setter notifies only on an
        /// actual change.
        /// </summary>
        ICommand shakeCommand; public ICommand BackCommand { get { return backCommand; } set { if (Equals(backCommand, value)) return; backCommand = value; OnPropertyChanged(nameof(BackCommand)); } }
        ICommand backCommand;

        /// <summary>
        /// Reassigned, not filled, by the background load in OnAppearing. A PopUpMap built before
        /// that load finishes gets whatever list the field held at that moment, starting with this
        /// empty one.
        /// </summary>
        private List<ZonaUrbana> ZonasUrbanas = new List<ZonaUrbana>();
        NetworkService NetworkService;
        List<AreasCobertura> AreasCobertura = new List<AreasCobertura>();
        /// <summary>
        /// Set while the cancel confirmation popup is open, so only one can open. Cleared when that
        /// popup disappears, or right after confirming.
        /// </summary>
        bool CancelAction;
        /// <summary>
        /// Set when Continue starts. Cleared on failed validation, on an exception, and in
        /// OnAppearing, so coming back from ProductsFavor enables the button again.
        /// </summary>
        bool ContinueAction;
        /// <summary>
        /// Shared by origin and destination, so only one PopUpDirections can be open at a time. The
        /// popup's Disappearing handler and the selection handlers clear it.
        /// </summary>
        bool OpenDirectionsAction;
        /// <summary>
        /// Never cleared. After the page has removed itself, further back commands are ignored.
        /// </summary>
        bool BackAction;
        /// <summary>
        /// Never cleared. A second confirmation on this page instance does nothing.
        /// </summary>
        bool GoToHomeAction;
        /// <summary>
        /// Holds both addresses being built. The label for an address changes only after its
        /// address object has been stored here, so Validations can read these fields once both
        /// labels have left the placeholder text. The same instance is passed to ProductsFavor.
        /// </summary>
        FavorClienteRegistro FavorClienteRegistro;

        public DirectionsFavor()
        {
            InitializeComponent();
            BackCommand = new Command(Back);
            FavorClienteRegistro = new FavorClienteRegistro();
            // NetworkService is a shared singleton. OnAppearing unsubscribes and then
            // resubscribes, so this first subscription leaves only one handler registered.
            NetworkService = NetworkService.Instance;
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
        }

        private void NetworkService_NetworkListenerEvent()
        {
            // Any status other than full Internet counts as offline here, including local-only or
            // constrained access.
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
        /// Removes this page from the navigation stack directly rather than popping it. The flag
        /// makes repeated invocations a no-op.
        /// </summary>
        void Back(object obj)
        {
            if (!BackAction)
            {
                BackAction = true;
                Navigation.RemovePage(this);
            }
        }

        private async void btnContinuar_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ContinueAction)
                {
                    ContinueAction = true;
                    // Validations shows its own alert and clears the flag before returning false.
                    if (!await Validations())
                    {
                        ContinueAction = false;
                        return;
                    }
                    // An empty text box leaves the referencia the address already carried, whether
                    // it came from a saved address or from the map helper. Only non-empty text
                    // overrides it.
                    if (!string.IsNullOrEmpty(referenciasOrigin.Text))
                    {
                        FavorClienteRegistro.DireccionOrigen.referencia = referenciasOrigin.Text;
                    }
                    if (!string.IsNullOrEmpty(referenciasDestiny.Text))
                    {
                        FavorClienteRegistro.DireccionDestino.referencia = referenciasDestiny.Text;
                    }
                    // ContinueAction stays true after the push. OnAppearing clears it when this
                    // page is shown again.
                    await Navigation.PushAsync(new ProductsFavor(FavorClienteRegistro));
                }
            }
            catch (Exception ex)
            {
                // Resetting the flag lets the user retry after a failure.
                ContinueAction = false;
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "DirectionsFavor.xaml.cs", "btnContinuar_Clicked"));
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure: both labels set, distinct
        /// saved-address ids, then same zone. The zone check is done locally when both sides carry
        /// idZona, otherwise on the server.
        /// </summary>
        private async Task<bool> Validations()
        {
            // The placeholder is detected by an exact string match, so this text must stay
            // identical to the label's initial text.
            if (lblDirectionOrigin.Text.Equals("Agrega la dirección"))
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona una dirección de origen.", Type.Error), true);
                ContinueAction = false;
                return false;
            }
            if (lblDirectionDestiny.Text.Equals("Agrega la dirección"))
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona una dirección de destino.", Type.Error), true);
                ContinueAction = false;
                return false;
            }
            // Only saved addresses carry id_direccion. Map-picked addresses leave it null, so two
            // map picks are never rejected here as duplicates.
            if (FavorClienteRegistro.DireccionOrigen.id_direccion.HasValue)
            {
                if (FavorClienteRegistro.DireccionDestino.id_direccion.HasValue)
                {
                    if (FavorClienteRegistro.DireccionOrigen.id_direccion.Equals(FavorClienteRegistro.DireccionDestino.id_direccion))
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("La dirección de origen y destino no pueden ser las mismas.", Type.Error), true);
                        ContinueAction = false;
                        return false;
                    }
                }
            }
            // When both sides have idZona, the local comparison decides and returns without a
            // server call. For example, origin zone 3 and destination zone 5 fail, while 3 and 3
            // pass. A map-picked address has no idZona, so any pair involving one falls through to
            // ValidateZoneV2.
            if (FavorClienteRegistro.DireccionOrigen.idZona.HasValue)
            {
                if (FavorClienteRegistro.DireccionDestino.idZona.HasValue)
                {
                    if (!FavorClienteRegistro.DireccionOrigen.idZona.Equals(FavorClienteRegistro.DireccionDestino.idZona))
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("La dirección de origen y destino deben estar dentro de la misma zona.", Type.Error), true);
                        ContinueAction = false;
                        return false;
                    }
                    return true;
                }
            }
            // The decimal coordinates stored on the addresses are cast to double for the server
            // check.
            var zoneValidation = await InformacionController.ValidateZoneV2((double)FavorClienteRegistro.DireccionOrigen.latitud, (double)FavorClienteRegistro.DireccionOrigen.longitud, (double)FavorClienteRegistro.DireccionDestino.latitud, (double)FavorClienteRegistro.DireccionDestino.longitud);
            // Only a successful call whose inner result is also successful and false blocks the
            // user. A failed request or failed inner result lets Continue proceed.
            if (zoneValidation.IsSuccess() && zoneValidation.Result.IsSuccess() && !zoneValidation.Result.Result)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("La dirección de origen y destino deben estar dentro de la misma zona.", Type.Error), true);
                ContinueAction = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the cancel confirmation. The push is not awaited, and the handlers are attached
        /// once PushAsync returns.
        /// </summary>
        private void Cancel_Tapped(object sender, EventArgs e)
        {
            if (!CancelAction)
            {
                CancelAction = true;
                var Popup = new ConfirmCancelFavor("Al cancelar se perderá toda la configuración de tu favor.");
                PopupNavigation.Instance.PushAsync(Popup, true);
                Popup.ConfirmTappedEvent += Confirm_ConfirmTappedEvent;
                // Closing the popup any way, confirmed or not, allows Cancel to be tapped again.
                Popup.Disappearing += Confirm_Disappearing;
            }
        }

        private void Confirm_Disappearing(object sender, EventArgs e)
        {
            CancelAction = false;
        }

        /// <summary>
        /// Resets the app to Home. Home is pushed on the root navigation, then every other page in
        /// a snapshot of the stack is removed, leaving Home as the only page, and finally every
        /// popup is closed.
        /// </summary>
        private void Confirm_ConfirmTappedEvent()
        {
            if (!GoToHomeAction)
            {
                GoToHomeAction = true;
                Redesign.Home homePage = new Redesign.Home();
                // Navigation changes are queued on the main thread. Everything below runs after
                // this handler has already returned.
                Device.BeginInvokeOnMainThread(async () =>
                {                    
                    await Application.Current.MainPage.Navigation.PushAsync(homePage);
                    //Remover los ultimos views
                    foreach (var view in Application.Current.MainPage.Navigation.NavigationStack.ToList())
                    {
                        
                        // The ToList snapshot lets pages be removed while iterating. A page that
                        // fails to remove is skipped so the loop still reaches the rest.
                        if (view != homePage)
                        {
                            try
                            {
                                Application.Current.MainPage.Navigation.RemovePage(view);

                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    }
                    await PopupNavigation.Instance.TryPopAllAsync();                    
                });
                // Runs immediately, before the queued navigation has executed.
                CancelAction = false;
            }
        }

        /// <summary>
        /// Only gives shake feedback while still offline. When the connection is back, the network
        /// listener has already switched the views, so nothing else happens here.
        /// </summary>
        private void TryConnection_Clicked(object sender, EventArgs e)
        {
            if (NetworkService.NetworkStatus != NetworkAccess.Internet)
            {
                ShakeCommand.Execute(null);
                return;
            }
        }

        /// <summary>
        /// Opens the address chooser for the origin. The origin-specific selection and map handlers
        /// are wired to the new popup.
        /// </summary>
        private void OpenDirectionsOrigin_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!OpenDirectionsAction)
                {
                    OpenDirectionsAction = true;

                    PopUpDirections Popup = new PopUpDirections();
                    PopupNavigation.Instance.PushAsync(Popup, true);
                    Popup.DirectionSelectedEvent += PopUpDirections_DirectionSelectedEvent;
                    Popup.MapaSelectedEvent += PopUpDirections_MapaSelectedEvent;
                    // Clears OpenDirectionsAction when the chooser closes without a choice, so the
                    // tap works again.
                    Popup.Disappearing += PopUpDirections_Disappearing;
                }
            }
            catch (Exception ex)
            {
                OpenDirectionsAction = false;
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "DirectionsFavor.xaml.cs", "OpenDirectionsOrigin_Tapped"));
            }
        }

        private void PopUpDirections_Disappearing(object sender, EventArgs e)
        {
            OpenDirectionsAction = false;

        }

        /// <summary>
        /// Map path for the origin. A loader is shown, the device location is fetched, and PopUpMap
        /// opens centred on it. The map callback later writes the origin address.
        /// </summary>
        private async void PopUpDirections_MapaSelectedEvent()
        {
            var loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader);
                OpenDirectionsAction = false;
                // On failure, the message returned by the service is shown as it is.
                var (result, location, msg) = await CoordinatesService.GetLocation();
                if (!result)
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(msg, Type.Error), true);
                    OpenDirectionsAction = false;
                    return;
                }
                var lat = Convert.ToDouble(location.Split('/')[0]);
                var lng = Convert.ToDouble(location.Split('/')[1]);
                var Popup = new PopUpMap(lat, lng, ZonasUrbanas, false);
                if (PopupNavigation.Instance.PopupStack.Contains(Popup))
                {
                    OpenDirectionsAction = false;
                    return;
                }
                // Fires when the user confirms a point on the map. The label is built from
                // placemark parts separated by commas. The new origin has no id_direccion or
                // idZona, which sends Validations to the server zone check.
                Popup.adressComplete += async (placemark, position, direccionHelper) =>
                {
                    if (placemark != null)
                    {
                        // An empty placemark part still leaves its separator, for example ", ,"
                        // when SubLocality is missing.
                        lblDirectionOrigin.Text = placemark.Thoroughfare + " " + placemark.SubThoroughfare + ", " + placemark.SubLocality + ", " + placemark.Locality + ", " + placemark.AdminArea + ", " + placemark.PostalCode;
                        // A non-empty reference from the map helper replaces the text box. An
                        // empty one keeps what the user already typed.
                        if (!string.IsNullOrEmpty(direccionHelper.Referencias))
                        {
                            referenciasOrigin.Text = direccionHelper.Referencias;
                        }
                        FavorClienteRegistro.DireccionOrigen = new DireccionFavorRegistro()
                        {
                            calle = placemark.Thoroughfare,
                            ciudad = placemark.Locality,
                            codigoPostal = int.TryParse(placemark.PostalCode, out var cp) ? cp : 0,
                            colonia = placemark.SubLocality,
                            estado = placemark.AdminArea,
                            latitud = Convert.ToDecimal(placemark.Latitude),
                            longitud = Convert.ToDecimal(placemark.Longitude),
                            numeroExterior = placemark.SubThoroughfare,
                            numeroInterior = placemark.SubThoroughfare,
                            pais = placemark.CountryName,
                            referencia = direccionHelper.Referencias
                        };
                    }
                };
                // The map is pushed only when no PopUpMap page is on the root navigation's modal
                // stack.
                if (Application.Current.MainPage.Navigation.ModalStack.ToList().Find(x => x.GetType() == typeof(Popups.PopUpMap)) == null)
                {
                    await PopupNavigation.Instance.PushAsync(Popup);
                }
                // The loader is removed only after the map has been pushed, so the two overlap
                // briefly.
                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
            catch (Exception ex)
            {
                // Any exception just closes the loader. No alert is shown.
                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }

        /// <summary>
        /// Origin chosen from the list. The "Ubicación Actual" entry is accepted only if the server
        /// confirms the point lies in a covered zone; any other saved address is accepted directly.
        /// </summary>
        private async void PopUpDirections_DirectionSelectedEvent(DireccionCliente direccionCliente)
        {
            try
            {
                OpenDirectionsAction = false;
                if (direccionCliente.nombre.Equals("Ubicación Actual"))
                {
                    if (await PointIsInside(ZonasUrbanas, (double)direccionCliente.latitud, (double)direccionCliente.longitud))
                    {
                        // id_zona_urbana.Value throws when the zone is null. The catch below turns
                        // that into the generic error alert, and the origin is left unchanged.
                        FavorClienteRegistro.DireccionOrigen = new DireccionFavorRegistro()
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
                            idZona = direccionCliente.id_zona_urbana.Value
                        };
                        lblDirectionOrigin.Text = direccionCliente.nombre;
                        // Clearing the text box keeps references typed for an earlier pick from
                        // reaching Continue. The saved address's own referencia is used instead.
                        referenciasOrigin.Text = "";
                    }
                    else
                    {
                        // Out of coverage, the previous origin and label stay as they were.
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento no tenemos cobertura en tu zona.", Type.Error), true);
                    }
                }
                else
                {
                    FavorClienteRegistro.DireccionOrigen = new DireccionFavorRegistro()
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
                        idZona = direccionCliente.id_zona_urbana.Value
                    };
                    lblDirectionOrigin.Text = direccionCliente.nombre;
                    referenciasOrigin.Text = "";
                }
            }
            catch (Exception ex)
            {
                // Also clears OpenDirectionsAction, which was already cleared at the top of the
                // try.
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al cargar su dirección, intentelo de nuevo", Type.Error), true);
                OpenDirectionsAction = false;
            }
        }

        /// <summary>
        /// Same flow as the origin map path, but it writes DireccionDestino, lblDirectionDestiny
        /// and referenciasDestiny. It shows a fixed location-error message instead of the one
        /// returned by the service.
        /// </summary>
        private async void PopUpDirections_MapaSelectedEventDestiny()
        {
            var loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader);
                OpenDirectionsAction = false;
                var (result, location, msg) = await CoordinatesService.GetLocation();
                if (!result)
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("No se pudo obtener tu ubicación. Asegurate de tener habilidato el GPS del dispositivo o tener mejor cobertura.", Type.Error), true);
                    return;
                }
                // Same "lat/lng" parsing as the origin path.
                var lat = Convert.ToDouble(location.Split('/')[0]);
                var lng = Convert.ToDouble(location.Split('/')[1]);
                var Popup = new PopUpMap(lat, lng, ZonasUrbanas, false);
                if (PopupNavigation.Instance.PopupStack.Contains(Popup))
                {
                    return;
                }
                // Builds the destination the same way as the origin. Postal codes that do not
                // parse become 0, and the leading zero in "06000" is dropped, giving 6000.
                Popup.adressComplete += async (placemark, position, direccionHelper) =>
                {
                    if (placemark != null)
                    {
                        lblDirectionDestiny.Text = placemark.Thoroughfare + " " + placemark.SubThoroughfare + ", " + placemark.SubLocality + ", " + placemark.Locality + ", " + placemark.AdminArea + ", " + placemark.PostalCode;
                        if (!string.IsNullOrEmpty(direccionHelper.Referencias))
                        {
                            referenciasDestiny.Text = direccionHelper.Referencias;
                        }
                        FavorClienteRegistro.DireccionDestino = new DireccionFavorRegistro()
                        {
                            calle = placemark.Thoroughfare,
                            ciudad = placemark.Locality,
                            codigoPostal = int.TryParse(placemark.PostalCode, out var cp) ? cp : 0,
                            colonia = placemark.SubLocality,
                            estado = placemark.AdminArea,
                            latitud = Convert.ToDecimal(placemark.Latitude),
                            longitud = Convert.ToDecimal(placemark.Longitude),
                            numeroExterior = placemark.SubThoroughfare,
                            numeroInterior = placemark.SubThoroughfare,
                            pais = placemark.CountryName,
                            referencia = direccionHelper.Referencias
                        };
                    }
                };
                // Same modal-stack check as the origin path.
                if (Application.Current.MainPage.Navigation.ModalStack.ToList().Find(x => x.GetType() == typeof(Popups.PopUpMap)) == null)
                {
                    await PopupNavigation.Instance.PushAsync(Popup);
                }
                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
            catch (Exception ex)
            {
                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }

        /// <summary>
        /// Destination counterpart of the origin list handler: the same coverage check for
        /// "Ubicación Actual" and the same null-zone handling through the catch.
        /// </summary>
        private async void PopUpDirections_DirectionSelectedEventDestiny(DireccionCliente direccionCliente)
        {
            try
            {
                OpenDirectionsAction = false;
                if (direccionCliente.nombre.Equals("Ubicación Actual"))
                {
                    if (await PointIsInside(ZonasUrbanas, (double)direccionCliente.latitud, (double)direccionCliente.longitud))
                    {
                        FavorClienteRegistro.DireccionDestino = new DireccionFavorRegistro()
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
                            idZona = direccionCliente.id_zona_urbana.Value
                        };
                        lblDirectionDestiny.Text = direccionCliente.nombre;
                        // Clears the destination references so stale text does not override the
                        // saved address's referencia.
                        referenciasDestiny.Text = "";
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento no tenemos cobertura en tu zona.", Type.Error), true);
                    }
                }
                else
                {
                    FavorClienteRegistro.DireccionDestino = new DireccionFavorRegistro()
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
                        idZona = direccionCliente.id_zona_urbana.Value
                    };
                    lblDirectionDestiny.Text = direccionCliente.nombre;
                    referenciasDestiny.Text = "";
                }
            }
            catch (Exception ex)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al cargar su dirección, intentelo de nuevo", Type.Error), true);
                OpenDirectionsAction = false;
            }
        }

        /// <summary>
        /// Destination counterpart of OpenDirectionsOrigin_Tapped. It shares OpenDirectionsAction,
        /// so the origin and destination choosers cannot be open together.
        /// </summary>
        private void OpenDirectionsDestiny_Tapped(object sender, EventArgs e)
        {
            if (!OpenDirectionsAction)
            {
                OpenDirectionsAction = true;

                PopUpDirections Popup = new PopUpDirections();
                PopupNavigation.Instance.PushAsync(Popup, true);
                Popup.DirectionSelectedEvent += PopUpDirections_DirectionSelectedEventDestiny;
                Popup.MapaSelectedEvent += PopUpDirections_MapaSelectedEventDestiny;
                Popup.Disappearing += PopUpDirections_Disappearing;
            }
        }

        /// <summary>
        /// Asks the server whether a coordinate falls in a zone. A successful call returning a
        /// non-null zone means inside. A failed call shows an alert and returns false, and an
        /// exception returns false without any alert.
        /// </summary>
        async Task<bool> PointIsInside(List<ZonaUrbana> zonasUrbanas, double lat, double lng)
        {
            try
            {
                
                // The doubles go back to decimal for the server call.
                var zone = await InformacionController.ValidateCoordinatesZone(Convert.ToDecimal(lat), Convert.ToDecimal(lng));
                if (zone.IsSuccess())
                {
                    return zone.Result.Result != null;
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema al validar tu dirección, reintenta más tarde", Type.Error), true);
                    return false;
                }
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Runs each time the page becomes visible, including on return from ProductsFavor or a
        /// popup page.
        /// </summary>
        protected override void OnAppearing()
        {
            ContinueAction = false;
            // The polygons load is fire-and-forget on a background thread, so appearing is not
            // delayed. The field is replaced only when both the call and its inner result succeed;
            // otherwise the previous list is kept.
            Task.Run(async ()=>
            {
                var poligonos = await InformacionController.GetPoligonos();
                if (poligonos.IsSuccess() && poligonos.Result.IsSuccess())
                {
                    ZonasUrbanas = poligonos.Result.Result ?? new List<ZonaUrbana>();
                }
            });
            // Removing before adding keeps exactly one subscription across repeated appearances
            // and the constructor's own subscription.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // While another page covers this one, network changes are ignored. The views keep the
            // last state until the next event after reappearing.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
        }

        /// <summary>
        /// A right swipe removes the page on iOS only. This path does not check or set BackAction.
        /// </summary>
        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            if (e.Direction == SwipeDirection.Right)
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    Navigation.RemovePage(this);
                }
            }
        }
    }
}
