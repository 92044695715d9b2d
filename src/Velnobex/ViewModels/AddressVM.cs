/*
 * Drives an address screen: it loads the signed-in user's addresses from the server into a
 * bindable list, keeps one "current location" address in a local collection keyed by the user's
 * id, and lets the user capture their GPS position as a new favorite address. Construction checks
 * connectivity and, when online, starts GetAddress, which overwrites
 * AppEnvironment.MiUsuario.Direcciones, the shared list that ValidateActualLocation, UpdateVM and
 * UpdateServerDireccion also read. LocationCommand runs MyLocation, which checks GPS and
 * permission, calls ActualLocation to geocode and confirm an address, saves it through
 * UpdateServerDireccion and passes the result to ReturnLocationEvent subscribers. Property setters
 * raise PropertyChanged only when the value actually changes.
 */
using Acr.UserDialogs;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Interfaces;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Type = Velnobex.Views.Popups.Type;

namespace Velnobex.ViewModels
{
    public class AddressVM : INotifyPropertyChanged
    {
        private List<DireccionCliente> direcciones = new List<DireccionCliente>();
        public List<DireccionCliente> Direcciones
        {
            get => direcciones;
            set
            {
                // List does not override Equals, so this is a reference comparison: assigning the
                // same list instance again raises no notification, even if its contents changed.
                if (!Equals(direcciones, value))
                {
                    direcciones = value;
                    OnPropertyChanged(nameof(Direcciones));
                }
            }
        }

        private bool infoAvailable;
        public bool InfoAvailable
        {
            get => infoAvailable;
            set
            {
                if (infoAvailable == value) return;
                infoAvailable = value;
                OnPropertyChanged("InfoAvailable");
            }
        }
        private bool infoNotAvailable;
        public bool InfoNotAvailable
        {
            get => infoNotAvailable;
            set
            {
                if (infoNotAvailable == value) return;
                infoNotAvailable = value;
                OnPropertyChanged("InfoNotAvailable");
            }
        }

        private bool visibleNoInternet;
        public bool VisibleNoInternet
        {
            get => visibleNoInternet;
            set
            {
                if (visibleNoInternet == value) return;
                visibleNoInternet = value;
                OnPropertyChanged("VisibleNoInternet");
            }
        }

        private bool visibleMain;
        public bool VisibleMain
        {
            get => visibleMain;
            set
            {
                if (visibleMain == value) return;
                visibleMain = value;
                OnPropertyChanged("VisibleMain");
            }
        }

        private DireccionCliente ubicacionActual;
        public DireccionCliente UbicacionActual
        {
            get => ubicacionActual;
            set
            {
                if (Equals(ubicacionActual, value))
                {
                    return;
                }

                ubicacionActual = value;
                OnPropertyChanged(nameof(UbicacionActual));
            }
        }

        /// <summary>
        /// Re-entrancy guard for MyLocation: it is false while a run is in progress so repeated
        /// command invocations return at once, and every exit path of MyLocation sets it back to
        /// true.
        /// </summary>
        private bool ExcecuteCommand = true;

        private System.Windows.Input.ICommand locationCommand;
        public System.Windows.Input.ICommand LocationCommand
        {
            get => locationCommand;
            set
            {
                if (Equals(locationCommand, value))
                    return;

                locationCommand = value;
                OnPropertyChanged("LocationCommand");
            }
        }

        private bool existActualLocation;
        public bool ExistActualLocation
        {
            get => existActualLocation;
            set
            {
                if (existActualLocation == value) return;
                existActualLocation = value;
                OnPropertyChanged("ExistActualLocation");
            }
        }

        /// <summary>
        /// Raised by MyLocation with the confirmed address, and only when ActualLocation returned a
        /// non-null address.
        /// </summary>
        public delegate void ReturnLocation(DireccionCliente direccionCliente);
        public event ReturnLocation ReturnLocationEvent;

