/*
 * Shows the user's favorite products in a popup and lets them add a favorite to the cart, remove
 * it, or open the cart. Adding a product goes through AddProducto: it checks stock against the
 * local product store and then the server cart, fetches the product's complements, and opens
 * either the quantity popup (ShowPopUpComentario → AddProduct → SaveCarritoSucursal) or the detail
 * page (ShowDetailPageComplementos). Removing goes from OnDelete through ConfirmDelete_Confirm to
 * DeleteFavorite. The producto field holds the favorite being acted on and is read later by popup
 * callbacks. Boolean fields and App.isPageOpen ignore repeated taps while a flow is running, and
 * UpdateTotalsEvent is raised whenever cart totals may have changed.
 */
using Acr.UserDialogs;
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
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using Velnobex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyFavoritesPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Set only by the id_usuario constructor, so it stays 0 when the parameterless constructor
        /// is used; the retry button reloads favorites with it.
        /// </summary>
        private int id_cliente;
        /// <summary>
        /// Blocks a second cart-button tap while the cart or tutorial popup is being pushed.
        /// </summary>
        private bool Carritopage = false;
        private ICommand addProductCommand;
        private ICommand addProductoCommand;
        /// <summary>
        /// Raises OnPropertyChanged only when a different command instance is assigned, so bindings
        /// refresh only on real changes.
        /// </summary>
        public ICommand AddProductCommand { get => addProductCommand; set { if (Equals(addProductCommand, value)) { return; } addProductCommand = value; OnPropertyChanged("AddProductCommand"); } }
        public ICommand AddProductoCommand { get => addProductoCommand; set { if (Equals(addProductoCommand, value)) { return; } addProductoCommand = value; OnPropertyChanged("AddProductoCommand"); } }

        public delegate void UpdateTotals();
        /// <summary>
        /// Takes no arguments; this page raises it after a successful add, when the quantity or
        /// detail popup closes, when the cart closes, and on every OnAppearing.
        /// </summary>
        public event UpdateTotals UpdateTotalsEvent;
        ConfirmDialog confirm;
        ConfirmDialog confirmDelete;
        /// <summary>
        /// The favorite currently being added or deleted. Popup callbacks read this field when they
        /// fire, not when they are attached, so whichever item was set last is the one they act on.
        /// </summary>
        VProductoFavorito producto;
        PopUpAddProduct addProduct;
        MyFavoritesVM vm;
        private List<VProductoFavorito> favoritos;
        /// <summary>
        /// Takes the view model from the BindingContext set in XAML, loads the logged-in user's
        /// favorites and refreshes the cart badge.
        /// </summary>
        public MyFavoritesPage()
        {
            InitializeComponent();
            vm = BindingContext as MyFavoritesVM;
            vm.GetFavoirteProducts(AppEnvironment.MiUsuario.id_usuario);
            Listener_UpdateTotalsEvent();
        }

        /// <summary>
        /// Creates its own view model, wires the add command to AddProducto, sets the list's item
        /// template, then loads favorites and refreshes the cart badge.
        /// </summary>
        public MyFavoritesPage(int id_usuario)
        {
            InitializeComponent();
            // The chained assignment stores the id in id_cliente and passes the same value to the
            // view model.
            BindingContext = vm = new MyFavoritesVM(id_cliente = id_usuario);
            AddProductCommand = new Command(AddProducto);
            cvFavoritos.ItemTemplate = LoadDataTemplate();
            vm.GetFavoirteProducts(id_usuario);
            Listener_UpdateTotalsEvent();
        }

        /// <summary>
        /// Writes the cart item count and currency total into the shared cart button data. Because
        /// it is async void, the constructors continue without waiting. Example: 3 items totalling
        /// 125.5 give "3" and 125.5 formatted with the current culture's currency format. A failed
        /// lookup shows "0" and a zero currency value.
        /// </summary>
        async void Listener_UpdateTotalsEvent()
        {
            try
            {
                var (success, totalItems, total) = await Velnobex.Helpers.CarritoHelper.GetInfoGeneral();

                if (success)
                {
                    App.carritoButtonData.Cantidad = totalItems.ToString();
                    App.carritoButtonData.Total = total.ToString("C");
                }
                else
                {
                    App.carritoButtonData.Cantidad = "0";
                    App.carritoButtonData.Total = 0.ToString("C");
                }
            }
            catch (Exception ex)
            {
                // On an exception the badge keeps its previous values and only a log entry is
                // sent.
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "Listener_UpdateTotalsEvent"));
                return;
            }
        }

        /// <summary>
        /// Re-entry guard for AddProducto; taps that arrive while it is true do nothing.
        /// </summary>
        bool AddProductoo = false;

        /// <summary>
        /// Validates and routes one tapped favorite; obj is the VProductoFavorito bound to the
        /// tapped item. Every early exit clears AddProductoo so the next tap can proceed.
        /// </summary>
        async void AddProducto(object obj)
        {
            var loader = Methods.Loader();
            try
            {
                if (!AddProductoo)
                {
                    AddProductoo = true;
                    producto = obj as VProductoFavorito;

                    // The local product store holds quantities already added to the cart, matched
                    // by server id.
                    var localProduct = ProductoDAO.Instance.Collection.FindOne(x => x.IDServer == producto.id_producto);
                    // Example: stock 5 and 5 already in the local cart block the add, while 4 let
                    // it continue. Products sold without stock skip this check.
                    if (!producto.venderSinStock && localProduct != null && localProduct.cantidad >= producto.stock)
                    {
                        AddProductoo = false;
                        producto.action = false;
                        producto.sinExistencias = true;
                        // The loader has not been pushed yet, so this early exit has no loader to
                        // remove.
                        PopupNavigation.PushAsync(new AlertDialog("Sin más productos en existencia", Type.Warning, false));
                        return;
                    }

                    Velnobex.Models.Carrito.CarritoDetalle productCarrito = null;
                    await PopupNavigation.Instance.PushAsync(loader, true);
                    // The cart is fetched for the product's own branch.
                    var (success, carrito, statusCode) = await CarritoHelper.GetCarrito(producto.id_sucursal);

                    if (success && statusCode == CarritoHelper.STATUS_CODE.SUCCESS)
                    {
                        // productCarrito stays null when the cart or its details are missing, and
                        // the server-side stock check below is then skipped.
                        productCarrito = carrito?.carritoDetalle?.Find(prod => prod.id_producto == producto.id_producto);
                    }
                    else if (!success && statusCode == CarritoHelper.STATUS_CODE.ERROR)
                    {
                        Console.WriteLine("OCURRIO UN ERROR AL INTENTAR EJECUTAR LA PETICIÓN");
                        AddProductoo = false;
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                        return;
                    }
                    else if (!success && statusCode == CarritoHelper.STATUS_CODE.EMPTY)
                    {
                        Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN");
                        AddProductoo = false;
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                        return;
                    }

                    // Repeats the stock check against the quantity the server cart already holds,
                    // using the same >= rule as the local check.
                    if (!producto.venderSinStock && productCarrito != null && productCarrito.producto.cantidad >= producto.stock)
                    {
                        App.isPageOpen = false;
                        producto.action = false;
                        producto.sinExistencias = true;

                        AddProductoo = false;
                        AlertDialog dialog = new AlertDialog("Sin más productos en existencia", Type.Warning, false);
                        PopupNavigation.Instance.PushAsync(dialog);

                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                        return;
                    }
                    // With no complements the quantity/comment popup opens; with one or more, the
                    // product detail page opens instead.
                    Velnobex.Clases.Transaction<List<ProductoComplementos>> ComplementosProducto = await InformacionController.GetComplementosProducto(producto.id_producto);
                    if (!ComplementosProducto.IsSuccess())
                    {
                        PopupNavigation.PushAsync(new AlertDialog("Ocurrió un error en el servidor, intenta nuevamente", Type.Warning));
                        AddProductoo = false;
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                        return;
                    }
                    if (ComplementosProducto.Result.Count() == 0)
                    {
                        ShowPopUpComentario(producto.nombre, producto.stock, producto.venderSinStock, producto.id_producto, producto.id_sucursal, carrito);
                    }
                    else
                    {
                        ShowDetailPageComplementos(producto, ComplementosProducto.Result, carrito);
                    }
                    // Cleared as soon as the next popup is opened, not when that popup closes.
                    AddProductoo = false;
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "MyFavoritesPage.xaml.cs", "AddProducto"));
                App.isPageOpen = false;
                AddProductoo = false;
            }
            // Reached after the normal path and after a caught exception; the early exits above
            // return before this point and have already removed the loader themselves.
            if (PopupNavigation.Instance.PopupStack.Contains(loader))
                await PopupNavigation.Instance.RemovePageAsync(loader, true);
        }

        /// <summary>
        /// Stays true until the detail page disappears, so the detail page cannot be opened twice.
        /// </summary>
        bool AddComplemento = false;
        /// <summary>
        /// Copies the favorite into a ProductoDetalle that carries the current cart, then asks the
        /// server which complement ids are saved for this favorite. A non-empty list opens the
        /// detail page with those ids; otherwise the page opens without them.
        /// </summary>
        private async void ShowDetailPageComplementos(VProductoFavorito producto, List<ProductoComplementos> listComplementos, Carrito carrito)
        {
            try
            {
                if (AddComplemento == true) return;
                AddComplemento = true;
                List<ProductoComplementos> listaComplemntos = new List<ProductoComplementos>();

                #region DetalleProducto

                ProductoDetalle productoDetalle = new ProductoDetalle();
                productoDetalle.Calificacion = producto.calificacion;
                productoDetalle.DescripcionProducto = producto.descripcion;
                // A null precio throws here; the catch then clears AddComplemento and logs.
                productoDetalle.Precio = producto.precio.Value;
                productoDetalle.NameProducto = producto.nombre;
                productoDetalle.Foto = producto.foto;
                productoDetalle.Stock = producto.stock;
                productoDetalle.esFavorito = true;
                productoDetalle.id_producto = producto.id_producto;
                productoDetalle.id_sucursal = producto.id_sucursal;
                productoDetalle.VenderSinStock = producto.venderSinStock;
                productoDetalle.id_socio = producto.id_socio;
                productoDetalle.carrito = carrito;
                listaComplemntos.AddRange(listComplementos);
                productoDetalle.complementosProductos = listaComplemntos;

                #endregion DetalleProducto

                // The outer transaction reports the request and the inner one reports the server's
                // result, so both must succeed before the id list is read.
                Velnobex.Clases.Transaction<Velnobex.Clases.Transaction<List<long>>> ComplementosFavoritos = await InformacionController.GetComplementsFavorites(producto.id_producto);
                if (ComplementosFavoritos.IsSuccess() && ComplementosFavoritos.Result.IsSuccess())
                {
                    List<long> listcomplementos = ComplementosFavoritos.Result.Result;
                    // An empty id list falls through to the plain detail page below.
                    if (listcomplementos.Count != 0)
                    {
                        var pageDetailFavorite = new ProductDetailPage(productoDetalle, listcomplementos, true);
                        await PopupNavigation.Instance.PushAsync(pageDetailFavorite, true);
                        // On close it refreshes totals, releases the guard and reloads favorites
                        // for the logged-in user rather than id_cliente.
                        pageDetailFavorite.Disappearing += (sender, e) =>
                        {
                            UpdateTotalsEvent?.Invoke();
                            AddComplemento = false;
                            vm.GetFavoirteProducts(Velnobex.Clases.AppEnvironment.MiUsuario.id_usuario);
                        };
                        return;
                    }
                }
                var pageDetail = new ProductDetailPage(productoDetalle, false, true);
                await PopupNavigation.Instance.PushAsync(pageDetail, true);
                pageDetail.Disappearing += (sender, e) =>
                {
                    UpdateTotalsEvent?.Invoke();
                    AddComplemento = false;
                    vm.GetFavoirteProducts(Velnobex.Clases.AppEnvironment.MiUsuario.id_usuario);
                };
            }
            catch (Exception ex)
            {
                AddComplemento = false;
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "DetalleProducto"));
            }
        }
        /// <summary>
        /// Opens the quantity/comment popup and attaches its handlers. "No" closes it, and a
        /// confirmed result adds the item unless the total would exceed stock.
        /// </summary>
        private async void ShowPopUpComentario(string nombre, int stock, bool venderSinStock, int iD, Guid id_sucursal, Carrito carrito)
        {
            // Looks up the local cart entry using the producto field, before the popup opens, so
            // the later stock check uses this snapshot.
            var existProduct = ProductoDAO.Instance.Collection.FindOne(x => x.IDServer == producto.id_producto);

            addProduct = new PopUpAddProduct(nombre, stock, venderSinStock, iD, true, id_sucursal);
            await PopupNavigation.Instance.PushAsync(addProduct, true);
            addProduct.Evento += ((ev) =>
            {
                if (ev == PopUpAddProduct.Event.No)
                {
                    PopupNavigation.Instance.RemovePageAsync(addProduct, true);
                }
            });
            // Runs only when the popup reports a sent result; the comment is stored on the shared
            // favorite before the item is built.
            addProduct.insertComentario += ((comentario, cantidad, resultSended, isFavorite) =>
            {
                if (resultSended)
                {
                    resultSended = false;
                    producto.comentario = comentario;

                    // The check is strict: with stock 10 and 7 already held, a quantity of 3
                    // reaching exactly 10 is allowed, while 4 (11) is rejected.
                    if (!producto.venderSinStock && existProduct != null && existProduct.cantidad + cantidad > producto.stock)
                    {
                        PopupNavigation.PushAsync(new AlertDialog("La cantidad deseada es mayor a la cantidad disponible por el negocio para este producto", Type.Warning, false));
                        PopupNavigation.Instance.RemovePageAsync(addProduct, true);
                        AddComentario = false;
                        return;
                    }

                    // Not awaited, so the popup closes while the add request is still running.
                    AddProduct(carrito, producto, cantidad);
                    AddComentario = false;
                    PopupNavigation.Instance.RemovePageAsync(addProduct, true);
                }
            }
            );
            addProduct.UpdateProductFavorite += AddProduct_UpdateProductFavorite;
            // Closing the popup for any reason refreshes totals.
            addProduct.Disappearing += AddProduct_Disappearing;
        }

        async void AddProduct_UpdateProductFavorite(bool IsFavorite)
        {
        }
        private void AddProduct_Disappearing(object sender, EventArgs e)
        {
            UpdateTotalsEvent?.Invoke();
        }
        bool AddComentario = false;
        /// <summary>
        /// Builds a new local Producto with a fresh Guid _ID and the chosen quantity and sends it
        /// to the cart. Only success records the branch link, refreshes totals and shows a
        /// confirmation; other outcomes are written to the console, and exceptions are swallowed.
        /// </summary>
        async void AddProduct(Carrito carrito, VProductoFavorito _producto, int cantidad)
        {
            try
            {
                Producto producto = new Producto
                {
                    _ID = Guid.NewGuid().ToString(),
                    IDServer = _producto.id_producto,
                    nombre = _producto.nombre,
                    descripcion = _producto.descripcion,
                    precio = _producto.precio.Value,
                    calificacion = _producto.calificacion,
                    foto = _producto.foto,
                    id_sucursal = _producto.id_sucursal,
                    id_socio = _producto.id_socio,
                    comentario = _producto.comentario,
                    cantidad = cantidad,
                    stock = _producto.stock
                };

                // Starts as an error result; the awaited call below replaces all three values.
                var (result, msg, statusCode) = (false, "", CarritoHelper.STATUS_CODE.ERROR);
                (result, msg, statusCode) = await CarritoHelper.AgregarItem(producto);
                if (result && statusCode == CarritoHelper.STATUS_CODE.SUCCESS)
                {
                    // Runs before the totals refresh so the branch link exists once the badge
                    // updates.
                    SaveCarritoSucursal(carrito, producto);
                    UpdateTotalsEvent?.Invoke();
                    await PopupNavigation.Instance.PushAsync(new AlertDialog($"Producto agregado correctamente", Type.Success), true);
                }
                else if (!result && statusCode == CarritoHelper.STATUS_CODE.EMPTY)
                {
                    Console.WriteLine($"OCURRIO UN ERROR CON LA PETICIÓN: {msg}");
                }
                else if (result && statusCode == CarritoHelper.STATUS_CODE.ERROR)
                {
                    Console.WriteLine($"OCURRIO UN ERROR CON EL PROCESO DE ARMADO DEL CARRITO Y/O PRODUCTOS: {msg}");
                }
                return;
            }
            catch (Exception ex)
            {
            }
        }



        /// <summary>
        /// Records which cart belongs to the product's branch in the local store; id_carrito
        /// becomes 0 when no cart was loaded.
        /// </summary>
        void SaveCarritoSucursal(Carrito carrito, Producto producto)
        {
            var _cuponesCarritoDAO = new CuponCarrito
            {
                id_sucursal = producto.id_sucursal,
                id_carrito = carrito?.ID ?? 0
            };
            var nuevacategoria = _cuponesCarritoDAO;

            //INSERCCIÓN DEL CARRITO A LA BASE DE DATOS LOCAL
            if (CuponCarritoDAO.Instance.Collection.FindOne(x => x.id_sucursal == producto.id_sucursal) == null)
            {
                // Inserts only when the branch has no record yet; an existing record keeps its
                // original id_carrito.
                CuponCarritoDAO.Instance.Collection.Insert(nuevacategoria);
            }
        }

        #region Eventos_popup

        /// <summary>
        /// Tapping the background closes this popup.
        /// </summary>
        async private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.RemovePageAsync(this);
        }
        /// <summary>
        /// A right swipe closes the popup only on iOS; other platforms and other directions are
        /// ignored.
        /// </summary>
        async private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            if (e.Direction == SwipeDirection.Right)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    PopupNavigation.Instance.RemovePageAsync(this);
                }
            }
        }


        /// <summary>
        /// App.isPageOpen is a global guard shared with other screens; the favorite to delete comes
        /// from the swipe item's CommandParameter and is stored in producto for the confirm
        /// handler.
        /// </summary>
        async void OnDelete(object sender, EventArgs e)
        {
            if (!App.isPageOpen)
            {
                App.isPageOpen = true;
                confirmDelete = new ConfirmDialog("¿Está seguro de eliminar este producto de favoritos?");
                confirmDelete.Confirm += ConfirmDelete_Confirm;
                producto = (VProductoFavorito)((SwipeItemView)sender).CommandParameter;
                await PopupNavigation.Instance.PushAsync(confirmDelete);
            }
        }
        /// <summary>
        /// "No" closes the dialog. "Yes" deletes only when a network is available and otherwise
        /// switches to the no-internet panel. Both paths close the dialog and release
        /// App.isPageOpen.
        /// </summary>
        async void ConfirmDelete_Confirm(Evento evt)
        {
            switch (evt)
            {
                case Evento.No:
                    await PopupNavigation.Instance.RemovePageAsync(confirmDelete, true);
                    App.isPageOpen = false;
                    break;
                case Evento.Si:
                    if (Connectivity.NetworkAccess != NetworkAccess.None)
                    {
                        DeleteFavorite(producto);
                        stackMain.IsVisible = true;
                        stackNoInternet.IsVisible = false;
                    }
                    else
                    {
                        stackMain.IsVisible = false;
                        stackNoInternet.IsVisible = true;
                    }
                    PopupNavigation.Instance.RemovePageAsync(confirmDelete, true);
                    App.isPageOpen = false;
                    break;
                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Groups local cart products by branch. Exactly one branch with the tutorial enabled shows
        /// the cart tutorial after a 1-second delay; anything else, including an empty cart or
        /// several branches, opens the cart page. Example: items from branches A, A and B give two
        /// groups, so the cart page opens.
        /// </summary>
        async private void clicked_ShoppingCar(object sender, EventArgs e)
        {
            try
            {
                if (Carritopage == false)
                {
                    Carritopage = true;

                    if (ProductoDAO.Instance.Collection.FindAll().ToList().GroupBy(x => x.id_sucursal).Select(
                             group =>
                                 new
                                 {
                                     Sucursal_Id = group.Key,
                                     Productos = group.ToList()
                                 }
                         ).ToList().Count.Equals(1) && App.ShowTutorialHome)
                    {
                        var shoppingCarTuto = new Views.Popups.ToolTips.CarritoTutorial();
                        await Task.Delay(1000);
                        await PopupNavigation.Instance.PushAsync(shoppingCarTuto, true);
                        shoppingCarTuto.Disappearing += ShoppingCarPage_Disappearing;
                    }
                    else
                    {
                        var shoppingCarPage = new ShoppingCarV2();
                        await PopupNavigation.Instance.PushAsync(shoppingCarPage, true);
                        shoppingCarPage.Disappearing += ShoppingCarPage_Disappearing;
                    }
                    // Released once the page has been pushed, not when it closes.
                    Carritopage = false;
                }

            }
            catch (Exception ex)
            {
                Carritopage = false;
            }
        }

        /// <summary>
        /// Closing the cart or the tutorial refreshes totals.
        /// </summary>
        private void ShoppingCarPage_Disappearing(object sender, EventArgs e)
        {
            SetProductsValue();
        }

        /// <summary>
        /// Builds a scale animation that enters and leaves from the bottom at scale 1.2, takes 600
        /// ms each way with spring easing, and does not animate the background.
        /// </summary>
        private Rg.Plugins.Popup.Interfaces.Animations.IPopupAnimation scaleAnimationBottom()
        {
            var animation = new Rg.Plugins.Popup.Animations.ScaleAnimation();

            animation.PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom;
            animation.PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom;
            animation.ScaleIn = 1.2;
            animation.ScaleOut = 1.2;
            animation.DurationIn = 600;
            animation.DurationOut = 600;
            animation.EasingIn = Easing.SpringIn;
            animation.EasingOut = Easing.SpringOut;
            animation.HasBackgroundAnimation = false;

            return animation;
        }

        /// <summary>
        /// Deletes the favorite on the server by its ID; both the request and the server result
        /// must succeed. On success the item is removed from the bound list, and if the list
        /// becomes empty this page closes before the confirmation appears.
        /// </summary>
        async void DeleteFavorite(VProductoFavorito producto)
        {
            var loader = Methods.Loader();
            await PopupNavigation.Instance.PushAsync(loader, true);
            var transaction = await CoreController.DeleteFavorite(producto.ID);
            if (transaction.IsSuccess() && transaction.Result.IsSuccess())
            {
                PopupNavigation.Instance.RemovePageAsync(loader, true);
                vm.Favoritos.Remove(producto);
                if (vm.Favoritos.Count == 0)
                    await PopupNavigation.Instance.RemovePageAsync(this, true);
                await PopupNavigation.Instance.PushAsync(new AlertDialog($"Producto eliminado de favoritos correctamente", Type.Success), true);
            }
            else
            {
                PopupNavigation.Instance.RemovePageAsync(loader, true);
                await PopupNavigation.Instance.PushAsync(new AlertDialog($"Ocurrió un problema con el servidor", Type.Error), true);
            }
        }
        void SetProductsValue()
        {
            UpdateTotalsEvent?.Invoke();
        }
        /// <summary>
        /// Refreshes totals and releases the global page guard each time this page appears.
        /// </summary>
        protected override void OnAppearing()
        {
            SetProductsValue();
            App.isPageOpen = false;
            base.OnAppearing();
        }
        /// <summary>
        /// Guards the retry button against repeated taps.
        /// </summary>
        bool ActionTryConnect = false;
        /// <summary>
        /// With a network it reloads favorites for id_cliente and shows the main content; without
        /// one it briefly shows a loader and keeps the no-internet panel visible.
        /// </summary>
        private async void btnTryConnection_Clicked(object sender, EventArgs e)
        {
            if (!ActionTryConnect)
            {
                ActionTryConnect = true;
                if (Connectivity.NetworkAccess != NetworkAccess.None)
                {
                    vm.GetFavoirteProducts(id_cliente);
                    stackMain.IsVisible = true;
                    stackNoInternet.IsVisible = false;
                }
                else
                {
                    var loader = Methods.Loader();
                    await PopupNavigation.Instance.PushAsync(loader, true);
                    stackMain.IsVisible = false;
                    stackNoInternet.IsVisible = true;
                    PopupNavigation.Instance.RemovePageAsync(loader, true);
                }
                ActionTryConnect = false;
            }
        }
    }
}
