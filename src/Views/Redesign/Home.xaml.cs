/*
 * Runs the redesigned home screen. The constructor wires up the XAML, the HomeVM binding context,
 * the commands, the network and session listeners, the cart badge and the carousel. Banner taps go
 * through OpenBanner, which uses validateType and OpenBannerAction to block repeat taps and picks
 * a branch, product, combo or coupon handler by advertisement type. The coupon path looks up the
 * code near the user's saved address, checks that the cart has products and no combo, and writes
 * the coupon to every cart or only to participating branches. The combo path redeems a short code
 * whose result is either a combo or a discount, stored in local DAO collections.
 */
using Velnobex.Clases;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using Newtonsoft.Json;
using Velnobex.Controller;
using Velnobex.Views.Popups;
using System.Windows.Input;
using Velnobex.Models;
using ImageCircle.Forms.Plugin.Abstractions;
using Plugin.Geolocator.Abstractions;
using Velnobex.ViewModels.Redesign;
using Plugin.GoogleClient.Shared;
using Plugin.Geolocator;
using System.Collections.ObjectModel;
using Rg.Plugins.Popup.Pages;
using Velnobex.ViewModels;
using static Velnobex.ViewModels.ShoppingCarViewModelV1_1;
using Velnobex.Controls;
using Velnobex.Helpers;
using Velnobex.DAO;
using Velnobex.Models.Carrito;
using Velnobex.Services;
using Type = Velnobex.Views.Popups.Type;

namespace Velnobex.Views.Redesign
{
    public partial class Home : ContentPage
    {
        /// <summary>
        /// Backing fields for the commands that the XAML binds to; InitCommands fills them once
        /// during construction.
        /// </summary>
        private ICommand addressCommand;
        private ICommand sucursalCommand;
        private ICommand shakeCommand;
        private ICommand searchCommand;
        private ICommand viewAllCommand;
        private ICommand activeTutoCommand;
        private ICommand openBannerCommamd;
        private AddAdressPage addAdressPage;
        private DireccionCliente direccion;
        /// <summary>
        /// Page-state flags; the constructor sets four of them to true directly, so no
        /// PropertyChanged is raised before InitializeComponent.
        /// </summary>
        private bool menuPage;
        private bool viewSucursalExecute;
        private bool openSearch;
        private bool openShopCar;
        private bool showTutorialAction;
        private bool openBannerAction;
        private bool isSelectedItem;
        private bool openAllSucursalsExecute;
        private bool viewDetailProductExecute;

        /// <summary>
        /// Each command property raises PropertyChanged only when the new value differs by Equals,
        /// so assigning the same instance again does not refresh bindings.
        /// </summary>
        public ICommand AddressCommand
        {
            get => addressCommand; set
            {
                if (Equals(addressCommand, value)) return;
                addressCommand = value; OnPropertyChanged();
            }
        }

        public ICommand SucursalCommand
        {
            get => sucursalCommand; set
            {
                if (Equals(sucursalCommand, value)) return;
                sucursalCommand = value; OnPropertyChanged();
            }
        }

        public ICommand ShakeCommand
        {
            get => shakeCommand; set
            {
                if (Equals(shakeCommand, value)) return;
                shakeCommand = value; OnPropertyChanged();
            }
        }

        public ICommand SearchCommand
        {
            get => searchCommand; set
            {
                if (Equals(searchCommand, value)) return;
                searchCommand = value; OnPropertyChanged();
            }
        }

        public ICommand ViewAllCommand
        {
            get => viewAllCommand; set
            {
                if (Equals(viewAllCommand, value)) return;
                viewAllCommand = value; OnPropertyChanged();
            }
        }

        public ICommand ActiveTutoCommand
        {
            get => activeTutoCommand; set
            {
                if (Equals(activeTutoCommand, value)) return;
                activeTutoCommand = value; OnPropertyChanged();
            }
        }

        public ICommand OpenBannerCommamd
        {
            get => openBannerCommamd; set
            {
                if (Equals(openBannerCommamd, value)) return;
                openBannerCommamd = value; OnPropertyChanged();
            }
        }

        /// <summary>
        /// The setter is private, so only this page can replace the address page; unchanged
        /// assignments raise nothing.
        /// </summary>
        public AddAdressPage AddAdressPage
        {
            get => addAdressPage;
            private set
            {
                if (Equals(addAdressPage, value)) return;
                addAdressPage = value;
                OnPropertyChanged();
            }
        }