        /// <summary>
        /// Inicializa y carga la vista de view
        /// </summary>
        public AddressVM()
        {
            // Starts with an empty address so bindings to UbicacionActual never see null.
            UbicacionActual = new DireccionCliente();
            LocationCommand = new Command(MyLocation);

            var current = Connectivity.NetworkAccess;
            // Any access level other than None, including local-only or constrained access, is
            // treated as online.
            if (current != NetworkAccess.None)
            {
                // GetAddress is async void, so the constructor returns before the request finishes
                // and Direcciones fills in later.
                this.GetAddress();
                VisibleNoInternet = false;
                VisibleMain = true;
            }
            else
            {
                VisibleNoInternet = true;
                VisibleMain = false;
            }
        }

        /// <summary>
        /// Prefers the address stored locally for the user; otherwise it falls back to the server
        /// entry named "Ubicación Actual". Either way it formats the display text, sets
        /// UbicacionActual, sets ExistActualLocation and writes the address to the local
        /// collection. Exceptions are swallowed, so a missing user leaves every property unchanged.
        /// </summary>
        public void ValidateActualLocation()
        {
            try
            {
                var direccionCliente = DireccionClienteDAO.Instance.Collection.FindOne(x => x.id_cliente == AppEnvironment.MiUsuario.id_usuario);
                if (direccionCliente != null)
                {
                    if (direccionCliente.favorita)
                    {
                        direccionCliente.IconFavorita = "resource://Velnobex.Svg.heart.svg";

                        // The favorite flag is cleared only on the in-memory server list; nothing
                        // is sent to the server here.
                        if (AppEnvironment.MiUsuario.Direcciones != null)
                        {
                            foreach (var vm in AppEnvironment.MiUsuario.Direcciones)
                            {
                                vm.favorita = false;
                            }
                        }
                    }

                    // Produces "street number, colony, city, state", e.g. calle "Reforma",
                    // numeroExterior "10", colonia "Centro", ciudad "Puebla", estado "Puebla"
                    // gives "Reforma 10, Centro, Puebla, Puebla".
                    direccionCliente.direccion = $"{direccionCliente?.calle} {direccionCliente?.numeroExterior}, {direccionCliente?.colonia}, {direccionCliente?.ciudad}, {direccionCliente?.estado}";
                    UbicacionActual = direccionCliente;
                    UpsertActualLocation(direccionCliente);
                    ExistActualLocation = true;
                }
                else
                {
                    var direccion = AppEnvironment.MiUsuario.Direcciones?.Find(direccion => "Ubicación Actual".Equals(direccion.nombre));
                    if (direccion != null)
                    {
                        direccion.direccion = $"{direccion?.calle} {direccion?.numeroExterior}, {direccion?.colonia}, {direccion?.ciudad}, {direccion?.estado}";
                        UbicacionActual = direccion;
                        ExistActualLocation = true;
                        // No local record was found above, so UpsertActualLocation inserts this
                        // server address as the local one.
                        UpsertActualLocation(direccion);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows a loader popup, fetches the user's addresses and replaces the shared list only on
        /// success; on failure the previous shared list is reused. Display text and heart icon are
        /// set on every address, and the "Ubicación Actual" entry is left out of the bound list. If
        /// the shared list is null the loop throws, the exception is swallowed and Direcciones
        /// keeps its old value.
        /// </summary>
        public async void GetAddress()
        {
            var loader = Methods.Loader();

            try
            {
                await PopupNavigation.Instance.PushAsync(loader);

                var transaction = await InformacionController.GetAdress(AppEnvironment.MiUsuario.id_usuario);

                if (transaction.IsSuccess())
                    AppEnvironment.MiUsuario.Direcciones = transaction.Result;

                // Local list shadowing the field; it becomes the new Direcciones value.
                List<DireccionCliente> direcciones = new List<DireccionCliente>();
                foreach (var item in AppEnvironment.MiUsuario.Direcciones)
                {
                    if (item.favorita)
                    {
                        item.IconFavorita = "resource://Velnobex.Svg.heart.svg";
                    }
                    else
                    {
                        item.IconFavorita = "resource://Velnobex.Svg.dis_heart.svg";
                    }

                    // Format differs from ValidateActualLocation: no comma after the number and a
                    // trailing period, e.g. "Reforma 10 Centro, Puebla, Puebla.".
                    item.direccion = $"{item.calle} {item.numeroExterior} {item.colonia}, {item.ciudad}, {item.estado}.";

                    if (!"Ubicación Actual".Equals(item.nombre))
                    {
                        direcciones.Add(item);
                    }
                }


                // Two notifications are raised, first with null and then with the new list, so
                // bound views reset before showing the new items.
                Direcciones = null;
                Direcciones = direcciones;
            }
            catch (Exception)
            {
            }

            // Runs outside the try so the loader is dismissed even after an exception; the
            // Contains check skips removal when the popup is already gone.
            if (PopupNavigation.Instance.PopupStack.Contains(loader))
                await PopupNavigation.Instance.RemovePageAsync(loader);
        }

        private async void MyLocation()
        {
            try
            {
                // A second invocation while one is running returns here; the finally-like reset at
                // the end does not apply because ExcecuteCommand is still false from the running
                // call.
                if (!ExcecuteCommand)
                {
                    return;
                }
                ExcecuteCommand = false;
                bool result;

                // With GPS off, the user may open the app settings, and the command ends without
                // trying to locate.
                if (!CrossGeolocator.Current.IsGeolocationEnabled)
                {
                    result = await Application.Current.MainPage.DisplayAlert("Esta función requiere que el GPS este activado.", "En la configuración del dispositivo activa la ubicación.", "Ir a Configuración", "Ahora no");
                    if (result)
                    {
                        DependencyService.Get<IAppSettings>().OpenAppSettings();
                    }
                    ExcecuteCommand = true;
                    return;
                }

                // Same flow as the GPS check when the when-in-use location permission is not
                // granted.
                var statusLocation = await Methods.RequestAsync_Fixed<Permissions.LocationWhenInUse>();
                if (statusLocation != PermissionStatus.Granted)
                {
                    result = await Application.Current.MainPage.DisplayAlert("Esta función requiere acceso a la ubicación.", "En la configuración del dispositivo activa la ubicación.", "Ir a Configuración", "Ahora no");
                    if (result)
                    {
                        DependencyService.Get<IAppSettings>().OpenAppSettings();
                    }
                    ExcecuteCommand = true;
                    return;
                }



                // ActualLocation has already saved the address through UpdateServerDireccion in
                // both branches; guests additionally send the coordinates, which are cast from
                // decimal to float.
                if (AppEnvironment.UserInvitado)
                {
                    var direccion = await ActualLocation();

                    if (direccion != null)
                    {
                        await UsuariosController.SendInfoInvited((float)direccion.latitud, (float)direccion.longitud);

                        // Marked favorite only on the returned object, after it was saved.
                        direccion.favorita = true;
                        ReturnLocationEvent?.Invoke(direccion);
                    }
                }
                else
                {
                    var direccion = await ActualLocation();

                    if (direccion != null)
                    {
                        // GetAddress is not awaited, so the event fires before the list reload
                        // completes.
                        GetAddress();

                        ReturnLocationEvent?.Invoke(direccion);
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged remotely and execution falls through to re-enable the
                // command.
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "AddressVM.cs", "MyLocation"));
            }
            ExcecuteCommand = true;
        }

        /// <summary>
        /// Keeps a single local address per user id: inserts the given address when none exists for
        /// the current user, otherwise updates with the given object rather than the one found.
        /// </summary>
        private void UpsertActualLocation(DireccionCliente direccionCliente)
        {
            var direccion = DireccionClienteDAO.Instance.Collection.FindOne(x => x.id_cliente == AppEnvironment.MiUsuario.id_usuario);
            if (direccion == null)
            {
                DireccionClienteDAO.Instance.Collection.Insert(direccionCliente);
            }
            else
            {
                DireccionClienteDAO.Instance.Collection.Update(direccionCliente);
            }
        }

        /// <summary>
        /// Deshabilita la dirección de favoritos
        /// </summary>
        public void DisableActualLocation(int id_usuario)
        {
            // Only the local record changes here; unlike EnableActualLocation, nothing is sent to
            // the server.
            var direccion = DireccionClienteDAO.Instance.Collection.FindOne(x => x.id_cliente == id_usuario);

            if (direccion != null)
            {
                direccion.favorita = false;
                direccion.IconFavorita = "resource://Velnobex.Svg.dis_heart.svg";

                DireccionClienteDAO.Instance.Collection.Update(direccion);

                UbicacionActual = direccion;
            }
        }

        /// <summary>
        /// Habilita la dirección como favorita.
        /// </summary>
        public async void EnableActualLocation(int id_usuario)
        {
            // Updates the local record first, then the server; being async void, callers cannot
            // await or observe failures.
            var direccion = DireccionClienteDAO.Instance.Collection.FindOne(x => x.id_cliente == id_usuario);

            if (direccion != null)
            {
                direccion.favorita = true;
                direccion.IconFavorita = "resource://Velnobex.Svg.heart.svg";

                DireccionClienteDAO.Instance.Collection.Update(direccion);

                UbicacionActual = direccion;
                await CoreController.UpdateAdress(direccion);
            }
        }

        /// <summary>
        /// Shows the loader, gets a position, reverse-geocodes it, asks the user to confirm street,
        /// number, name and references, then builds a favorite address and saves it to the server.
        /// Returns null when location or geocoding fails (after showing an error popup), when the
        /// user cancels, or on an exception; the loader flags are cleared on every path.
        /// </summary>
        private async Task<DireccionCliente> ActualLocation()
        {
            try
            {
                LoaderEnable = true;
                LoaderRunning = true;
                LoaderVisible = true;

                // The position arrives as "latitude/longitude" text; when isCorrect is false,
                // alert holds the message shown to the user.
                var (isCorrect, position, alert) = await CoordinatesService.GetLocation();

                if (!isCorrect)
                {

                    LoaderEnable = false;
                    LoaderRunning = false;
                    LoaderVisible = false;
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(alert, Type.Error, false));
                    return null;
                }

                // E.g. "19.43/-99.13" splits into lat "19.43" and log "-99.13".
                var lat = position.Split('/')[0];
                var log = position.Split('/')[1];

                var (placemark, error) = await CoordinatesService.GeoCodingCoordinate(Convert.ToDouble(lat), Convert.ToDouble(log));

                if (placemark == null)
                {
                    LoaderEnable = false;
                    LoaderRunning = false;
                    LoaderVisible = false;
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(error, Type.Error, false));
                    return null;
                }

                // Removes "#" from the street number, e.g. "#24" becomes "24"; a null or empty
                // number becomes an empty string so later Trim calls work.
                placemark.SubThoroughfare = string.IsNullOrEmpty(placemark.SubThoroughfare) ? string.Empty : placemark.SubThoroughfare.Replace("#", string.Empty);
                var dirPopup = new PopUpConfirmAddress(placemark?.Thoroughfare, placemark?.SubThoroughfare, true);
                // A null result takes the else branch and is treated as a cancellation.
                DireccionHelper direccionHelper = await dirPopup.ShowDialog();

                if (direccionHelper != null)
                {
                    await PopupNavigation.Instance.RemovePageAsync(dirPopup);
                    // TryParse leaves index 0 when the postal code is missing or non-numeric, and
                    // drops leading zeros, e.g. "06600" becomes 6600; the original text is kept in
                    // CP.
                    int.TryParse(placemark.PostalCode, out var index);

                    // Every captured address is a favorite; id_cliente is 0 when no user is signed
                    // in.
                    var direccionActual = new DireccionCliente
                    {
                        calle = direccionHelper.Calle,
                        numeroExterior = direccionHelper.Numero.Trim(),
                        colonia = placemark.SubLocality,
                        ciudad = placemark.Locality,
                        estado = placemark.AdminArea,
                        nombre = direccionHelper.Nombre,
                        codigoPostal = index,
                        CP = placemark.PostalCode,
                        latitud = Convert.ToDecimal(placemark.Location.Latitude),
                        longitud = Convert.ToDecimal(placemark.Location.Longitude),
                        id_cliente = AppEnvironment.MiUsuario == null ? 0 : AppEnvironment.MiUsuario.id_usuario,
                        favorita = true,
                        codigoPais = placemark.CountryCode,
                        referencia = direccionHelper.Referencias,
                    };

                    // This display format uses spaces only, e.g. "Reforma 10 Centro Puebla
                    // Puebla".
                    direccionActual.direccion = $"{direccionActual?.calle} {direccionActual?.numeroExterior} {direccionActual?.colonia} {direccionActual?.ciudad} {direccionActual?.estado}";

                    // Saving happens before returning, so callers receive an address that has
                    // already been sent to the server and reloaded into the shared list.
                    await UpdateServerDireccion(direccionActual);

                    LoaderEnable = false;
                    LoaderRunning = false;
                    LoaderVisible = false;
                    return direccionActual;
                }
                else
                {
                    LoaderEnable = false;
                    LoaderRunning = false;
                    LoaderVisible = false;
                }
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "AddressVM.cs", "ActualLocation"));
            }
            // Reached after a cancellation or an exception.
            LoaderEnable = false;
            LoaderRunning = false;
            LoaderVisible = false;
            return null;
        }

