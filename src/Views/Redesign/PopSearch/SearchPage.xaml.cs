/*
 * A popup page that searches either one branch's products or businesses. The mode depends on
 * whether a product list is passed in. A product tap runs a guarded add-to-cart flow: it checks
 * network, availability and the cart already on the server, then asks the server for complements
 * and opens either a quantity-and-comment popup or a product detail page. A business tap opens
 * that business's page or digital menu, and its row commands show the schedule or open the map.
 * Repeated taps are blocked by the global App.isPageOpen flag, ViewDetailProducto, IsSelectedItem
 * and the three Open* fields, and every exit path resets them.
 */
#pragma warning disable CS0612

using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using Velnobex.ViewModels.Redesign;
using Velnobex.Views.Popups;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

#pragma warning restore CS0612

namespace Velnobex.Views.Redesign.Popups {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : PopupPage {

        /// <summary>
        /// Null selects business-search mode, both in PrepareUI and in search_SearchButtonPressed,
        /// so the same page serves both searches.
        /// </summary>
        public List<SucursalProducto> Productos;
        public DireccionCliente Direccion;
        private SearchVM vm;
        public int? id_actividad_comercial;
        /// <summary>
        /// Used only as the category list's ItemsSource. When it is null, Vm_UpdateViewEvent can
        /// pin the search frame to the top.
        /// </summary>
        List<string> Giros;

        #region Binnding properties

        private bool viewDetailProducto;

        /// <summary>
        /// Re-entry guard for the detail and comment popups. It is set in
        /// ShowDetailPageComplementos and cleared when either popup disappears or opening fails.
        /// The setter raises a change only on a real change.
        /// </summary>
        public bool ViewDetailProducto {
            get => viewDetailProducto;
            private set {
                if (viewDetailProducto == value)
                    return;
                viewDetailProducto = value;
                OnPropertyChanged(nameof(ViewDetailProducto));
            }
        }

        private bool isSelectedItem;

        /// <summary>
        /// Guard for the two SelectionChanged handlers. Clearing SelectedItem raises
        /// SelectionChanged again, and this flag makes that nested call return at once.
        /// </summary>
        public bool IsSelectedItem {
            get => isSelectedItem;
            private set {
                if(isSelectedItem != value) {
                    isSelectedItem = value;
                    OnPropertyChanged(nameof(IsSelectedItem));
                }
            }
        }

        private ICommand addProductCommand;

        /// <summary>
        /// All four command properties are created once in the constructor. Their setters skip
        /// notification when the same instance is assigned again.
        /// </summary>
        public ICommand AddProductCommand {
            get { return addProductCommand; }
            set {
                if (object.Equals(addProductCommand, value))
                    return;
                addProductCommand = value;
                OnPropertyChanged(nameof(AddProductCommand));
            }
        }

        private ICommand viewSucursalCommand;

        public ICommand ViewSucursalCommand {
            get { return viewSucursalCommand; }
            set {
                if (object.Equals(viewSucursalCommand, value))
                    return;
                viewSucursalCommand = value;
                OnPropertyChanged(nameof(ViewSucursalCommand));
            }
        }

        private ICommand showScheduleCommand;

        public ICommand ShowScheduleCommand {
            get { return showScheduleCommand; }
            set {
                if (object.Equals(showScheduleCommand, value))
                    return;
                showScheduleCommand = value;
                OnPropertyChanged(nameof(ShowScheduleCommand));
            }
        }

        private ICommand openGoogleMapsCommand;

        public ICommand OpenGoogleMapsCommand {
            get { return openGoogleMapsCommand; }
            set {
                if (object.Equals(openGoogleMapsCommand, value))
                    return;
                openGoogleMapsCommand = value;
                OnPropertyChanged(nameof(OpenGoogleMapsCommand));
            }
        }

        #endregion Binnding properties

        public event SwitchCategorieListener SwitchCategorie;

