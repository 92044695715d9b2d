/*
 * Shows one branch product in a list cell and lets the user add it to the locally stored cart. The
 * add command runs AddProducto, which checks guest status, connectivity, availability and stock.
 * It then reads the branch's cart and fetches the product's complements: with none it opens a
 * quantity and comment popup, otherwise a detail page. When either page closes, availability is
 * queried again to set the product's action and sinExistencias flags, and the cart button's count
 * and total are refreshed. The shared App.isPageOpen flag is set while a flow is open and cleared
 * when it ends or fails, so taps during a flow are ignored.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using RequestCore = Velnobex.Controller.CoreController;
using Velnobex.Views.Popups;
using Velnobex.Clases;
using System.Collections.Generic;
using Velnobex.Controller;
using Velnobex.Models;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Velnobex.Helpers;
using global::Velnobex.Models.Carrito;

namespace Velnobex.Views.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Productos : ViewCell
    {
        /// <summary>
        /// Guards swipe handling so a right swipe is ignored while an earlier one is being handled;
        /// only the swipe handler changes it, through the private setter.
        /// </summary>
        private bool _ExecuteSwipe = true;
        public bool ExecuteSwipe
        {
            get { return _ExecuteSwipe; }
            private set
            {
                // Notifies bindings only when the value really changes, so repeated assignments of
                // the same value cause no refresh.
                if (_ExecuteSwipe != value)
                {
                    _ExecuteSwipe = value;
                    OnPropertyChanged(nameof(ExecuteSwipe));
                }
            }
        }

        ICommand _AddProductCommand;
        /// <summary>
        /// Exposed so a binding can start the add flow; the constructor assigns it, passing the
        /// command parameter through to AddProducto.
        /// </summary>
        public ICommand AddProductCommand
        {
            get { return _AddProductCommand; }
            set
            {
                if (!Equals(_AddProductCommand, value))
                {
                    _AddProductCommand = value;
                    OnPropertyChanged(nameof(AddProductCommand));
                }
            }
        }

        /// <summary>
        /// True while a detail page opened from this cell is showing; ShowDetailPageComplementos
        /// returns early while it is set, and the page's Disappearing handler clears it.
        /// </summary>
        private bool _ViewDetailProducto = false;
        public bool ViewDetailProducto
        {
            get { return _ViewDetailProducto; }
            private set
            {
                if (_ViewDetailProducto != value)
                {
                    _ViewDetailProducto = value;
                    OnPropertyChanged(nameof(ViewDetailProducto));
                }
            }
        }
        public Productos()
        {
            InitializeComponent();

            AddProductCommand = new Command(AddProducto);

            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                return true;
            });
        }

        /// <summary>
        /// Add flow for the product given as the command parameter. The offline, unavailable and
        /// out-of-stock checks return before any popup is shown, so the user gets no feedback in
        /// those cases.
        /// </summary>
        private async void AddProducto(object obj)
        {
            if (AppEnvironment.UserInvitado)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpInvitado());
                return;
            }

            // Created before the try so the removal after the catch can target the same instance
            // whatever path was taken.
            PopupPage loader = Methods.Loader();
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.None)
                {
                    return;
                }

                var producto = obj as SucursalProducto;

                if (!producto.IsAvailable)
                {
                    return;
                }

                if (producto.sinExistencias)
                {
 return;
                }

                // App.isPageOpen is application-wide; while another flow holds it, the tap does
                // nothing. Once set here it has to be cleared on every exit path below, otherwise
                // all later taps would be ignored.
                if (!App.isPageOpen)
                {
                    App.isPageOpen = true;

                    if (AppEnvironment.UserInvitado)
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpInvitado());
                        App.isPageOpen = false;
                        return;
                    }
                    await PopupNavigation.Instance.PushAsync(loader);

                    CarritoDetalle productCarrito = null;

                    //Se busca el carrito en la base de datos local
                    var (resultCarrito, carrito, resultSearch) = await CarritoHelper.GetCarrito(producto.id_sucursal);

                    // Three outcomes of GetCarrito are handled: success yields the cart, whose
                    // detail lines are searched for this product, while ERROR and
                    // ELEMENT_NOT_FOUND end the flow after releasing the flag and the loader. Any
                    // other combination falls through with productCarrito null, which is treated
                    // as the product not yet being in the cart.
                    if (resultCarrito && resultSearch == CarritoHelper.STATUS_CODE.SUCCESS)
                    {
                        productCarrito = carrito?.carritoDetalle?.Find(prod => prod.id_producto == producto.ID);
                    }
                    else if (!resultCarrito && resultSearch == CarritoHelper.STATUS_CODE.ERROR)
                    {
                        System.Console.WriteLine("OCURRIO UN ERROR AL INTENTAR EJECUTAR LA PETICIÓN");
                        App.isPageOpen = false;
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        return;
                    }
                    else if (!resultCarrito && resultSearch == CarritoHelper.STATUS_CODE.ELEMENT_NOT_FOUND)
                    {
                        System.Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN");
                        App.isPageOpen = false;
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        return;
                    }

                    //Si el producto NO tiene activo el campo "venderSinStock"
                    if (!producto.venderSinStock && productCarrito != null && productCarrito.producto.cantidad >= producto.stock)
                    {
                        // Example: with stock 5 and 5 units already in the cart, the add is
                        // refused and the product is marked out of stock, so the cell shows that
                        // state.
                        App.isPageOpen = false;
                        producto.action = false;
                        producto.sinExistencias = true;
                        PopupPage existencias = new AlertDialog("Sin más productos en existencia", Popups.Type.Warning, false);
                        PopupNavigation.Instance.PushAsync(existencias);
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        return;
                    }

                    //Consumimos para ver si tiene complementos, adicciones o presentaciones
                    var getComplementos = await InformacionController.GetComplementosProducto(producto.ID);
                    // A failed complements request ends the flow with a warning and releases the
                    // page flag.
                    if (!getComplementos.IsSuccess())
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        PopupPage error = new AlertDialog("Ocurrió un error en el servidor, intenta nuevamente", Popups.Type.Warning, false);
                        PopupNavigation.Instance.PushAsync(error);
                        App.isPageOpen = false;
                        return;
                    }

                    //Si la respuesta de complementos esta vacía mandamos abrir el popup para comentario
                    if (getComplementos.Result.Count() == 0)
                    {
                        ShowPopUpComentario(producto, carrito);
                    }
                    else
                    {
                        // A non-empty complements list goes to the detail page together with the
                        // current cart, so the page can account for what is already added.
                        ShowDetailPageComplementos(producto, getComplementos.Result, carrito);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and the page flag is released, so later taps still work.
                await RequestCore.SendLogError(Methods.GetInfoDevice(e.Message, "BusinessDetailPage.xaml.cs", nameof(AddProducto)));
                App.isPageOpen = false;
            }
            try
            {
                // Kept in its own try because the loader may never have been pushed (the early
                // returns come before the push) or may already have been removed; failures here
                // are ignored.
                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Releases the shared page flag when a page this handler is attached to disappears.
        /// </summary>
        private void PageNoService_Disappearing(object sender, EventArgs e)
        {
            App.isPageOpen = false;
        }
        /// <summary>
        /// Builds a ProductoDetalle from the list product, its complements and the cart, then shows
        /// it as a popup page.
        /// </summary>
        private async void ShowDetailPageComplementos(SucursalProducto producto, List<ProductoComplementos> listComplementos, Carrito carrito = null)
        {
            try
            {
                if (ViewDetailProducto == true)
                {
                    return;
                }
                if (AppEnvironment.UserInvitado)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado());
                    ViewDetailProducto = false;
                    return;
                }

                // Set before the async push, so a second call made while the page is being pushed
                // returns at the check above.
                ViewDetailProducto = true;

                //Creamos la lista de complementos
                List<ProductoComplementos> productoComplementos = new List<ProductoComplementos>();
                //Creamos el producto Detalle
                var _productoDetalle = new ProductoDetalle
                {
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
                // Copies the complements into a new list that belongs to the detail object.
                productoComplementos.AddRange(listComplementos);

                _productoDetalle.complementosProductos = productoComplementos; 


                var pageDetail = new ProductDetailPage(_productoDetalle, false, _productoDetalle.esFavorito, 0);

                await PopupNavigation.Instance.PushAsync(pageDetail);

                //Se controla el evento cuando se cierra la pagina de detalle
                pageDetail.Disappearing += async (sender, e) =>
                {
                    //Actualiza el estado del produco despues de ver el detalle
                    producto.esFavorito = _productoDetalle.esFavorito;
                    // Closing the detail page ends the flow: both guards are cleared before the
                    // availability request so the cell can be used again right away.
                    App.isPageOpen = false;
                    ViewDetailProducto = false;
                    //Se consume el método para ver la disponibilidad del producto
                    var getDispProducto = await InformacionController.GetDispProduct(producto.ID, producto.id_sucursal);
                    // If the availability call fails, the flags keep their previous values, and
                    // the totals are refreshed either way.
                    if (getDispProducto.IsSuccess())
                    {
                        //El producto si tiene existencias
                        if (getDispProducto.Result.Result == true)
                        {
                            producto.action = true;
                            producto.sinExistencias = false;
                        }
                        else
                        {
                            producto.action = false;
                            producto.sinExistencias = true;
                        }
                    }
                    // Updates the cart button, since items may have been added from the detail
                    // page.
                    Listener_UpdateTotalsEvent();
                };
            }
            catch (Exception e)
            {
                // Clears both guards on failure so neither the cell nor the app stays blocked.
                ViewDetailProducto = false;
                App.isPageOpen = false;
                await RequestCore.SendLogError(Methods.GetInfoDevice(e.Message, "BusinessDetailPage.xaml.cs", "DetalleProducto"));
            }
        }

        /// <summary>
        /// Opens the quantity and comment popup. existProduct is looked up once from the cart
        /// passed in, so the stock check in the submit handler uses the quantity that was in the
        /// cart when the popup opened.
        /// </summary>
        private async Task ShowPopUpComentario(SucursalProducto producto, Carrito carrito = null)
        {
            if (AppEnvironment.UserInvitado)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpInvitado());
                return;
            }

            CarritoDetalle existProduct = carrito?.carritoDetalle?.Find(detalle => detalle.id_producto == producto.ID);
            PopUpAddProduct addProduct = new PopUpAddProduct(producto.nombre,
                                                             producto.stock,
                                                             producto.venderSinStock,
                                                             producto.ID,
                                                             producto.esFavorito,
                                                             producto.id_sucursal);
            addProduct.Evento += new Action<PopUpAddProduct.Event>(ev =>
            {
                // Choosing No closes the popup and releases the shared page flag.
                if (ev == PopUpAddProduct.Event.No)
                {
                    PopupNavigation.Instance.RemovePageAsync(addProduct);
                    App.isPageOpen = false;
                }
            });

            addProduct.insertComentario += async (comentario, cantidad, resultSended, isFavorite) =>
            {
                // Acts only when the popup reports the comment as sent.
                if (resultSended == false)
                {
                    return;
                }

                resultSended = false;
                producto.comentario = comentario;
                producto.esFavorito = isFavorite;      

                //Si el producto tiene desactivado el campo "venderSinStock",
                if (!producto.venderSinStock && existProduct != null && existProduct.producto.cantidad + cantidad > producto.stock)
                {
                    // Example: stock 10 with 7 already in the cart; asking for 4 gives 11 > 10 and
                    // is refused, while asking for 3 gives exactly 10 and goes on. Products with
                    // venderSinStock skip this check.
                    PopupPage existencias = new AlertDialog("La cantidad deseada es mayor a la cantidad disponible por el negocio para este producto", Popups.Type.Warning, false);
                    PopupNavigation.Instance.PushAsync(existencias);
                    PopupNavigation.Instance.RemovePageAsync(addProduct);
                    App.isPageOpen = false;
                    return;
                }

                // AddProduct shows its own loader and confirmation; the popup is removed only
                // after it returns.
                await AddProduct(carrito, producto, cantidad);
                App.isPageOpen = false;
                PopupNavigation.Instance.RemovePageAsync(addProduct);
            };

            // Keeps the list product's favorite flag in sync while the popup is open.
            addProduct.UpdateProductFavorite += (bool IsFavorite) =>
            {
                producto.esFavorito = IsFavorite;
            };



            await PopupNavigation.Instance.PushAsync(addProduct);

            //Se controla el evento cuando se cierra la pagina de detalle
            addProduct.Disappearing += async (sender, e) =>
            {
                // However the popup closes, this repeats the detail page's availability refresh,
                // so the cell's stock state and the cart totals stay current.
                App.isPageOpen = false;
                ViewDetailProducto = false;
                //Se consume el método para ver la disponibilidad del producto
                var getDispProducto = await InformacionController.GetDispProduct(producto.ID, producto.id_sucursal);
                if (getDispProducto.IsSuccess())
                {
                    //El producto si tiene existencias
                    if (getDispProducto.Result.Result == true)
                    {
                        producto.action = true;
                        producto.sinExistencias = false;
                    }
                    else
                    {
                        producto.action = false;
                        producto.sinExistencias = true;
                    }
                }
                Listener_UpdateTotalsEvent();
            };
        }

        /// <summary>
        /// Converts the list product into a cart Producto and saves it through CarritoHelper. A
        /// fresh GUID becomes the local id, while IDServer keeps the server product id.
        /// </summary>
        private async Task AddProduct(Carrito carrito, SucursalProducto _producto, int cantidad)
        {
            PopupPage loader = Methods.Loader();

            await PopupNavigation.Instance.PushAsync(loader);

            try
            {
                string guid = Guid.NewGuid().ToString();

                //Convertimos el item de tipo SucursalProducto a Producto
                Producto producto = new Producto
                {
                    _ID = guid,
                    IDServer = _producto.ID,
                    IsEditable = false,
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

                // Placeholder values, replaced by the tuple returned from AgregarItem.
                bool addCarrito = false;
                string msg = "";
                CarritoHelper.STATUS_CODE status = CarritoHelper.STATUS_CODE.ERROR;

                (addCarrito, msg, status) = await CarritoHelper.AgregarItem(producto, null);

                // Only success records the branch cart, refreshes the totals and shows a
                // confirmation. The two failure outcomes are written to the console, and any other
                // combination does nothing.
                if (addCarrito && status == CarritoHelper.STATUS_CODE.SUCCESS)
                {
                    SaveCarritoSucursal(carrito, producto);

                    Listener_UpdateTotalsEvent();

                    PopupPage dialogAddProduct = new AlertDialog("Producto agregado correctamente", Popups.Type.Success, false);
                    await PopupNavigation.Instance.PushAsync(dialogAddProduct);
                    // The totals are refreshed again when the confirmation closes.
                    dialogAddProduct.Disappearing += DialogAddProduct_Disappearing;
                }

                else if (!addCarrito && status == CarritoHelper.STATUS_CODE.ELEMENT_NOT_FOUND)
                {
                    System.Console.WriteLine($"OCURRIO UN ERROR CON LA PETICIÓN: {msg}");
                }

                else if (addCarrito && status == CarritoHelper.STATUS_CODE.ERROR)
                {
                    System.Console.WriteLine($"OCURRIO UN ERROR CON EL PROCESO DE ARMADO DEL CARRITO Y/O PRODUCTOS: {msg}");
                }
            }
            catch (Exception e)
            {
                await RequestCore.SendLogError(Methods.GetInfoDevice(e.Message, "BusinessDetailPage.xaml.cs", nameof(AddProduct)));
            }

            // Outside the try, so the loader is removed whether or not the add threw.
            await PopupNavigation.Instance.RemovePageAsync(loader);
        }

        private void DialogAddProduct_Disappearing(object sender, EventArgs e)
        {
            Listener_UpdateTotalsEvent();
        }

        public event BusinessDetailPage.UpdateTotals UpdateTotalsEvent;

        /// <summary>
        /// Links the branch to its cart in the local CuponCarrito collection, once per branch. An
        /// existing record for the branch is left unchanged even if its cart id differs, and a null
        /// cart stores id 0.
        /// </summary>
        private void SaveCarritoSucursal(Carrito carrito, Producto producto)
        {
            // Guardamos el carrito del negocio/sucursal
            CuponCarrito carritoCupon = new CuponCarrito
            {
                id_sucursal = producto.id_sucursal,
                id_carrito = carrito?.ID ?? 0
            };
            var existCarrSuc = DAO.CuponCarritoDAO.Instance.Collection.FindOne(x => x.id_sucursal == producto.id_sucursal);
            if (existCarrSuc == null)
            {
                DAO.CuponCarritoDAO.Instance.Collection.Insert(carritoCupon);
            }
        }

        protected override void OnBindingContextChanged()
        {
            // Cleared before the new context is applied, so a recycled cell does not keep showing
            // the previous item's photo.
            imgProduct.Source = null;
            base.OnBindingContextChanged();
            if (BindingContext is SucursalProducto item)
            {
                if (!string.IsNullOrWhiteSpace(item.foto))
                {
                    // The Uri constructor requires an absolute URI and throws for other non-blank
                    // strings.
                    imgProduct.Source = ImageSource.FromUri(new Uri(item.foto));
                    frmImgProduct.IsVisible = true;
                }
                else
                {
                    // With no photo the frame is hidden instead of showing an empty image.
                    frmImgProduct.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Only right swipes are handled; on iOS the swipe removes the NegocioPage from the main
        /// navigation stack.
        /// </summary>
        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            if (e.Direction == SwipeDirection.Right)
            {
                if (!ExecuteSwipe) return;
                ExecuteSwipe = false;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // ToList takes a snapshot of the stack to search, and the exact type match
                    // takes the first NegocioPage found.
                    var ExistPageNegocio = Application.Current.MainPage.Navigation.NavigationStack.ToList().Find(x => x.GetType() == typeof(Redesign.NegocioPage));
                    if (ExistPageNegocio != null)
                    {
                        Application.Current.MainPage.Navigation.RemovePage(ExistPageNegocio);
                    }
                    ExecuteSwipe = true;
                }
            }
        }

        /// <summary>
        /// Recomputes the cart button's count and total through CarritoHelper; when no cart is
        /// found, both are shown as zero. "C" formats with the current culture, so 3 items totaling
        /// 125.5 give "3" and, under en-US, "$125.50".
        /// </summary>
        private async void Listener_UpdateTotalsEvent()
        {
            try
            {
                var (getCarrito, productsCount, productsAmount) = await CarritoHelper.GetInfoGeneralBussinessPage();

                if (getCarrito)
                {
                    App.carritoButtonData.Cantidad = productsCount.ToString();
                    App.carritoButtonData.Total = productsAmount.ToString("C");
                }
                else
                {
                    App.carritoButtonData.Cantidad = "0";
                    App.carritoButtonData.Total = 0.ToString("C");
                }
            }
            catch (Exception e)
            {
                // Failures are logged only, and the button keeps its previous values.
                await RequestCore.SendLogError(Methods.GetInfoDevice(e.Message, "BusinessDetailPage.xaml.cs", nameof(Listener_UpdateTotalsEvent)));
            }
        }
    }
}