        public DireccionCliente Direccion
        {
            get => direccion;
            private set
            {
                if (Equals(direccion, value)) return;
                direccion = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Synchronous re-entry guard for OpenBanner; the constructor sets it to true again after
        /// InitCommands has run.
        /// </summary>
        private bool validateType = true;
        /// <summary>
        /// Holds the BindingContext declared in XAML, cast once in the constructor; it is null if
        /// the context is some other type.
        /// </summary>
        public ViewModels.Redesign.HomeVM vm;
        private bool MenuPage
        {
            get
            {
                return menuPage;
            }

            set
            {
                if (menuPage == value)
                {
                    return;
                }

                menuPage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Passes the property name as a literal, so renaming the property means updating the
        /// string too or bindings stop refreshing.
        /// </summary>
        public bool ViewSucursalExecute
        {
            get => viewSucursalExecute;
            set
            {
                if (viewSucursalExecute == value) return;
                viewSucursalExecute = value;
                OnPropertyChanged("ViewSucursalExecute");
            }
        }

        public bool OpenSearch
        {
            get => openSearch;
            set
            {
                if (openSearch == value) return;
                openSearch = value;
                OnPropertyChanged("OpenSearch");
            }
        }

        public bool OpenShopCar
        {
            get => openShopCar;
            private set
            {
                if (openShopCar == value) return;
                openShopCar = value;
                OnPropertyChanged("OpenShopCar");
            }
        }

        public bool ShowTutorialAction
        {
            get
            {
                return showTutorialAction;
            }
            private set
            {
                if (showTutorialAction == value) return;
                showTutorialAction = value;
                OnPropertyChanged("ShowTutorialAction");
            }
        }

        public bool OpenBannerAction
        {
            get
            {
                return openBannerAction;
            }
            private set
            {
                if (openBannerAction == value) return;
                openBannerAction = value;
                OnPropertyChanged("OpenBannerAction");
            }
        }

        public bool IsSelectedItem
        {
            get
            {
                return isSelectedItem;
            }
            private set
            {
                if (isSelectedItem == value) return;
                isSelectedItem = value;
                OnPropertyChanged("IsSelectedItem");
            }
        }

        public bool OpenAllSucursals
        {
            get
            {
                return openAllSucursalsExecute;
            }
            private set
            {
                if (openAllSucursalsExecute == value) return;
                openAllSucursalsExecute = value;
                OnPropertyChanged("OpenAllSucursals");
            }
        }
        public bool ViewDetailProducto
        {
            get
            {
                return viewDetailProductExecute;
            }
            private set
            {
                if (viewDetailProductExecute == value) return;
                viewDetailProductExecute = value;
                OnPropertyChanged("ViewDetailProducto");
            }
        }

        /// <summary>
        /// Shared network monitor; its event toggles between the home content and the offline view.
        /// </summary>
        private NetworkService networkService;

        /// <summary>
        /// Raised from inside the page to refresh the cart badge from CarritoHelper totals.
        /// </summary>
        public delegate void UpdateTotals();
        public event UpdateTotals UpdateTotalsEvent;


        /// <summary>
        /// Set to true just before ActionCarousel starts.
        /// </summary>
        bool caroucelRunning;

        public Home()
        {
            // Written to the fields directly, not through the setters, because the page's bindings
            // do not exist yet.
            viewSucursalExecute = true;
            openSearch = true;
            openShopCar = true;
            openAllSucursalsExecute = true;
            InitializeComponent();
            // GetIdZona is async void, so construction continues while the branch id is still
            // being fetched.
            GetIdZona();
            // Read after InitializeComponent, because the XAML assigns the BindingContext.
            vm = BindingContext as ViewModels.Redesign.HomeVM;

            (Application.Current.MainPage as NavigationPage).BarBackgroundColor = Color.White;

            // Commands are created after InitializeComponent and after the navigation bar colour
            // is set, and their setters notify the bindings already in place.
            InitCommands();
            SetMenuItems();
            validateType = true;
            FindMyAddress();
            SetValuesUser();
            networkService = NetworkService.Instance;
            // Network changes after construction swap ContentHome and NoInternet; the handler uses
            // vm, which is assigned above.
            networkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;

            // Each session update reloads the user data through DataUserAsync.
            AppEnvironment.UpdatedSesionEvent += () =>
            {
                DataUserAsync();
            };

            // Subscribing and then invoking at once fills the cart badge on first display, without
            // waiting for an outside trigger.
            UpdateTotalsEvent += Listener_UpdateTotalsEvent;
            UpdateTotalsEvent?.Invoke();

            // The flag is set before ActionCarousel is called, so the carousel sees it as running
            // from the start.
            caroucelRunning = true;
            ActionCarousel();
        }

        /// <summary>
        /// Reads the cart summary and shows the product count on the badge, hiding the indicator
        /// when the cart is empty.
        /// </summary>
        private async void Listener_UpdateTotalsEvent()
        {
            try
            {
                // Returns three values: whether any product exists, the count and the sale total;
                // only the first two are used here.
                var (AnyProduct, ProductCount, TotalVenta) = await CarritoHelper.GetInfoGeneral();

                if (AnyProduct)
                {
                    lblCantidad.Text = ProductCount.ToString();
                    indicartoCar.IsVisible = true;
                }
                else
                {
                    // An empty cart shows "0" and hides the indicator, so an old count is not left
                    // on screen.
                    lblCantidad.Text = "0";
                    indicartoCar.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "Listener_UpdateTotalsEvent"));
            }
        }

        // ObtenerIDsucrsal
        public async void GetIdZona()
        {
            // Failures, including a null address list or a favourite with no id_zona_urbana, are
            // caught and logged rather than thrown into the constructor.
            try
            {
                List<ClientesDirecciones> direcciones = AppEnvironment.LogInCliente.DireccionesCliente;
                // Every favourite address triggers a lookup; with several favourites, the last
                // successful response decides AppEnvironment.IdSuc.
                foreach (ClientesDirecciones item in direcciones)
                {
                    if (item.favorita == true)
                    {

                        // Calling .Value throws InvalidOperationException when id_zona_urbana is
                        // null, and the catch below logs it.
                        var transaction = await InformacionController.GetIdSuc(item.id_zona_urbana.Value);

                        if (transaction.IsSuccess())
                        {
                            // The branch id is stored globally for other screens to use; a failed
                            // transaction leaves the previous value.
                            AppEnvironment.IdSuc = transaction.Result.Result.idSucursal;
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "Home.xaml.cs", "GetIdZona"));
            }
        }

        /// <summary>
        /// Shows the offline view when the status is not Internet; when connectivity returns, it
        /// reloads the home data before showing the content.
        /// </summary>
        private void NetworkService_NetworkListenerEvent()
        {
            try
            {
                // Any status other than full Internet access, such as ConstrainedInternet, counts
                // as offline here.
                if (networkService.NetworkStatus != NetworkAccess.Internet)
                {
                    ContentHome.IsVisible = false;
                    NoInternet.IsVisible = true;
                }
                else
                {
                    // Data reload starts before the content becomes visible; exceptions such as a
                    // null vm are swallowed by the empty catch.
                    vm.GetInfoHome();
                    ContentHome.IsVisible = true;
                    NoInternet.IsVisible = false;
                }
            }
            catch (Exception e)
            {
            }


        }

        /// <summary>
        /// Creates each bound command once. Each one passes the XAML command parameter to its
        /// handler.
        /// </summary>
        private void InitCommands()
        {
            AddressCommand = new Command(OpenAddres);
            SucursalCommand = new Command(ViewSucursal);
            SearchCommand = new Command(Search);
            ViewAllCommand = new Command(ViewAll);
            ActiveTutoCommand = new Command(ShowTutorial);
            OpenBannerCommamd = new Command(OpenBanner);
        }

        /// <summary>
        /// Dispatches a tapped banner by id_tipo_publicidad: 2 opens a branch, 3 a product, 4 a
        /// combo short code and 5 a coupon.
        /// </summary>
        private void OpenBanner(object obj)
        {
            try
            {
                if (!validateType) return;
                validateType = false;
                // A parameter that is not a Publicidad is ignored.
                if (!(obj is Publicidad Banner)) return;
                // OpenBannerAction stays true until the chosen async handler clears it, so taps
                // during a network call are ignored.
                if (OpenBannerAction == false)
                {
                    OpenBannerAction = true;
                    switch (Banner.id_tipo_publicidad)
                    {
                        case 2:
                            OpenSucursalFromBanner(Banner.id_sucursal, null);
                            break;
                        case 4:
                            AddComboFromBanner(Banner.codigoCortoCombo);
                            break;
                        case 5:
                            AddCuponFromBanner(Banner.codigoCupon);
                            break;
                        case 3:
                            AddProductoFromBanner(Banner.id_producto);
                            break;
                        // Unknown types start no async work, so the flag is cleared at once; for
                        // example, type 1 does nothing and leaves banners tappable.
                        default:
                            OpenBannerAction = false;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                OpenBannerAction = false;
            }
            validateType = true;
        }

        /// <summary>
        /// Looks up a coupon code near the user's saved address and applies it if it is valid and
        /// of coupon type; any exception clears the banner flag.
        /// </summary>
        private async void AddCuponFromBanner(string codigoCupon)
        {
            try
            {
                // A null address makes the coordinate reads below throw, which the catch handles
                // by clearing OpenBannerAction.
                DireccionCliente myAdrres = Methods.GetMyAdress(AppEnvironment.MiUsuario.id_usuario);

                // Coordinates are narrowed to float for the lookup call.
                var transaction = await InformacionController.BuscarCupon(codigoCupon, (float)myAdrres.latitud, (float)myAdrres.longitud);

                if (transaction.IsSuccess())
                {

                    // An invalid code shows the server's Log text as the error message.
                    if (!transaction.Result.Result.valido)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(transaction.Result.Log, Type.Error, false), true);
                        OpenBannerAction = false;
                    }
                    else
                    {
                        CuponBusqueda busquedaCupon = transaction.Result.Result;

                        // Only results of type CUPON are applied; any other type falls through to
                        // clear the flag without a message.
                        if (busquedaCupon.tipo == TIPO_CODIGO.CUPON)
                        {
                            CuponInfo cupon = busquedaCupon.Cupon;

                            UseCupon(cupon);
                        }
                    }
                }
                // UseCupon is not awaited, so this runs once UseCupon reaches its first await, not
                // when it finishes.
                OpenBannerAction = false;
            }
            catch (Exception ex)
            {
                OpenBannerAction = false;
            }
            validateType = true;
        }

        /// <summary>
        /// Checks the downloaded carts, rejects combos, then attaches the coupon to all carts or to
        /// participating branches only, showing a popup for each outcome.
        /// </summary>
        private async void UseCupon(CuponInfo cuponSelected)
        {

            // Returns a success flag, the cart list and a status code; the branches below handle
            // success-but-empty and the two error codes.
            var (statusCarrito, carritos, statusCarritoCode) = await CarritoHelper.GetCarrito();

            if (statusCarrito && statusCarritoCode == CarritoHelper.STATUS_CODE.SUCCESS)
            {
                // Success with no carts means there is nothing to discount, so the user is asked
                // to add products first.
                if (carritos == null || carritos.Count == 0)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Lo sentimos, para poder usar un descuento primero debes agregar productos a tu carrito", Type.Car, false), true);
                    IsBusy = false;
                    OpenBannerAction = false;

                    return;
                }
            }
            else if (!statusCarrito && statusCarritoCode == CarritoHelper.STATUS_CODE.ERROR_NULL)
            {
                // Download errors only write to the console and release the guards; no popup is
                // shown.
                Console.WriteLine("ERROR AL DESCARGAR LOS CARRITOS DE LAS SUCURSALES");
                IsBusy = false;
                OpenBannerAction = false;
                return;
            }
            else if (!statusCarrito && statusCarritoCode == CarritoHelper.STATUS_CODE.ERROR)
            {
                Console.WriteLine("ERROR AL INTENTAR DESCARGAR LOS CARRITOS DE LAS SUCURSALES");
                IsBusy = false;
                OpenBannerAction = false;
                return;
            }

            //--------Evaluar si tiene combo agregado------------
            if (ExistsCombos(carritos))
            {
                // Coupons cannot be combined with a combo, so any non-product line in any cart
                // stops the process.
                await PopupNavigation.Instance.PushAsync(new AlertDialog("No fue posible aplicar tu cupón. Tienes un combo agregado en tu carrito.", Type.Error, false), true);
                IsBusy = false;
                OpenBannerAction = false;

                return;
            }

            //--------Aplicación del cupón en base a las sucursales participantes------------
            if (cuponSelected.SucursalesParticipantes.Count.Equals(0))
            {
                // A coupon with no participating branches applies to every downloaded cart.
                SetCupon(carritos, cuponSelected);

                await PopupNavigation.Instance.PushAsync(new AlertDialog("Descuento aplicado correctamente", Type.Success, false), true);
            }
            else
            {
                // Collects the participating branches that also have a stored cart record. For
                // example, a coupon for branches A and B with stored records for B and C gives
                // [B].
                List<Guid> listSucursalesMatch = new List<Guid>();

                // Reads every local CuponCarritoDAO record once, so the matching below works on
                // the list in memory.
                var sucursalesParticipantes = CuponCarritoDAO.Instance.Collection.FindAll().ToList();

                cuponSelected.SucursalesParticipantes.ForEach(sp =>
                {
                    var find = sucursalesParticipantes.Find(x => x.id_sucursal == sp.id_sucursal);

                    if (find != null)
                    {
                        listSucursalesMatch.Add(find.id_sucursal);
                    }
                });

                // No overlap between the coupon's branches and the stored records means the coupon
                // cannot apply.
                if (listSucursalesMatch.Count.Equals(0))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Lo sentimos, para poder usar este descuento primero debes agregar productos de las sucursales participantes", Type.Car, false), true);
                    IsBusy = false;
                    OpenBannerAction = false;

                    return;
                }
                else
                {
                    // Only the matched branch records get the coupon; records of other branches
                    // keep whatever coupon they had.
                    listSucursalesMatch.ForEach(s =>
                    {
                        var cuponCarrito = sucursalesParticipantes.Find(x => x.id_sucursal == s);

                        var cuponHelper = new CuponHelper()
                        {
                            idCupon = cuponSelected.ID,
                            nombreCupon = cuponSelected.nombre,
                            valor = cuponSelected.valor,
                            tipoCupon = cuponSelected.id_tipo_cupon_aplicable,
                            tipoMontoCupon = cuponSelected.id_tipo_monto,
                            codigoCupon = cuponSelected.codigo
                        };
                        // This helper has no id_carrito, unlike the one built in SetCupon.
                        cuponCarrito.Cupon = cuponHelper;

                        // Each matched record is written separately; a branch listed twice by the
                        // coupon is updated twice with the same data.
                        CuponCarritoDAO.Instance.Collection.Update(cuponCarrito);
                    });

                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Descuento aplicado correctamente", Type.Success, false), true);
                    OpenBannerAction = false;
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any detail line in any cart is not a product; a null list or
        /// detail collection throws inside the try and yields false.
        /// </summary>
        private bool ExistsCombos(List<Carrito> carritos)
        {
            try
            {
                foreach (var carrito in carritos)
                {
                    foreach (var carritoDetalle in carrito.carritoDetalle)
                    {
                        // IsProduct false marks a combo line, which ends the search at once.
                        if (!carritoDetalle.IsProduct)
                            return true;
                    }
                }
            }
            catch (Exception ex) { }

            // Reached when no combo line was found, or when an exception was swallowed.
            return false;
        }

        /// <summary>
        /// Attaches the same coupon data to each cart, tagged with that cart's id, then persists
        /// all carts in one update.
        /// </summary>
        private void SetCupon(List<Carrito> carritos, CuponInfo cupon)
        {
            try
            {
                foreach (Carrito carrito in carritos)
                {
                    // ID.Value throws if a cart has no id; the empty catch then skips the update
                    // call, so no cart is saved.
                    carrito.Cupon = new CuponHelper()
                    {
                        idCupon = cupon.ID,
                        nombreCupon = cupon.nombre,
                        valor = cupon.valor,
                        tipoCupon = cupon.id_tipo_cupon_aplicable,
                        tipoMontoCupon = cupon.id_tipo_monto,
                        codigoCupon = cupon.codigo,
                        id_carrito = carrito.ID.Value
                    };
                }

                //Actualizar los carritos que se afectarón con el cupón.
                CuponCarritoDAO.Instance.Collection.Update(carritos);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Redeems a short code under a loader popup; the result is either a combo (TipoPromo 2) or
        /// a discount (TipoPromo 1), each stored only if it has products.
        /// </summary>
        private async void AddComboFromBanner(string codigoCortoCombo)
        {

            // Created outside the try so the finally block can check for it and remove it.
            PopupPage loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader, true);

                var transaction = await InformacionController.RedeemCupon(codigoCortoCombo);

                if (transaction.IsSuccess())
                {
                    // Serialising to JSON and back turns the result into Transaction<Object>, so
                    // Result and TipoPromo can be read before the payload type is known.
                    Transaction<Object> res = JsonConvert.DeserializeObject<Transaction<Object>>(JsonConvert.SerializeObject(transaction.Result));

                    // A null Result means the server refused the code; its Log text is shown.
                    if (res.Result == null)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(res.Log, Type.Error, false), true);
                    }
                    else if (res.TipoPromo == 2)
                    {
                        // Result is serialised again and read as a Combo, once TipoPromo says
                        // which model it holds.
                        Combo combo = JsonConvert.DeserializeObject<Combo>(JsonConvert.SerializeObject(res.Result));

                        if (combo.Productos.Count > 0)
                        {
                            // Combos with at least one product go to CreateFav; empty combos get
                            // an error popup.
                            CreateFav(combo);
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("El combo no contiene productos", Type.Error, false), true);
                        }
                    }
                    else if (res.TipoPromo == 1)
                    {
                        // The same JSON round trip reads the payload as a Descuento for TipoPromo
                        // 1.
                        Descuento descuento = JsonConvert.DeserializeObject<Descuento>(JsonConvert.SerializeObject(res.Result));
                        if (descuento.Productos.Count > 0)
                        {
                            // AddDescuento returns a Task that is not awaited, so the loader below
                            // may close before its popup appears.
                            AddDescuento(descuento);
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("El descuento no contiene productos", Type.Error, false), true);
                        }
                    }


                    // The loader is removed here only on a successful transaction; on failure or
                    // exception, the finally block does it.
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                    OpenBannerAction = false;
                }

                // A failed transaction ends here with the flag cleared and no message.
                OpenBannerAction = false;
            }
            catch (Exception ex)
            {
                OpenBannerAction = false;
            }
            finally
            {
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
            }
            validateType = true;
        }

        /// <summary>
        /// Adds a discount to the local cart, or adds one to its quantity if it is already there,
        /// unless the quantity has reached the recorded stock.
        /// </summary>
        private async Task AddDescuento(Descuento descuento)
        {
            // Entries are matched by the discount ID, so the same discount never gets two records.
            var findProduct = DescuentoShoppingCarDAO.Instance.Collection.FindOne(x => x.ID == descuento.ID);

            // A first-time discount is inserted as a new record built from the server model.
            if (findProduct == null)
            {
                DescuentoShoppingCarDAO.Instance.Collection.Insert(new DescuentoShoppingCar(descuento));
            }
            else
            {
                // A null stock means no limit, so the quantity can grow without a check.
                if (findProduct.stock != null)
                {
                    // With stock 3, a quantity of 3 shows the no-stock message and stops, while a
                    // quantity of 2 becomes 3 below.
                    if (findProduct.Cantidad == findProduct.stock)
                    {
                        PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento ya no hay más existencias de este producto en la tienda.", Type.Success, false), true);
                        return;
                    }
                }

                // The quantity grows by one for each tap, and the change is persisted right after.
                findProduct.Cantidad += 1;
                DescuentoShoppingCarDAO.Instance.Collection.Update(findProduct);
            }

            await PopupNavigation.Instance.PushAsync(new AlertDialog("Descuento agregado correctamente", Type.Success, false), true);
        }

        /// <summary>
        /// Adds a combo to the local cart, or adds one to its quantity, with no stock check, then
        /// confirms with a popup.
        /// </summary>
        async void AddCombo(Combo combo)
        {
            // Combos are matched by ID, so repeated adds raise the quantity of one record instead
            // of inserting duplicates.
            var findProduct = CombosShoppingCarDAO.Instance.Collection.FindOne(x => x.ID == combo.ID);
            if (findProduct == null)
            {
                CombosShoppingCarDAO.Instance.Collection.Insert(new CombosShoppingCar(combo));
            }
            else
            {
                // Unlike AddDescuento, there is no stock limit here, so every call raises the
                // quantity by one.
                findProduct.Cantidad += 1;
                CombosShoppingCarDAO.Instance.Collection.Update(findProduct);
            }

            await PopupNavigation.Instance.PushAsync(new AlertDialog("Combo agregado correctamente", Type.Success, false), true);
        }
    }
}