        /// <summary>
        /// The fields and commands are set before the view model is built. PrepareUI reads both vm
        /// and Productos, so it has to run last.
        /// </summary>
        public SearchPage(List<SucursalProducto> Productos = null, DireccionCliente Direccion = null, int? id_actividad_comercial = null, List<string> Giros = null) {
            InitializeComponent();
            this.Productos = Productos;
            this.Direccion = Direccion;
            this.id_actividad_comercial = id_actividad_comercial;
            this.Giros = Giros;
            AddProductCommand = new Command(AddProduct);
            ViewSucursalCommand = new Command(ViewSucursal);
            ShowScheduleCommand = new Command(ShowSchedule);
            OpenGoogleMapsCommand = new Command(OpenGoogleMapsLocation);
            // The view model gets the products, address and activity id but not Giros. The
            // categories are bound straight to ListCategorias in PrepareUI.
            BindingContext = new SearchVM(Productos, Direccion, id_actividad_comercial);
            vm = BindingContext as SearchVM;
            PrepareUI();
        }

        // Muestra la búsqueda de productos (si se recibieron) o la de negocios con sus giros
        private void PrepareUI() {
            // The view model raises this event so the page can adjust the search frame's layout.
            // The handler is never detached, so it lives as long as the view model does.
            vm.UpdateViewEvent += Vm_UpdateViewEvent;
            searchProducts.IsVisible = Productos != null;
            searchSucursals.IsVisible = Productos == null;
            ListCategorias.ItemsSource = Giros;
        }

        /// <summary>
        /// Pins the frame to the top (StartAndExpand) only when the business filter is empty and no
        /// categories are bound. With Giros null and FilterSucursal "", the frame starts at the
        /// top; typing any filter text makes it fill the page.
        /// </summary>
        private void Vm_UpdateViewEvent() {
            if (string.IsNullOrEmpty(vm.FilterSucursal) || string.IsNullOrEmpty(vm.FilterSucursal)) {
                if (ListCategorias.ItemsSource == null) {
                    frmSearch.VerticalOptions = LayoutOptions.StartAndExpand;
                    return;
                }
            }
            frmSearch.VerticalOptions = LayoutOptions.FillAndExpand;
        }

