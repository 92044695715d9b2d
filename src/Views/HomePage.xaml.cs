/*
 * The home screen: it greets the user, picks a delivery address and asks the view model to load
 * what is available at that address's coordinates. The constructor wires the bound commands and,
 * only when there is internet, starts the address lookup. The address reaches the page either from
 * the lookup or later through the ExistAdressEvent of an AddAdressPage popup. In both cases it is
 * kept in Direccion and vm.Direccion and its latitude and longitude go to vm.GetInfo. The QR
 * command opens an action sheet; choosing a gallery image decodes a code, asks the server for that
 * branch's menu and opens a branch detail page or menu popup. The tutorial is a chain of tooltip
 * popups, each pushed when the previous one disappears.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Interfaces;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.ViewModels;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        #region PROPERTIES
        public ICommand InfoSucursalCommand { get; set; }
        public ICommand GetComboCommand { get; set; }
        public ICommand CategoriaSelectedCommand { get; set; }
        public ICommand OpenPedidos { get; set; }
        public ICommand ShoppingCar { get; set; }
        public ICommand QRCommand { get; set; }
        public ICommand AddressCommand { get; set; }
        public ICommand ActiveTutoCommand { get; set; }


        /// <summary>
        /// Of these flags, only ActionAddress, QRPage, IsScanning and fistTime are read or written
        /// in the methods below.
        /// </summary>
        bool CloseSesionPage = false;
        bool PedidoPage = false;
        bool Carritopage = false;
        bool Morepage = false;
        bool QRPage = false;
        bool IsScanning = false;
        bool MenuPage = false;
        ConfirmDialog comfirm;
        PopUpDetailsCombo popUpDetailsCombo;
        ComboClienteLogIn combo;
        Plugin.Geolocator.Abstractions.Position position;
        bool InfoSucursal = false;
        bool CategoriasInfo = false;
        bool OpcSiCombo = false;
        bool ActionAddress;
        bool ActionTryConnection;
        /// <summary>
        /// View model taken from the BindingContext set by the XAML. It drives the
        /// VisibleMain/VisibleNoInternet switch and loads data through GetInfo.
        /// </summary>
        HomeVM vm;
        /// <summary>
        /// Current delivery address. OpenGalery reads its coordinates and falls back to 0 when it
        /// is null, which happens when the user dismisses the address popup without choosing one.
        /// </summary>
        DireccionCliente Direccion;
        AddAdressPage addAdressPage;
        TapGestureRecognizer tap;
        /// <summary>
        /// True until the first ShowTooltips call. That call uses fixed tooltip coordinates instead
        /// of frameUbicacion's layout position.
        /// </summary>
        bool fistTime;

        #endregion

        #region CONSTRUCTOR

        public HomePage()
        {
            fistTime = true;
            InitializeComponent();
            InfoSucursalCommand = new Command(ViewInfoSucursal);
            GetComboCommand = new Command(GetCombo);
            this.ShoppingCar = new Command<Object>(OpenShoppingCar);
            this.OpenPedidos = new Command<object>(AbrirPedidos);
            this.CategoriaSelectedCommand = new Command<object>(CategoriaSelected);
            this.QRCommand = new Command<object>(OpenQROptions);
            this.AddressCommand = new Command(OpenAddres);
            this.ActiveTutoCommand = new Command<object>(ActiveTutorial);

            // The 'as' cast yields null if the BindingContext is not a HomeVM. Every later vm
            // access assumes it is one, so InitializeComponent must run first to set it.
            vm = this.BindingContext as HomeVM;
            NavigationPage.SetHasBackButton(this, false);
            (Application.Current.MainPage as NavigationPage).BarBackgroundColor = (Color)Application.Current.Resources["GreySkyVelnobex"];
            setValuesUser();
            SetProductsValue();
            RenderView();
            // Without internet the address lookup is not started here; only the no-internet view
            // is shown. The address is later set through the popup event or the other handlers.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // GetAddress is async void, so the constructor finishes without waiting for it,
                // and its exceptions do not surface here.
                GetAddress();
                vm.VisibleNoInternet = false;
                vm.VisibleMain = true;
            }
            else
            {
                vm.VisibleNoInternet = true;
                vm.VisibleMain = false;
            }
        }

        private async void ActiveTutorial(object obj)
        {
            try
            {
                // Re-checks connectivity on each tap, because the constructor's check may be
                // stale.
                if (Connectivity.NetworkAccess == NetworkAccess.None)
                {
                    vm.VisibleNoInternet = true;
                    vm.VisibleMain = false;
                    return;
                }
                // The loader is pushed and removed without awaiting. The 500 ms delay lets
                // ScrollToTop settle, so the tooltips read element positions from the top of the
                // list.
                var loader = Methods.Loader();
                PopupNavigation.Instance.PushAsync(loader);
                ListProduct.ScrollToTop();
                await Task.Delay(500);
                PopupNavigation.Instance.RemovePageAsync(loader);
                // All three tutorial flags are turned back on so the home, cart and branch
                // tutorials show again. ShowTooltips clears ShowTutorialHome when it reaches its
                // last step.
                App.ShowTutorialCarrito = true;
                App.ShowTutorialHome = true;
                App.ShowTutorialSucursal = true;
                ShowTooltips();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds a three-step tutorial: location, then categories, then businesses. Each step is
        /// attached to the Disappearing event of the previous popup instance, so closing one
        /// tooltip opens the next. A new call builds a fresh chain.
        /// </summary>
        void ShowTooltips()
        {
            double x = 0;
            double y = 0;
            // First call: the fixed point (15, 13.29) is used. Later calls: frameUbicacion's
            // current X/Y, which are relative to its parent layout.
            if (fistTime)
            {
                x = 15;
                y = 13.2928870292887;
                fistTime = false;
            }
            else
            {
                x = frameUbicacion.X;
                y = frameUbicacion.Y;
            }
            PopUpToolTip popUpToolTip = new PopUpToolTip(x, y, "Añade una dirección para ver los negocios disponibles en tu zona.", "UbicacionHome");
            PopupNavigation.Instance.PushAsync(popUpToolTip);

            popUpToolTip.Disappearing += delegate
            {
                // Looks the header up by name in ListProduct's name scope. If the name is not
                // found, FindByName returns null and reading X inside the handler throws.
                var lblCat = ListProduct.FindByName<StackLayout>("lblTitleCategorias");
                double xCategoria = lblCat.X;
                double yCategoria = lblCat.Y;
                PopUpToolTip popUpToolTipCategorias = new PopUpToolTip(xCategoria, yCategoria, "Busca tu negocio por categoria.", "CategoriasHome");
                PopupNavigation.Instance.PushAsync(popUpToolTipCategorias);

                popUpToolTipCategorias.Disappearing += delegate
                {
                    var rootElement = ListProduct.FindByName<Label>("lblTitleNegocios");
                    double xNegocios = rootElement.X;
                    double yNegocios = rootElement.Y;
                    PopUpToolTip popUpToolTipNegocios = new PopUpToolTip(xNegocios, yNegocios, "Selecciona tu negocio favorito para ver sus productos disponibles.", "NegociosHome");
                    // Cleared before the final tooltip is pushed, so GetAddress stops starting the
                    // tutorial on later loads.
                    App.ShowTutorialHome = false;
                    PopupNavigation.Instance.PushAsync(popUpToolTipNegocios);
                };
            };
        }

        /// <summary>
        /// Guests get a fixed name and the default icon. Registered users get "nombre apellidos"
        /// and a photo chosen by how they registered.
        /// </summary>
        void setValuesUser()
        {
            if (AppEnvironment.UserInvitado)
            {
                lblSaludo.Text = "Invitado";
                imgUser.Source = "ic_userdef";
            }
            else
            {
                lblSaludo.Text = AppEnvironment.MiUsuario.Usuario.nombre + " " + AppEnvironment.MiUsuario.Usuario.apellidos;
                if (AppEnvironment.MiUsuario.registroManual)
                {
                    // Manually registered users store a server-relative path, so it is prefixed
                    // with the API base: foto "img/a.png" becomes APIService.URL + "/img/a.png".
                    // An empty foto falls back to the local default icon.
                    imgUser.Source = string.IsNullOrEmpty(AppEnvironment.MiUsuario.foto) ? "ic_userdef" : APIService.URL + "/" + AppEnvironment.MiUsuario.foto;
                }
                else
                {
                    // Writes the default back into the shared user object, so later readers of
                    // MiUsuario.foto also see "ic_userdef" instead of an empty value.
                    if (string.IsNullOrEmpty(AppEnvironment.MiUsuario.foto))
                        AppEnvironment.MiUsuario.foto = "ic_userdef";
                    imgUser.Source = AppEnvironment.MiUsuario.foto;
                }
            }
        }

        void ActionCarousel()
        {
            try
            {
                // Interval is 5 s, or 8 s on Android. The callback returns true, so the timer
                // keeps firing for as long as the app runs.
                int time = 5;
                if (Device.RuntimePlatform == Device.Android)
                    time = 8;
                Device.StartTimer(TimeSpan.FromSeconds(time), () =>
                {
                    if (AppEnvironment.LogInCliente != null && AppEnvironment.LogInCliente.Combos != null && AppEnvironment.LogInCliente.Combos.Count > 0)
                    {
                        // Wraps with modulo: with 3 combos the position goes 0→1→2→0. Combos take
                        // priority over advertising, and nothing moves if both lists are empty or
                        // null.
                        carouselCombos.Position = (carouselCombos.Position + 1) % AppEnvironment.LogInCliente.Combos.Count;
                    }
                    else if (vm.Publicidad != null && vm.Publicidad.Count > 0)
                    {
                        carouselCombos.Position = (carouselCombos.Position + 1) % vm.Publicidad.Count;
                    }
                    return true;
                });
            }
            catch (Exception ex)
            {

            }
        }

        private async void OpenAddres()
        {
            // ActionAddress blocks a second tap while the popup is being pushed. It is reset once
            // PushAsync completes, not when the popup closes. Guests get the invitation popup
            // instead, and the flag is never set for them.
            if (!ActionAddress)
            {
                if (AppEnvironment.UserInvitado)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado());
                    return;
                }
                ActionAddress = true;
                addAdressPage = new AddAdressPage();
                // Each new popup gets its own subscription. The chosen address (or null) comes
                // back through AddAdressPage_ExistAdressEvent.
                addAdressPage.ExistAdressEvent += AddAdressPage_ExistAdressEvent;
                await PopupNavigation.Instance.PushAsync(addAdressPage);
                ActionAddress = false;
            }
        }

        private async void GetAddress()
        {
            if (AppEnvironment.UserInvitado)
            {
                // Guests have no saved addresses, so a server-provided location is used. Only the
                // first entry's coordinates are read, and a failed call leaves the page without an
                // address.
                var resultado = await InformacionController.GetDirInvitado();
                if (!resultado.IsSuccess())
                    return;
                DireccionCliente _direccionCliente = new DireccionCliente()
                {
                    calle = "",
                    numeroExterior = "",
                    colonia = "",
                    ciudad = "",
                    estado = "",
                    latitud = resultado.Result.Result[0].latitud,
                    longitud = resultado.Result.Result[0].longitud
                };
                // The text fields were set empty above, so the label shows only the joining spaces
                // for guests.
                lblDireccion.Text = _direccionCliente.calle + " " + _direccionCliente.ciudad + " " + _direccionCliente.estado;
                vm.Direccion = _direccionCliente;
                Direccion = vm.Direccion;
                // The coordinates are converted to double and then narrowed to float, which drops
                // precision beyond float's roughly 7 significant digits.
                vm.GetInfo((float)Convert.ToDouble(_direccionCliente.latitud), (float)Convert.ToDouble(_direccionCliente.longitud), true);
            }
            else
            {
                // First looks in the local collection for this user's favourite address, then in
                // the favourites of the in-memory user's address list.
                var direccionFavorita = DireccionClienteDAO.Instance.Collection.FindOne(x => x.favorita && x.id_cliente == AppEnvironment.MiUsuario.id_usuario);

                if (direccionFavorita != null)
                {
                    this.Direccion = direccionFavorita;
                }
                else
                {
                    if (AppEnvironment.MiUsuario.Direcciones != null && AppEnvironment.MiUsuario.Direcciones.Count > 0)
                        Direccion = AppEnvironment.MiUsuario.Direcciones.Find(x => x.favorita == true);
                }
                // No favourite at all: the address popup is shown and loading continues in
                // ExistAdressEvent instead of here.
                if (Direccion == null)
                {
                    addAdressPage = new AddAdressPage();
                    addAdressPage.ExistAdressEvent += AddAdressPage_ExistAdressEvent;
                    await PopupNavigation.Instance.PushAsync(addAdressPage);
                    return;
                }

                // The display text is rebuilt from its parts, e.g. calle "A", numeroExterior "1",
                // colonia "B", ciudad "C", estado "D" gives "A 1, B, C, D".
                Direccion.direccion = Direccion?.calle + " " + Direccion?.numeroExterior + ", " + Direccion?.colonia
                + ", " + Direccion?.ciudad + ", " + Direccion?.estado;
                lblDireccion.Text = Direccion.direccion;
                vm.Direccion = Direccion;
                vm.GetInfo((float)Convert.ToDouble(Direccion.latitud), (float)Convert.ToDouble(Direccion.longitud), true);
                // The tutorial starts here only for registered users whose address was found
                // without the popup.
                if (App.ShowTutorialHome)
                {
                    ShowTooltips();
                }
            }

        }

        /// <summary>
        /// Receives the popup's result. A non-null address is shown with its own direccion text,
        /// not rebuilt, and loads data at its coordinates. Null clears the address and loads with
        /// coordinates (0, 0).
        /// </summary>
        private void AddAdressPage_ExistAdressEvent(DireccionCliente direccionCliente)
        {
            if (direccionCliente != null)
            {
                Direccion = direccionCliente;
                vm.Direccion = Direccion;
                lblDireccion.Text = Direccion.direccion;
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    vm.GetInfo((float)Convert.ToDouble(Direccion.latitud), (float)Convert.ToDouble(Direccion.longitud), true);
                    vm.VisibleMain = true;
                    vm.VisibleNoInternet = false;
                    // Subscribes the user to push topics through the platform service. The topic
                    // names are fixed and do not depend on the chosen address.
                    DependencyService.Get<ITopicsActionsFireBase>().UpdateTopic(AppEnvironment.MiUsuario.id_usuario, "Pachuca","Tulancigo");
                }
                else
                {
                    vm.VisibleMain = false;
                    vm.VisibleNoInternet = true;
                }
            }
            else
            {
                lblDireccion.Text = "Pulsa para obtener tu ubicación";
                Direccion = null;
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    vm.GetInfo(0, 0, true);
                    vm.VisibleMain = true;
                    vm.VisibleNoInternet = false;
                }
                else
                {
                    vm.VisibleMain = false;
                    vm.VisibleNoInternet = true;
                }
            }
        }

        /// <summary>
        /// QRPage is set before the sheet is built and cleared right after ActionSheet returns.
        /// That call shows the sheet without waiting for a choice, so the guard only covers
        /// building it.
        /// </summary>
        void OpenQROptions(object obj)
        {
            try
            {
                if (!QRPage)
                {
                    QRPage = true;
                    var config = new ActionSheetConfig();
                    config.SetUseBottomSheet(true);
                    config.Message = "Categoría menú digital";
                    config.Title = "Escoge una opción";
                    config.SetCancel("Cancelar", null);
                    config.Add("Escanear código", new Action(OpenCameraQR), "camara_icon.png");
                    config.Add("Abrir desde galería", new Action(OpenGalery), "galeria_icon.png");

                    config.Add("Ver negocios", () =>
                    {
                        OpenBusinessMD();
                    }, "ver_icon.png");
                    UserDialogs.Instance.ActionSheet(config);

                    QRPage = false;
                }
            }
            catch (Exception ex)
            {
                Methods.GetInfoDevice(ex.Message, "HomePage.xaml.cs", "OpenQr");
            }
        }

        async void OpenBusinessMD()
        {
            try
            {
                // Matches the commercial line by exact, case-sensitive name. A null LogInCliente
                // or GirosComerciales throws and lands in the catch, which shows an error and
                // sends a log.
                var giro = AppEnvironment.LogInCliente.GirosComerciales.Find(x => x.giro.Equals("Menú Digital"));
                if (giro != null)
                {
                    GetCategorias(giro.ID, giro.giro);
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("No se encontraron negocios en la categoría", Views.Popups.Type.Warning, false));
                }
                return;
            }
            catch (Exception ex)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Error", Views.Popups.Type.Error, false));
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "HomePage.xaml.cs", "OpenBusinessMD"));
            }
        }

        async void OpenGalery()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                vm.VisibleMain = false;
                vm.VisibleNoInternet = true;
            }
            else
            {
                // Photo-library permission is checked each time. On denial the user can jump to
                // the app's system settings through the IAppSettings dependency service.
                var PermisionsResult = await Methods.RequestAsync_Fixed<Permissions.Photos>();

                if (PermisionsResult != PermissionStatus.Granted)
                {
                    string device = Device.RuntimePlatform == Device.iOS ? "iPhone" : "Android";

                    bool decision = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Esta función requiere acceso a la cámara.", "En la configuración de " + device + ", selecciona Velnobex y activa la cámara."
                         , "Ir a Configuración", "Ahora no");

                    if (decision)
                    {
                        DependencyService.Get<IAppSettings>().OpenAppSettings();
                    }
                }
                else
                {
                    var loader = Methods.Loader();
                    try
                    {

                        // PickPhotoAsync returns null when the user cancels, and then nothing else
                        // happens.
                        var file = await CrossMedia.Current.PickPhotoAsync();

                        if (file != null)
                        {

                            Stream stream = file.GetStream();

                            // The whole image is copied into a byte array because ScanFromImage
                            // takes bytes, not a stream.
                            byte[] fileBytes = new byte[stream.Length];
                            stream.Read(fileBytes, 0, fileBytes.Length);
                            stream.Seek(0, SeekOrigin.Begin);
                            List<GoogleVisionBarCodeScanner.BarcodeResult> results = await GoogleVisionBarCodeScanner.Methods.ScanFromImage(fileBytes);

                            // No barcode was decoded from the image. When several are decoded,
                            // only the first one's DisplayValue is used below.
                            if (results.Count.Equals(0))
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertDialog("El código QR es incorrecto", Views.Popups.Type.Error, false));
                                return;
                            }

                            // Guests are reported with client id 0, and the coordinates fall back
                            // to 0 when no address is set.
                            var menuExterno = new MenuInterno
                            {
                                id_cliente = AppEnvironment.UserInvitado ? 0 : AppEnvironment.MiUsuario.id_usuario,
                                latitud = Direccion == null ? 0.0m : Direccion.latitud,
                                longitud = Direccion == null ? 0.0m : Direccion.longitud
                            };
                            // The loader appears only after decoding, around the server calls.
                            // Every exit path below removes it again.
                            await PopupNavigation.Instance.PushAsync(loader);
                            var resultado = await InformacionController.GetMenu(results[0].DisplayValue);

                            if (resultado.IsSuccess())
                            {

                                var transSucursalInfo = resultado.Result;
                                if (transSucursalInfo.Result == null)
                                {
                                    PopupNavigation.Instance.PushAsync(new AlertDialog("Código de sucursal inválido", Views.Popups.Type.Error, false));
                                    PopupNavigation.Instance.RemovePageAsync(loader);
                                    IsScanning = false;
                                    return;
                                }

                                // The branch ID from the reply completes the record sent to the
                                // server. This happens before any page is opened.
                                menuExterno.id_sucursal_negocio = transSucursalInfo.Result.ID;
                                await CoreController.SendInfoMenuInterno(menuExterno);

                                // A branch without menu info opens its detail page. The copy
                                // already loaded at login is preferred when the IDs match;
                                // otherwise the server's copy is used.
                                if (transSucursalInfo.Result.MenuInfo == null)
                                {

                                    var sucLoged = AppEnvironment.LogInCliente.Sucursales.Find(x => x.ID == transSucursalInfo.Result.ID);

                                    if (sucLoged != null)
                                    {
                                        await PopupNavigation.Instance.PushAsync(new BusinessDetailPage(sucLoged));
                                    }
                                    else
                                    {
                                        await PopupNavigation.Instance.PushAsync(new BusinessDetailPage(transSucursalInfo.Result));
                                    }
                                }
                                else
                                {
                                    // A branch with menu info opens its digital menu directly.
                                    await PopupNavigation.Instance.PushAsync(new BusinessMenu(transSucursalInfo.Result));
                                }

                            }
                            else
                            {
                                PopupNavigation.Instance.PushAsync(new AlertDialog("Código de sucursal inválido", Views.Popups.Type.Error, false));
                            }
                            PopupNavigation.Instance.RemovePageAsync(loader);
                        }
                    }
                    catch (Exception ex)
                    {
                        // On any exception the loader is removed and the error is logged; the user
                        // gets no message.
                        PopupNavigation.Instance.RemovePageAsync(loader);
                        await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "LoginPage.xaml.cs", "BusinessQR"));
                    }
                }
            }
        }
        #endregion
    }
}