        /// <summary>
        /// Rebuilds Direcciones from the shared list without filtering out "Ubicación Actual",
        /// unlike GetAddress. Only favorites get their icon set; other addresses keep whatever icon
        /// they already had. A null shared list throws to the caller.
        /// </summary>
        public void UpdateVM()
        {
            Direcciones = null;

            var lista = new List<DireccionCliente>();
            foreach (var dir in AppEnvironment.MiUsuario.Direcciones)
            {
                if (dir.favorita)
                {
                    dir.IconFavorita = "resource://Velnobex.Svg.heart.svg";
                }

                lista.Add(dir);
            }

            Direcciones = lista;
        }

        /// <summary>
        /// Unfavorites the first favorite in the shared list on the server, then registers the
        /// address or updates it when an entry with the same name exists, and finally reloads the
        /// shared list and the bound list. Exceptions are swallowed, so a partial sequence can
        /// leave the server updated but the view unchanged.
        /// </summary>
        public async Task UpdateServerDireccion(DireccionCliente ubicacionActual)
        {
            try
            {
                // Find returns only the first favorite; any other favorites keep their flag.
                var direccionesFavorita = AppEnvironment.MiUsuario.Direcciones.Find(x => x.favorita);

                if (direccionesFavorita != null)
                {
                    direccionesFavorita.favorita = false;
                    await CoreController.UpdateAdress(direccionesFavorita);
                }

                var direccionCliente = AppEnvironment.MiUsuario.Direcciones.Find(x => x.nombre != null && x.nombre.Equals(ubicacionActual.nombre));
                if (direccionCliente == null)
                {
                    await CoreController.RegisterAdress(ubicacionActual);
                }
                else
                {
                    // Reuses the existing entry's ID so the server updates it, e.g. a stored
                    // "Casa" with ID 7 makes this address ID 7.
                    ubicacionActual.ID = direccionCliente.ID;
                    await CoreController.UpdateAdress(ubicacionActual);
                }

                var transaction = await InformacionController.GetAdress(AppEnvironment.MiUsuario.id_usuario);
                if (transaction.IsSuccess())
                {
                    AppEnvironment.MiUsuario.Direcciones = transaction.Result;
                    UpdateVM();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clears the first favorite in the given list and pushes that change to the server; the
        /// list must not be null.
        /// </summary>
        async Task UpdateFavotireAdress(List<DireccionCliente> direcciones)
        {

            var direccion = direcciones.Find(x => x.favorita);

            if (direccion != null)
            {
                direccion.favorita = false;
                await CoreController.UpdateAdress(direccion);
            }
        }

        /// <summary>
        /// LoaderVisible, LoaderEnable and LoaderRunning are always set together by ActualLocation.
        /// </summary>
        private bool loaderVisible;
        public bool LoaderVisible
        {
            get => loaderVisible;
            set
            {
                if (loaderVisible == value)
                {
                    return;
                }

                loaderVisible = value;
                OnPropertyChanged(nameof(LoaderVisible));
            }
        }


        private bool loaderEnable;
        public bool LoaderEnable
        {
            get => loaderEnable;
            set
            {
                if (loaderEnable == value)
                {
                    return;
                }

                loaderEnable = value;
                OnPropertyChanged(nameof(LoaderEnable));
            }
        }

        private bool loaderRunnig;
        public bool LoaderRunning
        {
            get => loaderRunnig;
            set
            {
                if (loaderRunnig == value)
                {
                    return;
                }

                loaderRunnig = value;
                OnPropertyChanged(nameof(LoaderRunning));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every call here passes an explicit name, so the caller-name default is not relied on.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }


    }
}
