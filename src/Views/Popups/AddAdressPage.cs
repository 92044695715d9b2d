/*
 * Shows the signed-in customer's saved delivery addresses in a popup and reports the address to
 * use back to the opener through ExistAdressEvent when the popup closes. From here the customer
 * can also add an address from the current GPS position, pick the current location, edit or delete
 * an address. Tapping a list item runs SetAsFavorite, which saves the favorite flag through
 * CoreController and the local DireccionClienteDAO store, refreshes the view model and then closes
 * through Back_Tapped. AddAdress passes network, guest, GPS and permission checks, then opens
 * PopUpMap, whose save event feeds the new address back into SetAsFavorite. The handlers share the
 * IsBusy flag as a re-entry guard and the direcciones list as the working copy of the addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Interfaces;
using Velnobex.Models;
using Velnobex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddAdressPage : PopupPage
    {
        /// <summary>
        /// Taken from the BindingContext that the XAML sets up; the constructor reads
        /// vm.Direcciones at once, so that context must be an AddressVM.
        /// </summary>
        AddressVM vm;
        ICommand _SetFavoriteCommand;
        ICommand _SetFavoriteLocationCommand;
        ICommand _AddAdresCommand;
        /// <summary>
        /// Each command property follows the same pattern: the setter ignores a value equal to the
        /// current one and otherwise raises OnPropertyChanged, so XAML bindings pick up the new
        /// command.
        /// </summary>
        public ICommand SetFavoriteCommand
        {
            get => _SetFavoriteCommand;
            set
            {
                if (object.Equals(_SetFavoriteCommand, value))
                    return;

                _SetFavoriteCommand = value;

                OnPropertyChanged(nameof(SetFavoriteCommand));
            }
        }
        public ICommand SetFavoriteLocationCommand
        {
            get => _SetFavoriteLocationCommand;
            set
            {
                if (object.Equals(_SetFavoriteLocationCommand, value))
                    return;

                _SetFavoriteLocationCommand = value;

                OnPropertyChanged(nameof(SetFavoriteLocationCommand));
            }
        }
        public ICommand AddAdresCommand
        {
            get => _AddAdresCommand;
            set
            {
                if (object.Equals(_AddAdresCommand, value))
                    return;

                _AddAdresCommand = value;

                OnPropertyChanged(nameof(AddAdresCommand));
            }
        }
        /// <summary>
        /// Working copy of the customer's addresses. It starts as vm.Direcciones and is reloaded
        /// from AppEnvironment.MiUsuario.Direcciones after an add, an edit or a delete;
        /// SetLocationFavorite clears favorita on every entry.
        /// </summary>
        List<DireccionCliente> direcciones;

        /// <summary>
        /// Holds the last address found by GetAddress or picked for delete or edit;
        /// ConfirmDelete_Confirm acts on whatever OnDelete_Invoke stored here.
        /// </summary>
        DireccionCliente Direccion;

        /// <summary>
        /// Kept as a field so ConfirmDelete_Confirm can remove the same dialog it answers.
        /// </summary>
        ConfirmDialog confirm;

        /// <summary>
        /// Raised with the address the opener should use: the favorite, the chosen current
        /// location, or null for a guest.
        /// </summary>
        public event ExistAdress ExistAdressEvent;
        public AddAdressPage()
        {
            InitializeComponent();
            lstAdress.ItemTemplate = CreateAddressItemTemplate();

            vm = (BindingContext as AddressVM);

            SetFavoriteLocationCommand = new Command(SetLocationFavorite);
            AddAdresCommand = new Command(AddAdress);

            direcciones = vm.Direcciones;

            // When the view model returns a location, the page forwards it to the opener and
            // closes itself.
            vm.ReturnLocationEvent += Vm_ReturnLocationEvent;
            lstAdress.ItemSelected += LstAdress_ItemSelected;
        }

        private void LstAdress_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // IsBusy stops a second selection from starting while one is handled.
            if (IsBusy)
                return;

            IsBusy = true;

            var item = e.SelectedItem as DireccionCliente;
            if (item != null)
            {
                // SetAsFavorite is async void and is not awaited, so IsBusy is cleared below right
                // away while the save goes on; SetAsFavorite clears IsBusy again when it ends.
                SetAsFavorite(item);
                ((ListView)sender).SelectedItem = null;
            }
            IsBusy = false;
        }

        private async void Vm_ReturnLocationEvent(DireccionCliente direccionCliente)
        {
            ExistAdressEvent?.Invoke(direccionCliente);

            // The page removes itself only while an AddAdressPage is still on the popup stack.
            var popup = PopupNavigation.Instance.PopupStack.FirstOrDefault(page => page.GetType() == typeof(AddAdressPage));
            if (popup != null)
                await PopupNavigation.Instance.RemovePageAsync(this);
        }

        private async void AddAdress()
        {
            // The checks run in order: network, guest, GPS, location permission. They all come
            // before the IsBusy guard, so any of them can show its message even while another
            // action is busy.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                vm.VisibleNoInternet = true;
                vm.VisibleMain = false;
                return;
            }

            if (AppEnvironment.UserInvitado)
            {
                await PopupNavigation.Instance.PushAsync(new Popups.PopUpInvitado());
                return;
            }

            // If the customer answers "Ahora no", the method does not stop here; it goes on to the
            // permission request.
            if (!CrossGeolocator.Current.IsGeolocationEnabled)
            {
                //Habilitar GPS
                var accept = await DisplayAlert("Esta función requiere que el GPS este activado.", "En la configuración del dispositivo activa la ubicación.", "Ir a Configuración", "Ahora no");
                if (accept)
                {
                    DependencyService.Get<IAppSettings>().OpenAppSettings();
                    return;
                }
            }

            var permiso = await Methods.RequestAsync_Fixed<Permissions.LocationWhenInUse>();

            // Any status other than Granted stops the flow after the prompt, whichever button the
            // customer picks.
            if (permiso != PermissionStatus.Granted)
            {
                var accept = await Application.Current.MainPage.DisplayAlert("Esta función requiere acceso a la ubicación.", "En la configuración del dispositivo activa la ubicación.", "Ir a Configuración", "Ahora no");
                if (accept)
                    DependencyService.Get<IAppSettings>().OpenAppSettings();

                return;
            }

            if (IsBusy)
                return;

            IsBusy = true;

            // The loader popup is removed on each exit: the failed-location branch removes it
            // itself, while the success and exception paths reach the removal after the try block.
            var loader = Methods.Loader();
            await PopupNavigation.Instance.PushAsync(loader);

            try
            {
                // The tuple holds a success flag, the coordinates as "lat/lng" text, and a message
                // shown when the flag is false. For example, "19.4/-99.1" splits into lat "19.4"
                // and lng "-99.1".
                var (b, s, m) = await Services.CoordinatesService.GetLocation();
                if (!b)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(m, Type.Error, false), true);
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    IsBusy = false;
                    return;
                }

                var lat = s.Split('/')[0];
                var lng = s.Split('/')[1];

                var ltPoligonos = await InformacionController.GetPoligonos();

                // Both the outer and the inner result must succeed. Otherwise no map opens and the
                // loader simply closes.
                if (ltPoligonos.IsSuccess() && ltPoligonos.Result.IsSuccess())
                {
                    var listPoligonos = ltPoligonos.Result.Result;
                    // The map opens at the current coordinates together with the fetched polygons;
                    // saving on it calls PopupMap_AddressSavedEvent.
                    var noInternet = new PopUpMap(Convert.ToDouble(lat), Convert.ToDouble(lng), listPoligonos, true);
                    noInternet.AddressSavedEvent += PopupMap_AddressSavedEvent;
                    await PopupNavigation.Instance.PushAsync(noInternet);
                }
            }
            catch (Exception e)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Error al obtener ubicación actual, inténtelo de nuevo", Type.Error, false), true);
                var mm = e.Message;
            }
            await PopupNavigation.Instance.RemovePageAsync(loader);
            IsBusy = false;
        }

        /// <summary>
        /// The saved flag is not checked. The list and view model are reloaded, and the address
        /// goes straight into SetAsFavorite, which returns early if it is null or has no matching
        /// ID in vm.Direcciones.
        /// </summary>
        private void PopupMap_AddressSavedEvent(bool saved, DireccionCliente direccion)
        {
            direcciones = AppEnvironment.MiUsuario.Direcciones;
            vm?.UpdateVM();
            SetAsFavorite(direccion);
        }

        /// <summary>
        /// The command parameter is expected to be an AddressVM, and its UbicacionActual becomes
        /// the favorite. A wrong parameter type or a null location just clears IsBusy.
        /// </summary>
        private async void SetLocationFavorite(object obj)
        {
            if (IsBusy)
                return;

            IsBusy = true;


            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                vm.VisibleMain = false;
                vm.VisibleNoInternet = true;
                IsBusy = false;
                return;
            }

            var currentVM = obj as AddressVM;

            if (currentVM == null)
            {
                IsBusy = false;
                return;
            }

            var address = currentVM.UbicacionActual;

            if(address == null)
            {
                IsBusy = false;
                return;
            }

            // The flag is set before the branch, so a guest also receives the address marked as
            // favorite.
            address.favorita = true;

            if (!AppEnvironment.UserInvitado)
            {
                // For a signed-in customer, the current-location option is turned on and every
                // stored address loses its favorite flag. The list is written to the session user,
                // the view is reloaded, the location is sent to the server, and the popup closes
                // through Back_Tapped.
                vm.EnableActualLocation(AppEnvironment.MiUsuario.id_usuario);
                foreach (var item in direcciones)
                {
                    item.favorita = false;
                }
                AppEnvironment.LogInCliente.MiUsuario.Direcciones = direcciones;
                vm.GetAddress();
                await vm.UpdateServerDireccion(address);
                Back_Tapped(this, new EventArgs());
            }
            else
            {
                // A guest's location is not saved anywhere; it is handed to the opener directly.
                ExistAdressEvent?.Invoke(address);
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
            IsBusy = false;
        }

        /// <summary>
        /// Pushes its own loader popup and also shows the page's loader control. It then saves the
        /// chosen address as the only favorite on the server and in the local store and closes the
        /// popup; if the server call fails, it rolls back the local flag.
        /// </summary>
        private async void SetAsFavorite(DireccionCliente SelectedAddress)
        {
            var loaders = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loaders);

                if (SelectedAddress == null)
                {
                    IsBusy = false;
                    if (PopupNavigation.Instance.PopupStack.Contains(loaders))
                        await PopupNavigation.Instance.RemovePageAsync(loaders);
                    return;
                }

                // The address is looked up by ID in vm.Direcciones, so the instance changed is the
                // one the view model holds, not the list row.
                var FavoriteAddress = vm.Direcciones.Find(x => x.ID == SelectedAddress.ID);

                if (FavoriteAddress == null)
                {
                    IsBusy = false;
                    if (PopupNavigation.Instance.PopupStack.Contains(loaders))
                        await PopupNavigation.Instance.RemovePageAsync(loaders);
                    return;
                }
                // An address that is already the favorite needs no save. It is returned to the
                // opener and the popup closes; the loaders popup stays pushed here, and
                // OnDisappearing removes the first Loader on the stack.
                if (FavoriteAddress.favorita)
                {
                    ExistAdressEvent?.Invoke(FavoriteAddress);
                    await PopupNavigation.Instance.RemovePageAsync(this);
                    IsBusy = false;
                    return;
                }

                // The flag is set locally before the server call and set back to false if that
                // call fails.
                FavoriteAddress.favorita = true;

                loader.IsEnabled = true;
                loader.IsRunning = true;
                loader.IsVisible = true;
                await Task.Delay(500);

                var coreAddress = await CoreController.UpdateAdress(FavoriteAddress);

                if (coreAddress.IsSuccess())
                {
                    // When the branch lookup for the address's zone succeeds, it replaces
                    // AppEnvironment.IdSuc; when it fails, the old value stays.
                    var sucursalId = await InformacionController.GetIdSuc((int)FavoriteAddress.id_zona_urbana);

                    if (sucursalId.IsSuccess())
                    {
                        AppEnvironment.IdSuc = sucursalId.Result.Result.idSucursal;
                    }

                    // Every other address loses the favorite flag in the local store, one Update
                    // per address. UpdateServer then sends them one after another, but it is not
                    // awaited.
                    var lstDirecciones = vm.Direcciones.FindAll(x => x.ID != FavoriteAddress.ID).ToList();

                    if (lstDirecciones.Count > 0)
                    {
                        foreach (var item in lstDirecciones)
                        {
                            item.favorita = false;
                            DireccionClienteDAO.Instance.Collection.Update(item);
                        }
                    }

                    AppEnvironment.LogInCliente.MiUsuario.Direcciones = vm.Direcciones;
                    // Choosing a saved address turns off the current-location option, the reverse
                    // of SetLocationFavorite.
                    vm.DisableActualLocation(AppEnvironment.LogInCliente.MiUsuario.id_usuario);
                    vm.GetAddress();

                    UpdateServer(lstDirecciones);

                    // The favorite is written last, after the others were cleared, so the FindOne
                    // in GetAddress, reached from Back_Tapped, returns it as the favorite.
                    DireccionClienteDAO.Instance.Collection.Update(FavoriteAddress);

                    Back_Tapped(this, new EventArgs());
                }
                else
                {
                    FavoriteAddress.favorita = false;
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al asignar dirección favorita.", Type.Error, false), true);
                }
                if (PopupNavigation.Instance.PopupStack.Contains(loaders))
                    await PopupNavigation.Instance.RemovePageAsync(loaders);
            }
            catch (Exception e)
            {
                var exception = Methods.GetInfoDevice(e.Message, "AddAdressPage.cs", nameof(SetAsFavorite));
                // On an exception, the first Loader popup is removed without waiting, and the
                // error is logged with device information. The code after the catch still hides
                // the loader control and clears IsBusy.
                var popup = PopupNavigation.Instance.PopupStack.ToList().Find(x => x.GetType() == typeof(Loader));
                if (popup != null)
                    PopupNavigation.Instance.RemovePageAsync(popup);
                await CoreController.SendLogError(exception);
                
            }
            loader.IsEnabled = false;
            loader.IsRunning = false;
            loader.IsVisible = false;
            IsBusy = false;

        }

        /// <summary>
        /// Guests always report null. Others report the favorite that GetAddress finds, and the
        /// page removes itself only while it is still on the stack.
        /// </summary>
        private async void Back_Tapped(object sender, EventArgs e)
        {
            if (AppEnvironment.UserInvitado)
            {
                ExistAdressEvent?.Invoke(null);
                await PopupNavigation.Instance.RemovePageAsync(this);
                return;
            }

            var currentAddress = GetAddress();

            ExistAdressEvent?.Invoke(currentAddress);

            var popup = PopupNavigation.Instance.PopupStack.FirstOrDefault(page => page.GetType() == typeof(AddAdressPage));
            if (popup != null)
                await PopupNavigation.Instance.RemovePageAsync(this);
        }

        /// <summary>
        /// Looks first in the local store for a favorite address of the current user, then falls
        /// back to the in-memory list. It returns null when neither has one and also stores the
        /// result in Direccion.
        /// </summary>
        DireccionCliente GetAddress()
        {
            Direccion = DireccionClienteDAO.Instance.Collection.FindOne(x => x.id_cliente == AppEnvironment.MiUsuario.id_usuario && x.favorita);

            if (Direccion == null)
            {
                if(AppEnvironment.MiUsuario.Direcciones != null)
                    Direccion = AppEnvironment.MiUsuario.Direcciones.Find(x => x.favorita);
            }
            return Direccion;
        }

        /// <summary>
        /// The swipe item's CommandParameter must be a DireccionCliente. The favorite address
        /// cannot be deleted and only gets a warning; any other address gets a confirm dialog.
        /// </summary>
        async void OnDelete_Invoke(object sender, EventArgs e)
        {
            try
            {
                var image = (SwipeItemView)sender;
                var parameter = image.CommandParameter;

                if (parameter == null)
                    return;

                Direccion = parameter as DireccionCliente;

                if (Direccion == null)
                    return;

                if (Direccion.favorita)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("La dirección es favorita cambia de dirección para poder eliminarla.", Type.Warning, false), true);
                    return;
                }

                confirm = new ConfirmDialog("Se eliminara esta dirección. ¿Deseas continuar?");
                confirm.Confirm += ConfirmDelete_Confirm;
                await PopupNavigation.Instance.PushAsync(confirm, true);
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "AddAdressPage.cs", nameof(OnDelete_Invoke)));
            }
            
            
        }

        /// <summary>
        /// On "Si", the dialog closes, the loader control shows, and the address is deleted on the
        /// server by ID. On success it is taken out of the session user's list and the view
        /// reloads; a failed response only hides the loader.
        /// </summary>
        async void ConfirmDelete_Confirm(Evento obj)
        {
            if (obj == Evento.Si)
            {
                try
                {
                    await PopupNavigation.Instance.RemovePageAsync(confirm);

                    loader.IsEnabled = true;
                    loader.IsRunning = true;
                    loader.IsVisible = true;
                    await Task.Delay(500);

                    var response = await CoreController.DeleteAdress(Direccion.ID);

                    if (response.IsSuccess())
                    {
                        AppEnvironment.LogInCliente.MiUsuario.Direcciones.Remove(Direccion);
                        direcciones = AppEnvironment.MiUsuario.Direcciones;

                        // If the deleted address was the favorite, the current-location option is
                        // turned back on and the popup closes with whatever GetAddress finds. This
                        // return skips hiding the loader control.
                        if (Direccion.favorita)
                        {
                            vm.EnableActualLocation(AppEnvironment.MiUsuario.id_usuario);
                            var currentAddress = GetAddress();
                            ExistAdressEvent?.Invoke(currentAddress);
                            await PopupNavigation.Instance.RemovePageAsync(this);
                            return;
                        }
                        vm.GetAddress();
                    }
                }
                catch (Exception ex)
                {
                    await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "AddAdressPage.cs", nameof(ConfirmDelete_Confirm)));
                }

                loader.IsEnabled = false;
                loader.IsRunning = false;
                loader.IsVisible = false;
            }
            else
            {
                await PopupNavigation.Instance.RemovePageAsync(confirm);
            }
        }

        /// <summary>
        /// Opens AdressSendPage for the swiped address; its save event reloads the list through
        /// UpdateList.
        /// </summary>
        async void OnEdit_Invoked(object sender, EventArgs e)
        {
            try
            {
                var image = (SwipeItemView)sender;
                var parameter = image.CommandParameter;

                if (parameter == null)
                    return;

                Direccion = parameter as DireccionCliente;

                if (Direccion == null)
                    return;

                var popup = new AdressSendPage(Direccion);

                popup.AddressSavedEvent += UpdateList;

                await PopupNavigation.Instance.PushAsync(popup);

            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "AddAdressPage.cs", nameof(OnEdit_Invoked)));
            }

        }

        /// <summary>
        /// A false result leaves the list as it is.
        /// </summary>
        void UpdateList(bool update)
        {
            if (update)
            {
                direcciones = AppEnvironment.MiUsuario.Direcciones;
                vm.GetAddress();
            }
        }

        /// <summary>
        /// Each UpdateAdress call is awaited in turn and its result ignored. Because the caller
        /// does not await this method, the updates finish in the background.
        /// </summary>
        async void UpdateServer(List<Velnobex.Models.DireccionCliente> direcciones)
        {
            foreach (var item in direcciones)
            {
                await CoreController.UpdateAdress(item);
            }
        }

        /// <summary>
        /// Only a right swipe on iOS acts as "back": it reports the favorite and closes the popup.
        /// </summary>
        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            if (e.Direction == SwipeDirection.Right && Device.RuntimePlatform == "iOS")
            {
                var currentAddress = GetAddress();

                ExistAdressEvent?.Invoke(currentAddress);

                await PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        /// <summary>
        /// Removes the first Loader popup still on the stack without waiting, so a spinner from an
        /// unfinished action does not outlive the page.
        /// </summary>
        protected override void OnDisappearing()
        {
            
            var popup = PopupNavigation.Instance.PopupStack.ToList().Find(x => x.GetType() == typeof(Loader));
            if (popup != null)
                PopupNavigation.Instance.RemovePageAsync(popup);
            base.OnDisappearing();
        }

        /// <summary>
        /// The opener is notified the same way as in Back_Tapped, then the page removes itself
        /// without waiting; the method returns the negated base result.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (AppEnvironment.UserInvitado)
            {
                ExistAdressEvent?.Invoke(null);
                PopupNavigation.Instance.RemovePageAsync(this);
                return !base.OnBackButtonPressed();
            }

            var currentAddress = GetAddress();

            ExistAdressEvent?.Invoke(currentAddress);
            PopupNavigation.Instance.RemovePageAsync(this);
            return !base.OnBackButtonPressed();
        }

        /// <summary>
        /// If the device is still offline, the loader is removed and the no-internet view stays.
        /// Otherwise the main view comes back and the addresses and current location reload; none
        /// of the popup calls are awaited.
        /// </summary>
        private void btnTryConnection_Clicked(object sender, EventArgs e)
        {
            var loaders = Methods.Loader();
            PopupNavigation.Instance.PushAsync(loaders);
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                PopupNavigation.Instance.RemovePageAsync(loaders);
                return;
            }
            vm.VisibleMain = true;
            vm.VisibleNoInternet = false;
            vm.GetAddress();
            vm.ValidateActualLocation();
            PopupNavigation.Instance.RemovePageAsync(loaders);
        }
    }
}
