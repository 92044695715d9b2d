/*
 * Shows one branch's product list and keeps a sticky category segment in step with scrolling. It
 * also opens popups for the cart, combo and discount details, product details and adding a
 * product. Both constructors build the view model, create the four commands and hook the list and
 * segment events, so XAML bindings can use this page's commands. The scroll handler records the
 * scroll direction, which the item-appearing handler later reads to choose the highlighted group.
 * Selecting a combo runs GetCombo, then GetComboSelected, then AddCombo or AddDescuento, and each
 * ends by refreshing product values. Flags such as App.isPageOpen, OpcSi, ViewDetailProducto,
 * favoriteAction and Carritopage block repeated taps while a popup or request is in progress.
 */
using FFImageLoading;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Models;
using Velnobex.ViewModels;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Type = Velnobex.Views.Popups.Type;

namespace Velnobex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusinessDetailPage2 : ContentPage
    {
        /// <summary>
        /// Signed difference between the last two distinct ScrollY readings: positive while ScrollY
        /// grows, negative while it shrinks. It keeps its old sign when an event reports no
        /// movement.
        /// </summary>
        private double scrollDirection;
        /// <summary>
        /// ScrollY from the previous Scrolled event, used to compute scrollDirection.
        /// </summary>
        private double lastScrollValue;

        /// <summary>
        /// True only while the cart popup is being pushed, so a second tap during the push is
        /// ignored.
        /// </summary>
        private bool Carritopage = false;
        private SucursalProductListVM vm;
        private SucursalClienteLogIn sucursal;

        private ICommand addProductCommand;
        private ICommand getComboCommand;
        private ICommand shoppingCar;
        private ICommand favoriteCommand;

        private ConfirmDialog confirm;
        private ConfirmDialog confirmCombo;
        SucursalProducto producto;

        SucursalCombos combo;

        PopUpAddProduct addProduct;
        List<SucursalProducto> productos = new List<SucursalProducto>();

        /// <summary>
        /// Cleared while a combo popup is opening and set again 300 ms later in GetCombo, which
        /// debounces rapid taps.
        /// </summary>
        private bool comboCommandEnabled = true;
        /// <summary>
        /// Each command setter returns early when given the same instance; otherwise it stores the
        /// value and raises OnPropertyChanged so XAML bindings pick up the new command.
        /// </summary>
        public ICommand AddProductCommand
        {
            get => addProductCommand;
            set
            {
                if (Equals(addProductCommand, value)) return;
                addProductCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand GetComboCommand
        {
            get => getComboCommand;
            set
            {
                if (Equals(getComboCommand, value)) return;
                getComboCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ShoppingCar
        {
            get => shoppingCar;
            set
            {
                if (Equals(shoppingCar, value)) return;
                shoppingCar = value;
                OnPropertyChanged();
            }
        }

        public ICommand FavoriteCommand
        {
            get => favoriteCommand;
            set
            {
                if (Equals(favoriteCommand, value)) return;
                favoriteCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True while the "Si" answer of the combo popup is being processed, so a second "Si"
        /// cannot add the same combo twice.
        /// </summary>
        private bool OpcSi = false;

        /// <summary>
        /// Set while a product detail popup is open; ShowDetailPageComplementos returns at once
        /// while it is true.
        /// </summary>
        private bool ViewDetailProducto = false;
        private bool FullScreen = false;

        /// <summary>
        /// Shared by the add and delete favorite methods, so only one favorite request runs at a
        /// time.
        /// </summary>
        private bool favoriteAction = false;
        /// <summary>
        /// Branch photo copied from the constructor argument into each ProductoDetalle shown.
        /// </summary>
        private string FotoSucursal;

        /// <summary>
        /// The branch is stored before InitializeComponent, and the events are hooked afterwards
        /// because listMain, segment2 and the other named XAML elements are assigned during
        /// InitializeComponent.
        /// </summary>
        public BusinessDetailPage2(SucursalClienteLogIn sucursal)
        {
            this.sucursal = sucursal;
            InitializeComponent();
            BindingContext = vm = new SucursalProductListVM(sucursal);

            AddProductCommand = new Command(AddProducto);
            GetComboCommand = new Command(GetCombo);
            ShoppingCar = new Command(OpenShoppingCar);
            FavoriteCommand = new Command(AddDeleteFavorite);
            FotoSucursal = sucursal.foto;

            listMain.Scrolled += ScrollParallax_Scrolled;
            listMain.ItemSelected += ListMain_ItemSelected;

            listMain.ItemAppearing += ListMain_ItemAppearing1;
            segment2.SelectedItemChanged += segment_SelectedItemChangedInfoBar;
        }

        /// <summary>
        /// Builds a SucursalClienteLogIn from the five fields of SucursalInfo that this page uses,
        /// then passes both objects to the view model. The rest of the setup is the same as in the
        /// other constructor.
        /// </summary>
        public BusinessDetailPage2(SucursalInfo sucursal)
        {
            this.sucursal = new SucursalClienteLogIn()
            {
                ID = sucursal.ID,
                id_socio = sucursal.id_socio,
                sucursal = sucursal.sucursal,
                foto = sucursal.foto,
                telefono = sucursal.telefono
            };

            InitializeComponent();
            BindingContext = vm = new SucursalProductListVM(this.sucursal, sucursal);

            AddProductCommand = new Command(AddProducto);
            GetComboCommand = new Command(GetCombo);
            ShoppingCar = new Command(OpenShoppingCar);
            FavoriteCommand = new Command(AddDeleteFavorite);
            FotoSucursal = sucursal.foto;

            listMain.Scrolled += ScrollParallax_Scrolled;
            listMain.ItemSelected += ListMain_ItemSelected;

            listMain.ItemAppearing += ListMain_ItemAppearing1;
            segment2.SelectedItemChanged += segment_SelectedItemChangedInfoBar;
        }

        private int lastItemIndex;

        /// <summary>
        /// Runs only for group header items (LstProductsGroups). It clears IsSelected on every
        /// group and points segment2 at the group whose ID matches the header that appeared.
        /// </summary>
        private void ListMain_ItemAppearing1(object sender, ItemVisibilityEventArgs e)
        {
            if (e.Item.GetType() == typeof(LstProductsGroups))
            {
                LstProductsGroups ObjVisible = (LstProductsGroups)e.Item;

                // The handler is detached while ItemSelected is set from code, so this selection
                // does not run segment_SelectedItemChangedInfoBar. It is attached again at the
                // end.
                segment2.SelectedItemChanged -= segment_SelectedItemChangedInfoBar;
                vm.Groups.ForEach(x => x.IsSelected = false);
                var currentGroup = vm.Groups.FirstOrDefault(x => x.ID == ObjVisible.ID);
                var indexOfCurrentGroup = vm.Groups.IndexOf(currentGroup);
                // When scrolling up or not moving, the segment selects the group before the
                // appearing header. Example: scrolling up, the header at index 2 appears and index
                // 1 is selected. Index 0 stays 0. An unmatched ID gives null and an index of -1,
                // so null is assigned.
                if (scrollDirection <= 0 && indexOfCurrentGroup > 0)
                {
                    currentGroup = vm.Groups[indexOfCurrentGroup - 1];
                }

                segment2.ItemSelected = currentGroup;
                segment2.SelectedItemChanged += segment_SelectedItemChangedInfoBar;
            }
        }

        private void ListMain_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

        private void ListMain_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
        }

        /// <summary>
        /// Updates the direction first, ignoring zero deltas, then toggles the info bar: it expands
        /// at ScrollY 400 or more and collapses below that. Example: a move from 410 to 380
        /// collapses the bar and resets the selection.
        /// </summary>
        private void ScrollParallax_Scrolled(object sender, ScrolledEventArgs e)
        {
            scrollDirection = (e.ScrollY - lastScrollValue) != 0 ? e.ScrollY - lastScrollValue : scrollDirection;

            lastScrollValue = e.ScrollY;
            if (e.ScrollY >= 400)
            {
                if (!expanderInfoBar.IsExpanded)
                {
                    expanderInfoBar.IsExpanded = true;
                }
            }
            else
            {
                // Returns early when the bar is already collapsed, so the reset below runs once
                // per crossing below 400 rather than on every scroll event.
                if (!expanderInfoBar.IsExpanded) return;
                expanderInfoBar.IsExpanded = false;
                segment.SelectedItemChanged -= segment_SelectedItemChangedInfoBar;
                // On collapse, the first group becomes the only selected one. With no groups
                // nothing is selected, but the handler is still attached again.
                var firstCategoria = vm.Groups.FirstOrDefault();
                if (firstCategoria != null)
                {
                    vm.Groups.ForEach(x => x.IsSelected = false);
                    firstCategoria.IsSelected = true;
                    segment.ItemSelected = firstCategoria;
                }
                segment.SelectedItemChanged += segment_SelectedItemChangedInfoBar;
            }
        }

        private void AddDeleteFavorite(object obj)
        {
        }

        /// <summary>
        /// Sends the current user, product and branch to CoreController.AddToFavorites. On success,
        /// the matching entry in productos is marked as a favorite and its icon is changed on the
        /// main thread. The request failing shows an error alert.
        /// </summary>
        private async void AddProductFavorito(SucursalProducto producto)
        {
            if (!favoriteAction)
            {
                favoriteAction = true;
                Methods.Loader();
                var trans = await CoreController.AddToFavorites(new ProductoFavorito()
                {
                    id_cliente = AppEnvironment.MiUsuario.id_usuario,
                    id_producto = producto.ID,
                    id_sucursal = producto.id_sucursal
                });
                if (trans.IsSuccess())
                {
                    // A status code of 1505 shows a warning alert instead of changing the local
                    // product.
                    if (trans.Result.StatusCode == 1505)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Este producto ya es tu favorito", Type.Warning, false), true);
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            var select = productos.Find(x => x.ID == producto.ID);
                            select.esFavorito = true;
                            select.iconFavorito = select.esFavorito == true ? "resource://Velnobex.Svg.icon_fav.svg" : "resource://Velnobex.Svg.icon_no_fav.svg";
                        });
                    }
                }
                else
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error, Inténtelo de nuevo", Type.Error, false), true);
                // Released after the request and its alert, so another favorite action can start.
                favoriteAction = false;
            }
        }

        /// <summary>
        /// Counterpart of AddProductFavorito: calls CoreController.EliminarFavorite with the
        /// product and user IDs, then clears esFavorito on the matching local product and switches
        /// its icon. This path shows no loader and checks no status code.
        /// </summary>
        private async void DeleteProductFavorito(SucursalProducto producto)
        {
            if (!favoriteAction)
            {
                favoriteAction = true;
                var trans = await CoreController.EliminarFavorite(producto.ID, AppEnvironment.MiUsuario.id_usuario);
                if (trans.IsSuccess())
                {
                    var select = productos.Find(x => x.ID == producto.ID);
                    select.esFavorito = false;
                    select.iconFavorito = select.esFavorito == true ? "resource://Velnobex.Svg.icon_fav.svg" : "resource://Velnobex.Svg.icon_no_fav.svg";
                }
                else
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error, Inténtelo de nuevo", Type.Error, false), true);
                favoriteAction = false;
            }
        }


        /// <summary>
        /// Pushes a new ShoppingCarV2 popup. Its Disappearing event re-runs SetProductsValue so
        /// this page reflects any cart changes made there. Exceptions are sent to the error log
        /// rather than thrown.
        /// </summary>
        private async void OpenShoppingCar(object obj)
        {
            try
            {
                if (Carritopage == false)
                {
                    Carritopage = true;

                    var shoppingCarPage = new ShoppingCarV2();
                    await PopupNavigation.Instance.PushAsync(shoppingCarPage, true);
                    shoppingCarPage.Disappearing += ShoppingCarPage_Disappearing;

                    Carritopage = false;
                }                
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "OpenShoppingCar"));
            }
        }

        private void ShoppingCarPage_Disappearing(object sender, EventArgs e)
        {
            SetProductsValue();
        }

        /// <summary>
        /// The command parameter is taken as a SucursalCombos, and unavailable combos are ignored.
        /// App.isPageOpen is an app-wide flag that stops another page from opening while this popup
        /// is up.
        /// </summary>
        private async void GetCombo(object obj)
        {
            combo = obj as SucursalCombos;
            if (!combo.IsAvailable)
                return;
            try
            {
                if (!App.isPageOpen)
                {
                    App.isPageOpen = true;

                    if (!comboCommandEnabled) return;
                    comboCommandEnabled = false;
                    PopUpDetailsCombo popUPCombo = new PopUpDetailsCombo(sucursal.ID, combo.ID, combo.IsDescuento);
                    // The popup is pushed without awaiting it, so the Confirm handler is attached
                    // right after the push starts.
                    _ = Navigation.PushPopupAsync(popUPCombo);
                    popUPCombo.Confirm += async (evento) =>
                    {
                        switch (evento)
                        {
                            // "No" closes the popup and frees App.isPageOpen for other pages.
                            case PopUpDetailsCombo.Evento.No:
                                await PopupNavigation.Instance.RemovePageAsync(popUPCombo, true);
                                App.isPageOpen = false;
                                break;
                            // "Si" adds the combo or discount through GetComboSelected and closes
                            // the popup. It then shows the returned message as a success or error
                            // alert, depending on the returned flag, and releases both guards.
                            case PopUpDetailsCombo.Evento.Si:
                                if (!OpcSi)
                                {
                                    OpcSi = true;
                                    var (added, msg) = await GetComboSelected(combo);
                                    _ = PopupNavigation.Instance.RemovePageAsync(popUPCombo, true);
                                    await PopupNavigation.Instance.PushAsync(new AlertDialog(msg, added ? Type.Success : Type.Error, false), true);
                                    App.isPageOpen = false;
                                    OpcSi = false;
                                }
                                break;
                        }
                    };
                    // Keeps comboCommandEnabled false for 300 ms after the popup opens, so quick
                    // repeated taps are dropped.
                    await Task.Delay(300);
                    comboCommandEnabled = true;
                }

            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "GetCombo"));
            }
        }

        /// <summary>
        /// Shows a loader popup while it works. IsCombo is checked first, so an item with both
        /// flags set goes to AddCombo. An item with neither flag returns (false, "").
        /// </summary>
        private async Task<(bool added, string msg)> GetComboSelected(SucursalCombos combo)
        {
            try
            {
                var added = false;
                var msg = "";
                var loader = Methods.Loader();
                await PopupNavigation.Instance.PushAsync(loader, true);

                if (combo.IsCombo)
                {
                    (added, msg) = await AddCombo(combo);
                }
                else if (combo.IsDescuento)
                {
                    (added, msg) = await AddDescuento(combo);
                }

                _ = PopupNavigation.Instance.RemovePageAsync(loader, true);
                return (added, msg);
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "GetComboSelected"));
            }
            // Reached only after an exception was logged; it reports failure with an empty
            // message.
            return (false, string.Empty);
        }

        /// <summary>
        /// Fetches the current combo from the server. A combo with activo false is refused. A combo
        /// not yet in the local cart collection is inserted; otherwise its quantity goes up by one.
        /// </summary>
        private async Task<(bool added, string msg)> AddCombo(SucursalCombos combo)
        {
            try
            {
                var transCombo = await InformacionController.GetCombo(sucursal.ID, combo.ID);
                if (transCombo.IsSuccess())
                {
                    if (transCombo.Result?.activo == false)
                    {
                        return (false, "El combo ya no esta disponible");
                    }
                    var productoShoppingCar = ComboShoppingCarDAO.Instance.Collection.FindOne(x => x.ID == transCombo.Result.ID);
                    if (productoShoppingCar == null)
                        ComboShoppingCarDAO.Instance.Collection.Insert(new ComboShoppingCar(transCombo.Result));
                    else
                    {
                        // A null stock means no limit. Example: stock 3 with Cantidad 3 is
                        // refused, while Cantidad 2 becomes 3 and is saved.
                        if (transCombo.Result.stock != null && transCombo.Result.stock <= productoShoppingCar.Cantidad)
                        {
                            return (false, "Sin más productos en existencia");
                        }
                        productoShoppingCar.Cantidad += 1;
                        ComboShoppingCarDAO.Instance.Collection.Update(productoShoppingCar);
                    }

                    // Refreshes product values so the page shows the new cart contents before the
                    // success message is returned.
                    SetProductsValue();
                }
                else
                {
                    return (false, "Ocurrió un problema con el servidor");
                }

                return (true, "Combo añadido al carrito");
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "AddCombo"));
            }
            return (false, "Ocurrió un problema con la operación");
        }

        /// <summary>
        /// Same flow as AddCombo, but it fetches through InformacionController.GetDescuento and
        /// stores the item in DescuentoShoppingCarDAO with its own messages.
        /// </summary>
        private async Task<(bool added, string msg)> AddDescuento(SucursalCombos combo)
        {
            try
            {
                var transCombo = await InformacionController.GetDescuento(sucursal.ID, combo.ID);
                if (transCombo.IsSuccess())
                {
                    if (transCombo.Result?.activo == false)
                    {
                        return (false, "El descuento ya no esta disponible");
                    }
                    var productoShoppingCar = DescuentoShoppingCarDAO.Instance.Collection.FindOne(x => x.ID == transCombo.Result.ID);
                    if (productoShoppingCar == null)
                        DescuentoShoppingCarDAO.Instance.Collection.Insert(new DescuentoShoppingCar(transCombo.Result));
                    else
                    {
                        if (transCombo.Result.stock != null && transCombo.Result.stock <= productoShoppingCar.Cantidad)
                        {
                            return (false, "Sin más productos en existencia");
                        }
                        productoShoppingCar.Cantidad += 1;
                        DescuentoShoppingCarDAO.Instance.Collection.Update(productoShoppingCar);
                    }

                    SetProductsValue();
                }
                else
                {
                    return (false, "Ocurrió un problema con el servidor");
                }

                return (true, "Descuento añadido al carrito");
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "AddDescuento"));
            }
            return (false, "Ocurrió un problema con la operación");
        }

        private async void AddProducto(object obj)
        {
        }

        /// <summary>
        /// Copies the product's fields and the branch photo into a new ProductoDetalle and opens
        /// ProductDetailPage as a popup. Returns at once if a detail popup is already open.
        /// </summary>
        private async void ShowDetailPageComplementos(SucursalProducto producto, List<ProductoComplementos> listComplementos)
        {
            try
            {
                if (ViewDetailProducto)
                    return;
                ViewDetailProducto = true;

                List<ProductoComplementos> aux = new List<ProductoComplementos>();
                ProductoDetalle currentProducto = new ProductoDetalle();

                currentProducto.Calificacion = producto.calificacion;
                currentProducto.DescripcionProducto = producto.descripcion;
                currentProducto.Precio = producto.precio;
                currentProducto.NameProducto = producto.nombre;
                currentProducto.Foto = producto.foto;
                currentProducto.Stock = producto.stock;
                currentProducto.esFavorito = producto.esFavorito;
                currentProducto.FotoSucursal = FotoSucursal;
                currentProducto.id_producto = producto.ID;
                currentProducto.id_sucursal = producto.id_sucursal;
                currentProducto.VenderSinStock = producto.venderSinStock;
                currentProducto.id_socio = producto.id_socio;
                // The complements are copied into a new list, so the detail object does not share
                // the caller's list instance.
                aux.AddRange(listComplementos);
                currentProducto.complementosProductos = aux;

                var pageDetail = new ProductDetailPage(currentProducto, false, false, 0);
                await PopupNavigation.Instance.PushAsync(pageDetail, true);
                // When the detail popup closes, it refreshes product values and clears
                // App.isPageOpen and ViewDetailProducto, so another product can be opened.
                pageDetail.Disappearing += (sender, e) =>
                {
                    SetProductsValue();
                    App.isPageOpen = false;
                    ViewDetailProducto = false;
                    return;
                };
            }
            catch (Exception ex)
            {
                // On any error, every guard flag and the list selection are reset, so the user can
                // tap again, and then the error is logged.
                OpcSi = false;
                ViewDetailProducto = false;
                listMain.SelectedItem = null;
                App.isPageOpen = false;

                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "DetalleProducto"));
            }
        }

        /// <summary>
        /// Uses iD when no product object is given, otherwise the product's ID, for the local
        /// ProductoDAO lookup. Then it opens PopUpAddProduct for the branch.
        /// </summary>
        private async Task ShowPopUpComentario(string nombre, int stock, bool venderSinStock, int iD, SucursalProducto producto)
        {
            var idProduct = producto == null ? iD : producto.ID;
            var prod = ProductoDAO.Instance.Collection.FindOne(x => x.IDServer == idProduct);

            addProduct = new PopUpAddProduct(nombre, stock, venderSinStock, iD, false, sucursal.ID);
            await PopupNavigation.Instance.PushAsync(addProduct, true);
            addProduct.Evento += (ev) =>
            {
                // Only the "No" event is handled here: it closes the popup and frees
                // App.isPageOpen.
                if (ev == PopUpAddProduct.Event.No)
                {
                    PopupNavigation.Instance.RemovePageAsync(addProduct, true);
                    App.isPageOpen = false;
                    return;
                }
            };
            // Any way the popup closes ends in AddProduct_Disappearing, which clears
            // App.isPageOpen.
            addProduct.Disappearing += AddProduct_Disappearing;
        }

        private void AddProduct_Disappearing(object sender, EventArgs e)
        {
            App.isPageOpen = false;
        }

        private async void clicked_ShoppingCar(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Builds a popup animation that scales from 1.2 and slides in from the bottom and out to
        /// the bottom over 600 ms each way. It uses spring easing and leaves the background
        /// unanimated.
        /// </summary>
        Rg.Plugins.Popup.Interfaces.Animations.IPopupAnimation scaleAnimationBottom()
        {
            var animation = new Rg.Plugins.Popup.Animations.ScaleAnimation
            {
                PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                ScaleIn = 1.2,
                ScaleOut = 1.2,
                DurationIn = 600,
                DurationOut = 600,
                EasingIn = Easing.SpringIn,
                EasingOut = Easing.SpringOut,
                HasBackgroundAnimation = false
            };
            return animation;
        }
    }
}
