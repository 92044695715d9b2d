/*
 * Handles the business detail page's cart and navigation events. Tapping a product opens a
 * PopUpAddProduct whose callback checks the requested quantity against stock, then AddProduct
 * sends the item through CarritoHelper, records the branch in the local CuponCarrito collection
 * and raises UpdateTotalsEvent. SetProductsValue recomputes the footer count and total from the
 * locally stored products, combos and discounts whenever the page or a child page appears or
 * disappears. The category segments and the product list keep each other in sync: picking a
 * segment scrolls the list, and list items that come into view select a segment, with handlers
 * detached while one drives the other.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Velnobex.Clases.Methods;
using static Velnobex.Controller.CoreController;
using Location = Xamarin.Essentials.Location;
using ScrolledEventArgs = Xamarin.Forms.ScrolledEventArgs;

namespace Velnobex.Views
{
    public partial class BusinessDetailPage
    {
        private async System.Threading.Tasks.Task ShowPopUpComentario(SucursalProducto producto,
            Models.Carrito.Carrito carrito)
        {
            // Looked up once, when the popup opens, so the stock check below uses the quantity
            // already in the cart at that moment.
            var existProduct = carrito?.carritoDetalle?.Find(detalle => detalle.id_producto == producto.ID);

            // Stored in the page-level addProduct field, so each call replaces the popup that the
            // handlers below remove.
            addProduct = new PopUpAddProduct(producto.nombre, producto.stock, producto.venderSinStock, producto.ID,
                producto.esFavorito, producto.id_sucursal);
            addProduct.Evento += ev =>
            {
                if (ev == PopUpAddProduct.Event.No)
                {
                    PopupNavigation.Instance.RemovePageAsync(addProduct);
                    App.isPageOpen = false;
                }
            };

            addProduct.insertComentario += (comentario, cantidad, resultSended, isFavorite) =>
            {
                if (!resultSended) return;
                resultSended = false;
                producto.comentario = comentario;
                producto.esFavorito = isFavorite;

                // The stock limit applies only to products that cannot be sold without stock and
                // are already in the cart; for example 3 in the cart plus 2 requested against a
                // stock of 4 gives 5 > 4, so the warning is shown and nothing is added.
                if (!producto.venderSinStock && existProduct != null && existProduct.producto.cantidad + cantidad > producto.stock)
                {
                    AlertDialog dialog = new AlertDialog(
                        "La cantidad deseada es mayor a la cantidad disponible por el negocio para este producto",
                        Views.Popups.Type.Warning, false);
                    PopupNavigation.Instance.PushAsync(dialog);
                    PopupNavigation.Instance.RemovePageAsync(addProduct);
                    App.isPageOpen = false;
                    return;
                }

                // App.isPageOpen is cleared on every exit from the popup, whether cancelled,
                // rejected or added, so another product can be opened afterwards.
                AddProduct(carrito, producto, cantidad);
                App.isPageOpen = false;
                PopupNavigation.Instance.RemovePageAsync(addProduct);
            };
            addProduct.Disappearing += AddProduct_Disappearing;
            addProduct.UpdateProductFavorite += (bool IsFavorite) => { producto.esFavorito = IsFavorite; };
            await PopupNavigation.Instance.PushAsync(addProduct);
        }

        private void AddProduct_Disappearing(object sender, EventArgs e)
        {
            App.isPageOpen = false;
        }

        
        private async void SetProductsValue()
        {
            try
            {
                var _products = ProductoDAO.Instance.Collection.FindAll().ToList();
                var _combos = ComboShoppingCarDAO.Instance.Collection.FindAll().ToList();
                var _descuentos = DescuentoShoppingCarDAO.Instance.Collection.FindAll().ToList();

               // Item count is the sum of units across all three local collections; for example 2
               // products with cantidad 1 and 3 plus one combo with Cantidad 2 gives 6.
               var cantidad = _products.Sum(x => x.cantidad)
                              + _combos.Sum(x => x.Cantidad)
                              + _descuentos.Sum(x => x.Cantidad);
               lblCantidad.Text = $"{cantidad}";
                // Products add their stored import, combos add price times quantity, and each
                // discount adds the sum of its products' discounted price times quantity,
                // multiplied by its own Cantidad; for example imports 10 and 5, one combo at 20
                // times 2, and one discount with a product at 3 times 2 ordered twice give 15 + 40
                // + 12 = 67, formatted as currency.
                lblTotal.Text = (_products.Sum(x => x.import) + _combos.Sum(x => (x.precioCombo) * x.Cantidad) + _descuentos.Sum(x => x.Productos.Sum(a => a.precioDescuento * a.cantidad) * x.Cantidad)).ToString("C");
            }
            catch (Exception e )
            {
                await CoreController.SendLogError(
                    Methods.GetInfoDevice(e.Message, "BusinessDetailPage.xaml.cs", "SetProductsValue"));
            }
        }

        /// <summary>
        /// Agrega un producto al carrito de compra
        /// </summary>
        /// <param name="carrito"></param>
        /// <param name="_producto"></param>
        /// <param name="cantidad"></param>
        private async void AddProduct(Models.Carrito.Carrito carrito, SucursalProducto _producto, int cantidad)
        {
            try
            {
                string _id = Guid.NewGuid().ToString();
                // Each addition creates a new local Producto with a fresh GUID as _ID, keeping the
                // server product ID in IDServer and the chosen quantity in cantidad.
                var producto = new Models.Producto()
                {
                    _ID = _id,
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
                    cantidad = cantidad,
                };

                bool valResult = false;
                string valMessage = "";
                CarritoHelper.STATUS_CODE status_code = CarritoHelper.STATUS_CODE.ERROR;
                (valResult, valMessage, status_code) = await CarritoHelper.AgregarItem(producto, null);


                // Only a true result together with SUCCESS saves the branch row, refreshes totals
                // and confirms to the user; the other combinations are written to the console
                // only.
                if (valResult && status_code == CarritoHelper.STATUS_CODE.SUCCESS)
                {
                    SaveCarritoSucursal(carrito, producto);
                    UpdateTotalsEvent?.Invoke();
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(
                        "Producto agregado correctamente",
                        Views.Popups.Type.Success, false));
                }
                else if (!valResult && status_code == CarritoHelper.STATUS_CODE.ERROR)
                {
                    System.Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN: " + valMessage);
                }
                else if (valResult && status_code == CarritoHelper.STATUS_CODE.ERROR)
                {
                    System.Console.WriteLine("OCURRIO UN ERROR CON EL PROCESO DE ARMADO DEL CARRITO Y/O PRODUCTOS: " +
                              valMessage);
                }

            }
            catch (Exception e )
            {
                await CoreController.SendLogError(
                    Methods.GetInfoDevice(e.Message, "BusinessDetailPage.xaml.cs", "AddProduct"));
            }
        }

        /// <summary>
        /// Keeps at most one CuponCarrito row per branch: a row is inserted only when none exists
        /// yet for the product's id_sucursal, and id_carrito falls back to 0 when there is no cart.
        /// </summary>
        private void SaveCarritoSucursal(Models.Carrito.Carrito carrito, Producto producto)
        {
            var cuponCarrito = new Models.Carrito.CuponCarrito
            {
                id_sucursal = producto.id_sucursal,
                id_carrito = carrito?.ID ?? 0,
            };

            var row = CuponCarritoDAO.Instance.Collection.FindOne(x => x.id_sucursal == producto.id_sucursal);
            if (row == null)
                CuponCarritoDAO.Instance.Collection.Insert(cuponCarrito);
        }

        void segment_SelectedItemChanged(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            // Acts only while the info bar is expanded, and only when the selected item is a
            // category with at least one product to scroll to.
            if (expanderInfoBar.IsExpanded)
            {
                if (e.SelectedItem.GetType() == typeof(ViewModels.Categorias))
                {
                    var item1 = ((ViewModels.Categorias) e.SelectedItem)
                        .SucursalProductos
                        .FirstOrDefault();

                    if (item1 != null)
                    {
                        // The list's ItemAppearing and Scrolled handlers are detached during the
                        // animated scroll so that items passing by do not change the segment
                        // selection back.
                        listMain.ItemAppearing -= ListMain_ItemAppearing1;
                        listMain.Scrolled -= ScrollParallax_Scrolled;

                        listMain.ScrollTo(item1, position: ScrollToPosition.Center, animated: true);
                        // Runs once after 1000 ms because the callback returns false; removing
                        // ItemAppearing before adding it again keeps it from being subscribed
                        // twice.
                        Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                        {
                            listMain.ItemAppearing -= ListMain_ItemAppearing1;
                            listMain.ItemAppearing += ListMain_ItemAppearing1;
                            listMain.Scrolled += ScrollParallax_Scrolled;
                            return false;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Moves the segment selection to the group of the list item that has just appeared.
        /// </summary>
        private void ListMain_ItemAppearing1(object sender, ItemVisibilityEventArgs e)
        {
            if (e.Item.GetType() == typeof(ViewModels.LstProductsGroups))
            {
                ViewModels.LstProductsGroups item = (ViewModels.LstProductsGroups) e.Item;
                // Detaching the segment's handler first keeps the programmatic selection below
                // from scrolling the list again.
                segment2.SelectedItemChanged -= segment_SelectedItemChangedInfoBar;
                vm.Groups.ForEach(x => x.IsSelected = false);
                var itemSelected = vm.Groups.FirstOrDefault(x => x.ID == item.ID);

                var indexItemSelected = vm.Groups.IndexOf(itemSelected);

                // When scrollDirection is zero or negative, the group before the one appearing is
                // selected instead; for example, if the group at index 3 appears, index 2 is
                // selected, while index 0 stays selected as it is.
                if (scrollDirection <= 0)
                {
                    if (indexItemSelected > 0)
                    {
                        itemSelected = vm.Groups[indexItemSelected - 1];
                    }
                }
                
                segment2.ItemSelected = itemSelected;

                segment2.SelectedItemChanged += segment_SelectedItemChangedInfoBar;
            }
        }

        /// <summary>
        /// Same scroll-and-reattach steps as segment_SelectedItemChanged, for the segment control
        /// in the info bar.
        /// </summary>
        void segment_SelectedItemChangedInfoBar(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            if (expanderInfoBar.IsExpanded)
            {
                if (e.SelectedItem.GetType() == typeof(ViewModels.Categorias))
                {
                    var item1 = ((ViewModels.Categorias) e.SelectedItem)
                        .SucursalProductos
                        .FirstOrDefault();

                    if (item1 != null)
                    {
                        listMain.ItemAppearing -= ListMain_ItemAppearing1;
                        listMain.Scrolled -= ScrollParallax_Scrolled;

                        listMain.ScrollTo(item1, position: ScrollToPosition.Center, animated: true);
                        Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                        {
                            listMain.ItemAppearing -= ListMain_ItemAppearing1;
                            listMain.ItemAppearing += ListMain_ItemAppearing1;
                            listMain.Scrolled += ScrollParallax_Scrolled;
                            return false;
                        });
                    }
                }
            }
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            // The page is itself shown as a popup, so closing it removes it from the popup stack.
            PopupNavigation.Instance.RemovePageAsync(this);
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        protected override void OnAppearing()
        {
            // Totals are recomputed each time the page appears, so changes made elsewhere to the
            // cart show up here.
            SetProductsValue();
            App.isPageOpen = false;
            base.OnAppearing();
        }

        private void PageDetail_Disappearing1(object sender, EventArgs e)
        {
            SetProductsValue();

            App.isPageOpen = false;
        }

        private async void btnTryConnection_Clicked(object sender, EventArgs e)
        {
            // ActionTryConnect blocks repeated taps while a retry is still running, and is reset
            // at the end.
            if (!ActionTryConnect)
            {
                ActionTryConnect = true;
                if (Connectivity.NetworkAccess != NetworkAccess.None)
                {
                    // With any network access the main content is shown and the branch data is
                    // requested again for the current sucursal.
                    stackMain.IsVisible = true;
                    vm.GetInfoSucursal(sucursal);
                    stackNoInternet.IsVisible = false;
                }
                else
                {
                    // Without network the loader popup is pushed and removed right away, leaving
                    // the no-internet panel visible.
                    var loader = Loader();
                    await PopupNavigation.Instance.PushAsync(loader);
                    stackMain.IsVisible = false;
                    stackNoInternet.IsVisible = true;
                    PopupNavigation.Instance.RemovePageAsync(loader);
                }

                ActionTryConnect = false;
            }
        }

        private async void OpenMap_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The branch coordinates are cast to double for Xamarin.Essentials, and the
                // platform map opens with driving directions.
                var location = new Location((double) vm.Sucursal.latitud,
                    (double) vm.Sucursal.longitud);

                var options = new MapLaunchOptions()
                {
                    Name = "Maps",
                    NavigationMode = NavigationMode.Driving
                };
                await Map.OpenAsync(location, options);
            }
            catch (Exception)
            {
            }
        }

        void PageDetail_Disappearing(System.Object sender, System.EventArgs e)
        {
            SetProductsValue();
            App.isPageOpen = false;
        }

        void SwipeGestureRecognizer_Swiped(System.Object sender, Xamarin.Forms.SwipedEventArgs e)
        {
            // A right swipe closes the page only when running on iOS; on other platforms the
            // gesture is ignored.
            if (e.Direction == SwipeDirection.Right && Device.RuntimePlatform == "iOS")
            {
                PopupNavigation.Instance.RemovePageAsync(this);
            }
        }
    }
}
