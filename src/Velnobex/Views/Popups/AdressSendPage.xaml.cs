/*
 * Popup page where the user enters or edits a delivery address in seven entry fields and saves it
 * as a DireccionCliente. Passing an address to the constructor puts the page in edit mode, which
 * sends an update; a null address means a new record is registered. Saving goes through validation
 * and the App.isPageOpen guard. It then builds the address, takes coordinates from a map pick or
 * from geocoding, and hands the address to RegisterOrUpdateAddress, which calls the server and
 * refreshes the cached user data. The location button opens a map popup whose adressComplete event
 * fills the fields and stores currentLat/currentLng for the next save.
 */
using LeoJHarris.FormsPlugin.Abstractions;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Services;
using Velnobex;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Helpers;
using Velnobex.Interfaces;
using Velnobex.Models;
using Velnobex.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdressSendPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// A null ExistingAddress selects create mode; any other value selects edit mode. Clearing
        /// App.isPageOpen here lets the first Save tap pass the re-entry guard.
        /// </summary>
        public AdressSendPage(DireccionCliente ExistingAddress = null)
        {
            // Stored first because SaveAddress_Clicked and RegisterOrUpdateAddress both branch on
            // whether this field is null.
            this.ExistingAddress = ExistingAddress;
            InitializeComponent();
            // Must follow InitializeComponent, since SetValuesAddress writes to the named controls
            // created there.
            SetValuesAddress(ExistingAddress);
            SetActionKeyboard();
            App.isPageOpen = false;
        }

        /// <summary>
        /// Chains the return key so each entry moves focus to the next one. The chain ends at
        /// entryCodigoPostal, which keeps its default return type.
        /// </summary>
        private void SetActionKeyboard()
        {
            entryNombreDireccion.NextEntry = entryCalle;
            entryCalle.NextEntry = entryNumero;
            entryNumero.NextEntry = entryColonia;
            entryColonia.NextEntry = entryCiudad;
            entryCiudad.NextEntry = entryEstado;
            entryEstado.NextEntry = entryCodigoPostal;

            entryNombreDireccion.ReturnType = ReturnType.Next;
            entryCalle.ReturnType = ReturnType.Next;
            entryNumero.ReturnType = ReturnType.Next;
            entryColonia.ReturnType = ReturnType.Next;
            entryCiudad.ReturnType = ReturnType.Next;
            entryEstado.ReturnType = ReturnType.Next;
        }

        /// <summary>
        /// The address being saved. GetCoordinates writes into this field, so it must be assigned
        /// before GetCoordinates is awaited.
        /// </summary>
        DireccionCliente direccion;
        private DireccionCliente ExistingAddress;
        private bool currentAddress;
        /// <summary>
        /// Both stay null until the user picks a point on the map; PopupMap_adressComplete always
        /// sets them together.
        /// </summary>
        private double? currentLat;
        private double? currentLng;

        private async void Cancel_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        /// <summary>
        /// Raises AddressSavedEvent(false) every time the popup leaves, including after a
        /// successful save. Subscribers can therefore get false as well as true from one popup.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            AddressSavedEvent?.Invoke(false);
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        private async void SaveAddress_Clicked(object sender, EventArgs e)
        {
            if (!IsValuesNull())
            {
                // Re-entry guard: a second tap while a save is running is ignored. Failure paths
                // and OnAppearing reset it to false.
                if (!App.isPageOpen)
                {
                    App.isPageOpen = true;
                    var loader = Methods.Loader();
                    await PopupNavigation.Instance.PushAsync(loader);

                    if (ExistingAddress == null)
                    {
                        // TryParse leaves codigo at 0 when the text is not a plain integer, for
                        // example "72 000". CP keeps the raw trimmed text.
                        int.TryParse(entryCodigoPostal.Text.Trim(), out int codigo);

                        direccion = new DireccionCliente()
                        {
                            nombre = entryNombreDireccion.Text.Trim(),
                            calle = entryCalle.Text.Trim(),
                            numeroExterior = entryNumero.Text.Trim(),
                            colonia = entryColonia.Text.Trim(),
                            ciudad = entryCiudad.Text.Trim(),
                            estado = entryEstado.Text.Trim(),
                            codigoPostal = codigo,
                            CP = entryCodigoPostal.Text.Trim(),
                            favorita = false,
                            id_cliente = AppEnvironment.LogInCliente.MiUsuario.id_usuario
                        };
                    }
                    else
                    {
                        int.TryParse(entryCodigoPostal.Text.Trim(), out int codigo);

                        ExistingAddress.nombre = entryNombreDireccion.Text.Trim();
                        ExistingAddress.calle = entryCalle.Text.Trim();
                        ExistingAddress.numeroExterior = entryNumero.Text.Trim();
                        ExistingAddress.colonia = entryColonia.Text.Trim();
                        ExistingAddress.ciudad = entryCiudad.Text.Trim();
                        ExistingAddress.estado = entryEstado.Text.Trim();
                        ExistingAddress.codigoPostal = codigo;
                        ExistingAddress.CP = entryCodigoPostal.Text.Trim();
                        // In edit mode the stored coordinates are replaced only when a map point
                        // was picked; there is no geocoding on this path.
                        if (currentLat != null && currentLng != null)
                        {
                            ExistingAddress.latitud = Convert.ToDecimal(currentLat);
                            ExistingAddress.longitud = Convert.ToDecimal(currentLng);
                        }
                        direccion = ExistingAddress;

                        // Edit mode returns early, so the direccion text, geocoding and favorite
                        // steps below run only for new addresses. The call is not awaited, so the
                        // loader is removed as soon as the request starts.
                        RegisterOrUpdateAddress(direccion);
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        return;
                    }



                    // Stored text form, e.g. calle "Calle A", numero "10", colonia "Centro",
                    // ciudad "Ciudad", estado "Estado", CP "72000" gives "Calle A 10, Centro,
                    // Ciudad, Estado, 72000".
                    direccion.direccion = direccion.calle + " " + direccion.numeroExterior + ", " + direccion.colonia + ", " + direccion.ciudad + ", " + direccion.estado + ", " + direccion.CP;

                    // A map pick supplies the coordinates directly; otherwise they are looked up
                    // from the typed address.
                    if (currentLat != null || currentLng != null)
                    {
                        direccion.latitud = Convert.ToDecimal(currentLat);
                        direccion.longitud = Convert.ToDecimal(currentLng);
                    }
                    else
                    {
                        // The geocoding query places the postal code before the city, unlike the
                        // stored text above.
                        var address = direccion.calle + " " + direccion.numeroExterior + ", " + direccion.colonia + ", " + direccion.CP + ", " + direccion.ciudad + ", " + direccion.estado;
                        await GetCoordinates(address);
                    }

                    // Must run before registering, because it sets the favorita flag that is sent
                    // to the server.
                    FavoriteAdress(direccion);
                    
                    RegisterOrUpdateAddress(direccion);
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
            }
        }

        /// <summary>
        /// Decides the favorita flag for a new address. If the local DAO already holds a record
        /// matching the user, the flag is false. Otherwise it is true when the cached address list
        /// is null or empty, and false when the list already has a favorite. If neither case
        /// applies, the false set at construction stays.
        /// </summary>
        private void FavoriteAdress(DireccionCliente direccion)
        {
            var existAdress = DireccionClienteDAO.Instance.Collection.FindOne(x => x.id_cliente == AppEnvironment.MiUsuario.Usuario.ID);
            if (existAdress != null)
            {
                direccion.favorita = false;
            }
            else
            {
                if (AppEnvironment.MiUsuario.Direcciones == null || AppEnvironment.MiUsuario.Direcciones.Count == 0)
                    direccion.favorita = true;
                else if (AppEnvironment.MiUsuario.Direcciones.Find(x => x.favorita) != null)
                    direccion.favorita = false;
            }
        }

        /// <summary>
        /// Writes into the direccion field. When the service returns null, latitud and longitud
        /// keep whatever they held.
        /// </summary>
        private async System.Threading.Tasks.Task GetCoordinates(string address)
        {
            var result = await CoordinatesService.GeoCodingAddress(address);
            if (result != null)
            {
                direccion.latitud = Convert.ToDecimal(result.Latitude);
                direccion.longitud = Convert.ToDecimal(result.Longitude);
            }
        }

        /// <summary>
        /// Shows a loader, reads the GPS position, loads the zone polygons and opens a map centred
        /// on the position. It always returns null; the picked address arrives later through
        /// PopupMap_adressComplete.
        /// </summary>
        private async System.Threading.Tasks.Task<DireccionCliente> ActualLocation()
        {
            var loader = Methods.Loader();
            await PopupNavigation.Instance.PushAsync(loader);

            try
            {
                //obtiene la ubicación actual por gps
                var location = await CoordinatesService.GetCurrentPosition();
                if (location == null)
                {
                    // The loader is removed without awaiting before the error alert is pushed.
                    PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Error al obtener ubicación actual, inténtelo de nuevo", Type.Error, false));

                    return null;
                }

                //obtiene los poligonos de zonas urabas de velnobex
                var poligonos = await InformacionController.GetPoligonos();
                // When the polygon request fails, no map and no message are shown; the loader is
                // still removed at the end.
                if (poligonos.IsSuccess())
                {
                    var listaPoligonos = poligonos.Result.Result;

                    //ubica en el mapa la dirección del gps del usuario
                    var popupMap = new PopUpMap(location.Latitude, location.Longitude, listaPoligonos, true);
                    PopupNavigation.Instance.PushAsync(popupMap);

                    // Each call creates a new PopUpMap, so this subscription belongs only to that
                    // instance.
                    popupMap.adressComplete += PopupMap_adressComplete;
                }
            }
            catch(Exception e)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Error al obtener ubicación actual, inténtelo de nuevo", Type.Error, false));
            }

            PopupNavigation.Instance.RemovePageAsync(loader);
            return null;
        }

        private void PopupMap_adressComplete(Plugin.Geolocator.Abstractions.Address placemark, Xamarin.Forms.GoogleMaps.Position position, DireccionHelper direccionHelper)
        {
            // Strips "#" from the house number, e.g. "#12" becomes "12"; a null or empty value
            // becomes an empty string.
            placemark.SubThoroughfare = string.IsNullOrEmpty(placemark.SubThoroughfare) ? string.Empty : placemark.SubThoroughfare.Replace("#", string.Empty);

            entryCalle.Text = placemark.Thoroughfare;
            entryNumero.Text = placemark.SubThoroughfare;
            entryColonia.Text = placemark.SubLocality;
            entryCiudad.Text = placemark.Locality;
            entryEstado.Text = placemark.AdminArea;
            entryCodigoPostal.Text = placemark.PostalCode;

            // Keeping the picked position makes the next save use it instead of geocoding the
            // typed text.
            currentLat = position.Latitude;
            currentLng = position.Longitude;
        }

        /// <summary>
        /// realiza el proceso de registro de una nueva dirección
        /// </summary>
        /// <param name="direccion"></param>
        private async void RegisterOrUpdateAddress(DireccionCliente direccion)
        {
            // Register path: create on the server, reload the user's address list, cache it, close
            // the popup, then show success. Update path: send the edited object and save the
            // cached client. Only success in either branch reaches the AddressSavedEvent(true)
            // call at the end.
            try
            {
                if (ExistingAddress == null)
                {
                    var res = await CoreController.RegisterAdress(direccion);
                    if (res.IsSuccess())
                    {
                        // The list is reloaded from the server rather than appended locally, and
                        // saved through Methods.SaveClient only when that request succeeds.
                        var resAddress = await InformacionController.GetAdress(AppEnvironment.MiUsuario.id_usuario);
                        if (resAddress.IsSuccess())
                        {
                            AppEnvironment.MiUsuario.Direcciones = resAddress.Result;
                            Methods.SaveClient(AppEnvironment.MiUsuario);
                        }

                        PopupNavigation.Instance.RemovePageAsync(this);

                        // Stores the address locally only if the client has none, then rewrites
                        // the text in display form, e.g. "Calle A #10 Centro.\nCiudad, Estado."
                        SaveDefaultAddress(direccion);
                        direccion.direccion = direccion.calle + " #" + direccion.numeroExterior + " " + direccion.colonia + ".\n" + direccion.ciudad + ", " + direccion.estado + ".";
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Dirección registrada correctamente", Type.Success, false));
                    }
                    else
                    {
                        // Clears the guard so the user can correct the data and retry; the
                        // server's Log text is shown and no event is raised.
                        App.isPageOpen = false;
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(res.Log, Type.Error, false));
                        return;
                    }
                }
                else
                {
                    var res = await CoreController.UpdateAdress(direccion);
                    if (res.IsSuccess())
                    {
                        // Looks up the cached entry by ID; the client is saved only when a match
                        // exists.
                        var resultAddress = AppEnvironment.MiUsuario.Direcciones.Find(x => x.ID == direccion.ID);
                        if (resultAddress != null)
                        {
                            resultAddress = direccion;
                            Methods.SaveClient(AppEnvironment.MiUsuario);
                        }
                        PopupNavigation.Instance.RemovePageAsync(this);
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Dirección actualizada correctamente", Type.Success, false));
                    }
                    else
                    {
                        App.isPageOpen = false;
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(res.Log, Type.Error, false));
                        return;
                    }
                }
                AddressSavedEvent?.Invoke(true);
            }
            catch (Exception e)
            {
                // Exceptions are caught here, and the only effect is clearing the guard; no alert
                // is shown and no event is raised.
                App.isPageOpen = false;
            }


        }

        /// <summary>
        /// Returns true at the first empty field and pushes an alert naming it. IsNullOrEmpty lets
        /// whitespace-only text such as "  " pass; it becomes empty after the Trim calls in the
        /// save method.
        /// </summary>
        private bool IsValuesNull()
        {
            if (string.IsNullOrEmpty(entryNombreDireccion.Text))
            {
                PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese un nombre para su dirección", Type.Error, false));
                return true;
            }
            if (string.IsNullOrEmpty(entryCalle.Text))
            {
                PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese calle", Type.Error, false));
                return true;
            }
            if (string.IsNullOrEmpty(entryNumero.Text))
            {
                PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese número", Type.Error, false));
                return true;
            }
            if (string.IsNullOrEmpty(entryColonia.Text))
            {
                PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese colonia", Type.Error, false));
                return true;
            }
            if (string.IsNullOrEmpty(entryCiudad.Text))
            {
                PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese ciudad", Type.Error, false));
                return true;
            }
            if (string.IsNullOrEmpty(entryEstado.Text))
            {
                PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese estado", Type.Error, false));
                return true;
            }
            if (string.IsNullOrEmpty(entryCodigoPostal.Text))
            {
                PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese código postal", Type.Error, false));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Inserts the address into the local collection only when no record with the same
        /// id_cliente exists, so only the first registered address is stored there.
        /// </summary>
        private void SaveDefaultAddress(DireccionCliente direccion)
        {
            var resAdress = DireccionClienteDAO.Instance.Collection.FindOne(x => x.id_cliente == direccion.id_cliente);
            if(resAdress == null)
            {
                DireccionClienteDAO.Instance.Collection.Insert(direccion);
            }
        }

        /// <summary>
        /// Edit mode only: switches the button label and copies the stored fields into the entries,
        /// using the raw CP text for the postal code.
        /// </summary>
        private void SetValuesAddress(DireccionCliente existingAddress)
        {
            if (existingAddress == null) return;
            btnSave.Text = "Actualizar dirección";

            int.TryParse(entryCodigoPostal.Text?.Trim(), out int codigo);
            entryNombreDireccion.Text = existingAddress.nombre;
            entryCalle.Text = existingAddress.calle;
            entryNumero.Text = existingAddress.numeroExterior;
            entryColonia.Text = existingAddress.colonia;
            entryCiudad.Text = existingAddress.ciudad;
            entryEstado.Text = existingAddress.estado;
            entryCodigoPostal.Text = existingAddress.CP;
        }

        /// <summary>
        /// Focus handler that removes apostrophes and backslashes, e.g. "O'Neil\" becomes "ONeil".
        /// Text typed after focus stays unchanged until the entry is focused again.
        /// </summary>
        private void entryOnlyAphanumericFocused(object sender, FocusEventArgs e)
        {
            var entry = (Entry)sender;
            entry.Text = entry.Text?.Replace("'", "").Replace("\\", "");
        }

        /// <summary>
        /// true is raised after a successful register or update; false is raised on every
        /// disappearance.
        /// </summary>
        public delegate void AddressSaved(bool success);
        public event AddressSaved AddressSavedEvent;

        protected override void OnAppearing()
        {
            // Clears the save guard each time the page appears.
            App.isPageOpen = false;
            base.OnAppearing();
        }

        /// <summary>
        /// Location button handler. If GPS is off, choosing "Ir a Configuración" opens settings and
        /// stops, while "Ahora no" goes on to the permission check. A denied permission is handled
        /// the same way, and declining still continues to ActualLocation, which runs without being
        /// awaited.
        /// </summary>
        private async void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            if (!CrossGeolocator.Current.IsGeolocationEnabled)
            {
                var result = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Esta función requiere que el GPS este activado.", "En la configuración del dispositivo activa la ubicación.", "Ir a Configuración", "Ahora no");
                if (result)
                {
                    Xamarin.Forms.DependencyService.Get<IAppSettings>().OpenAppSettings();
                    return;
                }
            }
            var res = await Methods.RequestAsync_Fixed<Permissions.LocationWhenInUse>();
            if (res != PermissionStatus.Granted)
            {
                var result = await DisplayAlert("Esta función requiere acceso a la ubicación.", "En la configuración del iPhone, selecciona Velnobex y activa la ubicación.", "Ir a Configuración", "Ahora no");
                if (result)
                {
                    Xamarin.Forms.DependencyService.Get<IAppSettings>().OpenAppSettings();
                    return;
                }
            }
            ActualLocation();
        }
    }
}