        /// <summary>
        /// Entry point for a product tap, taking the product as object. The loader is created up
        /// front so the catch block and the final removal can reach it. It is pushed only after the
        /// cheap guards pass, so their early returns need no cleanup.
        /// </summary>
        private async void AddProduct(object obj) {
            PopupPage loader = Methods.Loader();

            try {
                if (Connectivity.NetworkAccess == NetworkAccess.None) {
                    return;
                }

                SucursalProducto producto = obj as SucursalProducto;

                if (!producto.IsAvailable) {
                    return;
                }

                if (producto.sinExistencias) {
                    return;
                }

                // App.isPageOpen is shared across the app. Once it is set to true, every later
                // exit must reset it, either here or in the Disappearing handler of the popup that
                // was opened.
                if (App.isPageOpen) {
                    return;
                }
                App.isPageOpen = true;

                if (AppEnvironment.UserInvitado) {
                    App.isPageOpen = false;
                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado());
                    return;
                }

                CarritoDetalle productCarrito = null;
                await PopupNavigation.Instance.PushAsync(loader);
                // The cart is fetched per branch. Any success and status pair other than the three
                // handled ones falls through with productCarrito null, so the stock check below is
                // skipped.
                var (success, carrito, statusCode) = await CarritoHelper.GetCarrito(producto.id_sucursal);

                if (success && statusCode == CarritoHelper.STATUS_CODE.SUCCESS) {
                    productCarrito = carrito?.carritoDetalle?.Find(prod => prod.id_producto == producto.ID);
                } else if (!success && statusCode == CarritoHelper.STATUS_CODE.ERROR) {
                    Console.WriteLine("OCURRIO UN ERROR AL INTENTAR EJECUTAR LA PETICIÓN");
                    App.isPageOpen = false;
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    return;
                } else if (!success && statusCode == CarritoHelper.STATUS_CODE.EXCEPTION) {
                    Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN");
                    App.isPageOpen = false;
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    return;
                }

                // Checks stock only for products that cannot be sold without stock and are already
                // in the cart. With 5 in the cart and stock 5, 5 >= 5 marks the product out of
                // stock and shows the warning.
                if (!producto.venderSinStock && productCarrito != null) {
                    //Si no hay ningún producto con la cantidad solicitada (del negocio).
                    if (productCarrito.producto.cantidad >= producto.stock) {
                        App.isPageOpen = false;
                        producto.action = false;
                        producto.sinExistencias = true;
                        AlertDialog alert = new AlertDialog("Sin más productos en existencia", Velnobex.Views.Popups.Type.Warning, false);
                        PopupNavigation.Instance.PushAsync(alert);
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        return;
                    }
                }

                //Verificar si el producto tiene complementos
                var transaction = await Controller.InformacionController.GetComplementosProducto(producto.ID);

                if (!transaction.IsSuccess()) {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    AlertDialog alertCustom = new AlertDialog("Ocurrió un error en el servidor, intenta nuevamente", Velnobex.Views.Popups.Type.Warning, false);
                    PopupNavigation.Instance.PushAsync(alertCustom);
                    App.isPageOpen = false;
                    return;
                }

                if (transaction.Result.Count() == 0) {
                    //Abrir pop up de ingresar comentario
                    ShowPopUpComentario(producto, carrito);
                } else {
                    ShowDetailPageComplementos(producto, transaction.Result, carrito);
                }
            } catch (Exception ex) {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "AddProducto"));
                App.isPageOpen = false;
            }

            await PopupNavigation.Instance.RemovePageAsync(loader);
        }

        /// <summary>
        /// ViewDetailProducto stops a second detail page from opening. The handler is attached
        /// after the push completes. When the page disappears it copies the favorite flag from
        /// ProductoDetalle back to the list item and releases both guards.
        /// </summary>
        private async void ShowDetailPageComplementos(SucursalProducto producto, List<ProductoComplementos> listComplementos, Carrito carrito) {
            try {
                if (ViewDetailProducto) {
                    return;
                }
                ViewDetailProducto = true;

                // The complements are copied into a new list before being set on ProductoDetalle,
                // so the detail page holds its own list and not the caller's.
                List<ProductoComplementos> ListaComplementos = new List<ProductoComplementos>();

                ProductoDetalle productoDetalle = new ProductoDetalle() {
                    Calificacion = producto.calificacion,
                    DescripcionProducto = producto.descripcion,
                    Precio = producto.precio,
                    NameProducto = producto.nombre,
                    Foto = producto.foto,
                    Stock = producto.stock,
                    esFavorito = producto.esFavorito,
                    FotoSucursal = string.Empty,
                    id_producto = producto.ID,
                    id_sucursal = producto.id_sucursal,
                    VenderSinStock = producto.venderSinStock,
                    id_socio = producto.id_socio,
                    carrito = carrito
                };

                ListaComplementos.AddRange(listComplementos);

                productoDetalle.complementosProductos = ListaComplementos;

                ProductDetailPage pageDetail = new ProductDetailPage(productoDetalle, false, false);

                await PopupNavigation.Instance.PushAsync(pageDetail);

                pageDetail.Disappearing += (sender, e) => {
                    producto.esFavorito = productoDetalle.esFavorito;
                    App.isPageOpen = false;
                    ViewDetailProducto = false;
                };
            } catch (Exception ex) {
                ViewDetailProducto = false;
                App.isPageOpen = false;
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "DetalleProducto"));
            }
        }

        /// <summary>
        /// Builds the quantity-and-comment popup and wires its events. existProduct is taken once
        /// from the cart snapshot given by AddProduct, so the quantity check below uses the count
        /// the cart had when the popup opened.
        /// </summary>
        private async Task ShowPopUpComentario(SucursalProducto producto, Carrito carrito) {
            if (AppEnvironment.UserInvitado) {
                await PopupNavigation.Instance.PushAsync(new PopUpInvitado());
                return;
            }

            CarritoDetalle existProduct = carrito?.carritoDetalle?.Find(detalle => detalle.id_producto == producto.ID);

            PopUpAddProduct addProduct = new PopUpAddProduct(producto.nombre, producto.stock, producto.venderSinStock,
                   producto.ID, producto.esFavorito, producto.id_sucursal);

            // Only the No answer is handled here. It closes the popup and releases App.isPageOpen.
            addProduct.Evento += delegate (PopUpAddProduct.Event ev) {
                if (ev == PopUpAddProduct.Event.No) {
                    PopupNavigation.Instance.RemovePageAsync(addProduct);
                    App.isPageOpen = false;
                }
            };

            // Runs when the popup submits a comment and quantity; a false resultSended makes it do
            // nothing. With 3 already in the cart and stock 6, asking for 3 passes (3 + 3 > 6 is
            // false), but asking for 4 shows the warning and closes the popup.
            addProduct.insertComentario += async delegate (string comentario, int cantidad, bool resultSended, bool isFavorite) {
                if (!resultSended) {
                    return;
                }
                resultSended = false;

                producto.comentario = comentario;
                producto.esFavorito = isFavorite;

                //Si no hay ningún producto con la cantidad solicitada (del negocio).
                if (!producto.venderSinStock && existProduct != null) {
                    if (existProduct.producto.cantidad + cantidad > producto.stock) {
                        AlertDialog alert = new AlertDialog("La cantidad deseada es mayor a la cantidad disponible por el negocio para este producto", Velnobex.Views.Popups.Type.Warning, false);
                        PopupNavigation.Instance.PushAsync(alert);
                        PopupNavigation.Instance.RemovePageAsync(addProduct);
                        App.isPageOpen = false;
                        return;
                    }
                }

                await AddProduct(carrito, producto, cantidad);

                App.isPageOpen = false;

                PopupNavigation.Instance.RemovePageAsync(addProduct);
            };

            // Keeps the list item's favorite state in step while the popup is still open.
            addProduct.UpdateProductFavorite += delegate (bool IsFavorite) {
                //Actualizar estado de favorito
                producto.esFavorito = IsFavorite;
            };

            await PopupNavigation.Instance.PushAsync(addProduct);
            // On every close, whether added, cancelled or rejected, the guards are released. The
            // server is then asked again whether the product is available, and action and
            // sinExistencias are updated. On a failed request both stay as they were, and the
            // totals event is raised either way.
            addProduct.Disappearing += async (sender, e) => {
                App.isPageOpen = false;
                ViewDetailProducto = false;

                var transaction = await Controller.InformacionController.GetDispProduct(producto.ID, producto.id_sucursal);
                if (transaction.IsSuccess()) {
                    if (transaction.Result.Result) {
                        producto.action = true;
                        producto.sinExistencias = false;
                    } else {
                        producto.action = false;
                        producto.sinExistencias = true;
                    }
                }

                UpdateTotalsEvent?.Invoke();
            };
        }

        /// <summary>
        /// Turns the search item into a cart Producto. _ID gets a new GUID string and IDServer
        /// keeps the server id. Only when AgregarItem reports success with SUCCESS are the totals
        /// refreshed, the branch coupon record ensured and the success alert shown. The other
        /// outcomes are only written to the console or logged.
        /// </summary>
        private async Task AddProduct(Carrito carrito, SucursalProducto _producto, int cantidad) {
            try {
                string NextId = Guid.NewGuid().ToString();

                Producto producto = new Producto {
                    _ID = NextId,
                    IDServer = _producto.ID,
                    idProducto = _producto.idProducto,
                    id_sucursal = _producto.id_sucursal,
                    nombre = _producto.nombre,
                    descripcion = _producto.descripcion,
                    id_categoria = _producto.id_categoria,
                    precio = _producto.precio,
                    stock = _producto.stock,
                    calificacion = _producto.calificacion,
                    foto = _producto.foto,
                    id_socio = _producto.id_socio,
                    comentario = _producto.comentario,
                    cantidad = cantidad
                };

                bool success = false;
                string message = "";
                CarritoHelper.STATUS_CODE statusCode = CarritoHelper.STATUS_CODE.ERROR;
                (success, message, statusCode) = await CarritoHelper.AgregarItem(producto);

                if (success && statusCode == CarritoHelper.STATUS_CODE.SUCCESS) {
                    UpdateTotalsEvent?.Invoke();
                    SaveCarritoSucursal(carrito, producto);
                    CarritoButtonData data = new CarritoButtonData();
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Producto agregado correctamente", Velnobex.Views.Popups.Type.Success, false));
                } else if (!success && statusCode == CarritoHelper.STATUS_CODE.EXCEPTION) {
                    Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN: " + message);
                } else if (success && statusCode == CarritoHelper.STATUS_CODE.ERROR) {
                    Console.WriteLine("OCURRIO UN ERROR CON EL PROCESO DE ARMADO DEL CARRITO Y/O PRODUCTOS: " + message);
                }
            } catch (Exception ex) {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "AddProduct"));
            }
        }

        //Trigger
        public event BusinessDetailPage.UpdateTotals UpdateTotalsEvent;

        /// <summary>
        /// Keeps one local CuponCarrito record per branch. A record is inserted only when none
        /// exists for producto.id_sucursal, and an existing record is left as is even if its
        /// id_carrito differs. A null cart stores id_carrito 0.
        /// </summary>
        private void SaveCarritoSucursal(Carrito carrito, Producto producto) {
            CuponCarrito cuponCarritoForSave = new CuponCarrito {
                id_carrito = carrito?.ID ?? 0,
                id_sucursal = producto.id_sucursal,
            };

            var cuponCarrito = CuponCarritoDAO.Instance.Collection.FindOne(x => x.id_sucursal == producto.id_sucursal);

            if (cuponCarrito == null) {
                CuponCarritoDAO.Instance.Collection.Insert(cuponCarritoForSave);
            }
        }

        #region Buscador

        /// <summary>
        /// Runs on every keystroke and filters the view model's full ProductosSucursal list locally
        /// with a lowercase substring match. For example, the filter "Pan" matches "Empanada".
        /// Matches are ordered by disponible, highest first. If ProductosSucursal is null, the
        /// Count access throws and the empty catch leaves the previous results as they were.
        /// </summary>
        private void SearchProducts() {
            try {
                if (string.IsNullOrEmpty(vm.FilterProduct)) {
                    vm.ShowListProducts = false;
                    return;
                } else {
                    List<SucursalProducto> listProducts = new List<SucursalProducto>();

                    listProducts = vm.ProductosSucursal?.FindAll(producto => {
                        return producto.nombre.ToLower().Contains(vm.FilterProduct.ToLower());
                    });

                    if (listProducts.Count > 0) {
                        listProducts = listProducts.OrderByDescending(pro => pro.disponible).ToList();
                        // Both vm.Productos and ItemsSource are set to null first, so the list
                        // refreshes even when a list is assigned over an earlier one.
                        vm.Productos = null;
                        vm.Productos = listProducts;

                        lstPro.ItemsSource = null;
                        lstPro.ItemsSource = vm.Productos;

                        vm.ShowListProducts = true;
                    } else {
                        vm.ShowListProducts = false;
                    }
                }
            } catch (Exception) { }
        }

        #endregion Buscador

        #region Eventos - navegaciones

        /// <summary>
        /// OpenSucursal is cleared before the first await, so a second tap during the network calls
        /// returns at once. It is restored on every path that gets past that check.
        /// </summary>
        private async void ViewSucursal(object obj) {
            PopupPage laoder = Methods.Loader();

            try {
                if (!OpenSucursal) {
                    return;
                }

                OpenSucursal = false;

                SucursalSearchResponse sucursal = obj as SucursalSearchResponse;

                if (sucursal == null) {
                    OpenSucursal = true;
                    return;
                }

                SucursalClienteLogIn sucursalLogin = new SucursalClienteLogIn {
                    ID = sucursal.ID,
                    id_socio = sucursal.id_socio,
                    sucursal = sucursal.sucursal,
                    telefono = sucursal.telefono,
                    foto = sucursal.foto
                };

                // Removes the API base URL and slash from the photo, leaving the relative path
                // that SucursalClienteLogIn stores.
                sucursalLogin.foto = sucursal.foto.Replace(Velnobex.Services.APIService.URL + "/", string.Empty);

                await PopupNavigation.Instance.PushAsync(laoder);

                var info = await Controller.InformacionController.GetSucursalInfo(sucursal.id_socio, sucursal.ID);

                if (info.IsSuccess()) {
                    sucursalLogin.Productos = info.Result.Productos;
                }

                // Branches with the menu flag always go to the digital menu, even if the info call
                // failed. If the menu request fails nothing is shown, and a menu without MenuInfo
                // shows an error. Otherwise a failed info call shows a warning, and a successful
                // one pushes NegocioPage on the normal navigation stack and closes this popup.
                if (sucursal.menu) {
                    //abrir el menú digital
                    var transMenu = await Controller.InformacionController.GetMenu(sucursal.codigoVinculacion);

                    if (transMenu.IsSuccess() && transMenu.Result.IsSuccess()) {
                        if (transMenu.Result.Result.MenuInfo != null) {
                            Device.BeginInvokeOnMainThread(async () => {
                                await PopupNavigation.Instance.PushAsync(new BusinessMenu(transMenu.Result.Result));
                            });
                        } else {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("La sucursal seleccionada no cuenta con menú digital ni productos disponibles", Velnobex.Views.Popups.Type.Error, false));
                        }
                    }
                } else if (!info.IsSuccess()) {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error en el servidor, intenta nuevamente", Velnobex.Views.Popups.Type.Warning, false));
                } else {
                    NegocioPage business = new NegocioPage(info.Result, sucursal.distancia);
                    await Navigation.PushAsync(business);
                    await PopupNavigation.Instance.RemovePageAsync(this);
                }
                await PopupNavigation.Instance.RemovePageAsync(laoder);
            } catch (Exception ex) {
                // The exception may come before the loader was pushed or after it was removed, so
                // it is removed only if it is still on the popup stack.
                if (PopupNavigation.Instance.PopupStack.Contains(laoder)) {
                    await PopupNavigation.Instance.RemovePageAsync(laoder);
                }
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "SearchPage.xaml.cs", "ViewSucursal"));
            }
            OpenSucursal = true;
        }

        /// <summary>
        /// Shows the weekly schedule only when the branch has at least one entry and no
        /// HorarioSucursal popup is already on the stack. OpenShowSchedule is cleared for the whole
        /// run, which also blocks Sucursal_SelectionChanged.
        /// </summary>
        private async void ShowSchedule(object obj) {
            try {
                if (!OpenShowSchedule) {
                    return;
                }

                OpenShowSchedule = false;

                SucursalSearchResponse sucursal = obj as SucursalSearchResponse;

                if (sucursal == null) {
                    OpenShowSchedule = true;
                    return;
                }

                if (sucursal.HorarioSemanal != null && sucursal.HorarioSemanal.Count > 0) {
                    if (PopupNavigation.Instance.PopupStack.FirstOrDefault(x => x.GetType() == typeof(HorarioSucursal)) != null) {
                        OpenShowSchedule = true;
                        return;
                    }

                    await PopupNavigation.Instance.PushAsync(new HorarioSucursal(sucursal));
                }
            } catch (Exception) { }
            OpenShowSchedule = true;
        }

        /// <summary>
        /// Opens the platform maps app at the branch coordinates in driving mode through
        /// Xamarin.Essentials Map.OpenAsync. OpenGoogleMaps blocks a second launch until the call
        /// returns or fails.
        /// </summary>
        private async void OpenGoogleMapsLocation(object obj) {
            try {
                if (!OpenGoogleMaps) {
                    return;
                }

                OpenGoogleMaps = false;

                SucursalSearchResponse sucursal = obj as SucursalSearchResponse;

                if (sucursal == null) {
                    OpenGoogleMaps = true;
                    return;
                }

                Location location = new Location((double)sucursal.latitud, (double)sucursal.longitud);
                MapLaunchOptions options = new MapLaunchOptions { Name = "Maps", NavigationMode = Xamarin.Essentials.NavigationMode.Driving };

                await Map.OpenAsync(location, options);
            } catch (Exception ex) {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessTurnsPage.xaml.cs", "OpenGoogleMapsLocation"));
            }
            OpenGoogleMaps = true;
        }

        #endregion Eventos - navegaciones

        /// <summary>
        /// Clearing the entry also raises TextChanged, which runs SearchProducts with an empty
        /// filter and hides the results list.
        /// </summary>
        private void CleanFilter_Tapped(object sender, EventArgs e) {
            entryProduct.Text = string.Empty;
            vm.FilterProduct = string.Empty;
        }

        /// <summary>
        /// On iOS only, when the entry loses focus, the frame is expanded again if results are
        /// present.
        /// </summary>
        private void entryProduct_Unfocused(object sender, FocusEventArgs e) {
            if (Device.RuntimePlatform == Device.iOS) {
                if (vm.Productos.Count > 0) {
                    frmSearch.VerticalOptions = LayoutOptions.FillAndExpand;
                }
            }
        }

        /// <summary>
        /// AddProduct here is the object overload, which is async void. So IsSelectedItem is reset
        /// as soon as that call reaches its first await, and later taps are held back by
        /// App.isPageOpen instead.
        /// </summary>
        private void Product_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (IsSelectedItem) return;
            if (lstPro.SelectedItem == null)
                return;

            IsSelectedItem = true;

            SucursalProducto producto = lstPro.SelectedItem as SucursalProducto;
            AddProduct(producto);

            lstPro.SelectedItem = null;

            IsSelectedItem = false;
        }

        /// <summary>
        /// Selections made while ShowSchedule is running are ignored, so a schedule tap inside a
        /// row does not also open the business.
        /// </summary>
        private void Sucursal_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (!OpenShowSchedule)
                return;

            if (IsSelectedItem) return;
            if (lstSuc.SelectedItem == null)
                return;

            IsSelectedItem = true;

            SucursalSearchResponse suc = lstSuc.SelectedItem as SucursalSearchResponse;
            ViewSucursal(suc);

            lstSuc.SelectedItem = null;

            IsSelectedItem = false;
        }

        /// <summary>
        /// Right-swipe close, only on iOS.
        /// </summary>
        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e) {
            if (e.Direction == SwipeDirection.Right && Device.RuntimePlatform == Device.iOS) {
                PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        /// <summary>
        /// Runs the view model's server search for the current mode and ignores an empty filter. On
        /// iOS the frame is expanded afterwards so the results have room.
        /// </summary>
        private void search_SearchButtonPressed(object sender, EventArgs e) {
            if (Productos == null) {
                if (string.IsNullOrEmpty(vm.FilterSucursal))
                    return;
                vm.SearchSucursalsCommand.Execute(null);
            } else {
                if (string.IsNullOrEmpty(vm.FilterProduct))
                    return;
                vm.SearchProductsCommand.Execute(null);
            }

            if (Device.RuntimePlatform == Device.iOS) {
                frmSearch.VerticalOptions = LayoutOptions.FillAndExpand;
            }
        }

        private void Close(object sender, EventArgs e) {
            PopupNavigation.Instance.RemovePageAsync(this);
        }

        /// <summary>
        /// Product filtering is local and runs on each change. The business search runs only from
        /// the search button.
        /// </summary>
        private void entryProduct_TextChanged(object sender, TextChangedEventArgs e) {
            SearchProducts();
        }

        #region Page Properties thread

        /// <summary>
        /// One guard per row command. Each handler checks and clears its flag before its first
        /// await and sets it back when done, so taps made during the awaited work are dropped.
        /// </summary>
        public bool OpenSucursal = true, OpenShowSchedule = true, OpenGoogleMaps = true;

        #endregion Page Properties thread

        #region Events


        #endregion Events
    }
}
