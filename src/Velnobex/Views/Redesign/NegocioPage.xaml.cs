/*
 * Handles user actions on a branch's product page: closing by swipe on iOS, opening the cart,
 * adding a product to the cart, and opening the branch's map location or weekly schedule. Adding a
 * product runs a chain of checks in AddProducto: guest user, network, availability, delivery
 * coverage for the favorite address, the saved cart and stock. It then opens either a quantity and
 * comment popup or a full detail page, depending on whether the product has complements. Several
 * flags (OpenCarrito, ExecuteSwipe, ViewDetailProducto, OpenMap and the app-wide App.isPageOpen)
 * block repeated taps, and each path that sets one is expected to clear it. UpdateTotalsEvent is
 * raised whenever the cart may have changed, so listeners can refresh totals.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LiteDB;
using Xamarin.Forms;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using static Velnobex.Models.DisponibilidadSucursal;
using ZXing.Mobile;
using Rg.Plugins.Popup.Pages;
using System.Timers;
using Velnobex.Services;
using Velnobex.Views.Popups;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Redesign
{
    public partial class NegocioPage : ContentPage
    {   
        /// <summary>
        /// Only right swipes do anything. ExecuteSwipe acts as a guard so that a burst of swipe
        /// events cannot call Close more than once.
        /// </summary>
        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            if (e.Direction == SwipeDirection.Right)
            {
                if (!ExecuteSwipe)
                {
                    return;
                }

                // The flag is cleared before Close so that a second swipe arriving while the page
                // closes returns at the guard above.
                ExecuteSwipe = false;

                // Closing the page and re-arming the flag both happen only on iOS.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Close();
                    ExecuteSwipe = true;
                }
            }
        }

        /// <summary>
        /// Opens the cart popup. OpenCarrito is false while the push is in progress, so a second
        /// tap during that time returns immediately. Guest users see the invitation popup instead
        /// of the cart.
        /// </summary>
        private async void GoToShop(object sender, EventArgs e)
        {
            if (!OpenCarrito)
            {
                return;
            }

            if (AppEnvironment.UserInvitado)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                OpenCarrito = true;
                return;
            }

            OpenCarrito = false;
            Views.Popups.ShoppingCarV2 shoppingCarPage = new Views.Popups.ShoppingCarV2();
            // Totals are recalculated when the cart popup closes, because the user may have
            // changed quantities or removed items there.
            shoppingCarPage.Disappearing += (object o, EventArgs s) =>
            {
                UpdateTotalsEvent?.Invoke();
            };
            shoppingCarPage.UpdateProdutosListener += ShoppingCarPage_UpdateProdutosListener;
            await PopupNavigation.Instance.PushAsync(shoppingCarPage, true);
            // The guard is re-armed as soon as the push completes, not when the cart closes, so it
            // only covers the push itself.
            OpenCarrito = true;
        }

        private async void ShoppingCarPage_UpdateProdutosListener(Guid id_socio, Guid id_sucursal)
        {
        }

        /// <summary>
        /// Runs the checks that come before adding a product to the cart. The loader is created
        /// before the try block so that the finally block can attempt to remove it on every exit
        /// path. Because many paths remove it earlier, the removal in finally is wrapped in its own
        /// try with an empty catch.
        /// </summary>
        async void AddProducto(object obj)
        {
            if (AppEnvironment.UserInvitado)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                return;
            }

            PopupPage loader = Methods.Loader();
            try
            {
                if (Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.None)
                {
                    return;
                }

                // If obj is not a SucursalProducto, the cast yields null. The next line then
                // throws, and the catch below logs the exception and releases the guard.
                var producto = obj as SucursalProducto;


                if (!producto.IsAvailable)
                {
                    return;
                }

                if (producto.sinExistencias)
                {
                    return;
                }

                // App.isPageOpen is shared across the app and blocks a second add flow. Once it is
                // set, every exit must clear it: the early returns below,
                // PageNoService_Disappearing, the add-product popup handlers, or the detail page's
                // Disappearing handler.
                if (App.isPageOpen)
                {
                    return;
                }

                App.isPageOpen = true;

                if (AppEnvironment.UserInvitado)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                    App.isPageOpen = false;
                    return;
                }
                
                await PopupNavigation.Instance.PushAsync(loader);

                // Uses the first address marked favorita in the logged-in user's list. If none is
                // marked, it falls back to Methods.GetMyAdress for the current user id.
                DireccionCliente favorite = AppEnvironment.LogInCliente.MiUsuario.Direcciones.Find(x => x.favorita) ?? Methods.GetMyAdress(AppEnvironment.MiUsuario.id_usuario);

                if (favorite == null)
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    App.isPageOpen = false;
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona una dirección de entrega favorita", Views.Popups.Type.Warning));
                    return;
                }

                // Asks the server whether the current socio can deliver to the favorite address's
                // coordinates.
                DisponibilidadHorarioSucursal request = new DisponibilidadHorarioSucursal()
                {
                    idSocio = AppEnvironment.IdSocio,
                    latitud = (float)favorite?.latitud,
                    longitud = (float)favorite?.longitud
                };
                Clases.Transaction<Clases.Transaction<List<DisponibilidadHorarioSucursalV2>>> transValidate = await InformacionController.GetDisponibilidadDelivery(request);

                if (!transValidate.IsSuccess())
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    App.isPageOpen = false;
                    return;
                }
                // Only the first entry of the inner result list is checked. A false status means
                // there is no delivery to this address, and that entry is passed to the no-service
                // popup.
                if (!transValidate.Result.Result[0].status)
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);

                    PopUpNoServiceDelivery pageNoService = new PopUpNoServiceDelivery(transValidate.Result.Result[0]);
                    await PopupNavigation.Instance.PushAsync(pageNoService, true);
                    // App.isPageOpen stays true while the no-service popup is shown. It is
                    // released in PageNoService_Disappearing when the popup closes.
                    pageNoService.Disappearing += PageNoService_Disappearing;
                    return;
                }

                CarritoDetalle productCarrito = null;
                // Loads the saved cart for the product's branch and finds this product's line in
                // it. Status combinations not handled below fall through with productCarrito null,
                // so the flow continues as if the product were not yet in the cart.
                var (carritoSavedSuccess, carritoSaved, carritoStatus) = await CarritoHelper.GetCarrito(producto.id_sucursal);
                if (carritoSavedSuccess && carritoStatus == CarritoHelper.STATUS_CODE.SUCCESS)
                {
                    productCarrito = carritoSaved?.carritoDetalle?.Find(prod => prod.id_producto == producto.ID);
                }
                else
                {
                    if (!carritoSavedSuccess && carritoStatus == CarritoHelper.STATUS_CODE.ERROR)
                    {
                        Console.WriteLine("OCURRIO UN ERROR AL INTENTAR EJECUTAR LA PETICIÓN");
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        App.isPageOpen = false;
                        return;
                    }
                    else if (!carritoSavedSuccess && carritoStatus == CarritoHelper.STATUS_CODE.NEED_LOGIN)
                    {
                        Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN");
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        App.isPageOpen = false;
                        return;
                    }
                }

                // Blocks adding more when stock is enforced and the cart already holds the full
                // stock. For example, with stock 5 and 5 in the cart, 5 >= 5 blocks the add.
                // Setting sinExistencias makes later taps on this item return early at the check
                // near the top.
                if (!producto.venderSinStock && productCarrito != null && productCarrito.producto.cantidad >= producto.stock)
                {
                    App.isPageOpen = false;
                    producto.action = false;
                    producto.sinExistencias = true;

                    AlertDialog alert = new AlertDialog("Sin más productos en existencia", Views.Popups.Type.Warning);
                    PopupNavigation.Instance.PushAsync(alert);
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    return;
                }

                // The complements decide which UI opens. With none, a simple quantity and comment
                // popup is shown; with one or more, the full detail page is shown. Both receive
                // the cart loaded above.
                var getComplementos = await InformacionController.GetComplementosProducto(producto.ID);
                if (!getComplementos.IsSuccess())
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);

                    AlertDialog alert = new AlertDialog("Ocurrió un error en el servidor, intenta nuevamente", Views.Popups.Type.Warning);
                    PopupNavigation.Instance.PushAsync(alert);
                    App.isPageOpen = false;
                    return;
                }

                if (getComplementos.Result.Count() == 0)
                {
                    ShowPopUpComentario(producto, carritoSaved);
                }
                else
                {
                    ShowDetailPageComplementos(producto, getComplementos.Result, carritoSaved);
                }
            }
            catch (Exception ex)
            {
                // Logs the failure with the device information and releases the guard so the user
                // can tap again.
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "AddProducto"));
                App.isPageOpen = false;
            }
            finally
            {
                try
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Releases the app-wide add guard once the no-service popup has closed.
        /// </summary>
        private void PageNoService_Disappearing(object sender, EventArgs e)
        {
            App.isPageOpen = false;
            return;
        }

        /// <summary>
        /// Copies the list item and the cart into a ProductoDetalle and opens ProductDetailPage
        /// with the complements. ViewDetailProducto prevents a second detail page from opening
        /// while one is shown.
        /// </summary>
        async void ShowDetailPageComplementos(SucursalProducto producto, List<ProductoComplementos> listComplementos, Carrito carrito)
        {
            try
            {
                if (ViewDetailProducto)
                {
                    return;
                }

                if (AppEnvironment.UserInvitado)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                    ViewDetailProducto = false;
                    return;
                }

                ViewDetailProducto = true;
                List<ProductoComplementos> complementosProductos = new List<ProductoComplementos>();
            
                ProductoDetalle productoDetalle = new ProductoDetalle()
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

                complementosProductos.AddRange(listComplementos);
                productoDetalle.complementosProductos = complementosProductos;

                ProductDetailPage pageDetail = new ProductDetailPage(productoDetalle, false, productoDetalle.esFavorito, 0L);
                await PopupNavigation.Instance.PushAsync(pageDetail, true);

                // The handler is attached after the push has been awaited. When the page closes,
                // it copies the favorite state back to the list item, clears both guards and
                // refreshes totals.
                pageDetail.Disappearing += (sender, e) =>
                {
                    producto.esFavorito = productoDetalle.esFavorito;
                    App.isPageOpen = false;
                    ViewDetailProducto = false;
                    UpdateTotalsEvent?.Invoke();
                };
            }
            catch (Exception ex)
            {
                ViewDetailProducto = false;
                App.isPageOpen = false;
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "DetalleProducto"));
            }
        }

        /// <summary>
        /// Opens the quantity and comment popup for products with no complements. existProduct is
        /// taken from the cart passed in when the popup opens, so the later stock check uses that
        /// copy of the cart.
        /// </summary>
        async Task ShowPopUpComentario(SucursalProducto producto, Carrito carrito)
        {
            if (AppEnvironment.UserInvitado)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                return;
            }

            CarritoDetalle existProduct = carrito?.carritoDetalle?.Find(detalle => detalle.id_producto == producto.ID);
            
            PopUpAddProduct addProduct = new PopUpAddProduct(producto.nombre, producto.stock, producto.venderSinStock, producto.ID, producto.esFavorito, producto.id_sucursal);

            // Choosing No closes the popup and releases the app-wide guard without adding
            // anything.
            addProduct.Evento += (PopUpAddProduct.Event ev) =>
            {
                if (ev == PopUpAddProduct.Event.No)
                {
                    PopupNavigation.Instance.RemovePageAsync(addProduct);
                    App.isPageOpen = false;
                }
            };

            addProduct.insertComentario += (string comentario, int cantidad, bool resultSended, bool isFavorite) =>
            {
                if (!resultSended)
                {
                    return;
                }

                resultSended = false;

                producto.comentario = comentario;
                producto.esFavorito = isFavorite;

                // Rejects quantities that would exceed stock when stock is enforced. For example,
                // with stock 10 and 7 in the cart, a request for 4 gives 11 > 10 and is rejected,
                // while a request for 3 gives 10 and is allowed.
                if (!producto.venderSinStock && existProduct != null && existProduct.producto.cantidad + cantidad > producto.stock)
                {
                    AlertDialog alert = new AlertDialog("La cantidad deseada es mayor a la cantidad disponible por el negocio para este producto", Views.Popups.Type.Warning);
                    PopupNavigation.Instance.PushAsync(alert);

                    PopupNavigation.Instance.RemovePageAsync(addProduct);
                    App.isPageOpen = false;
                    return;
                }

                // AddProduct is async void and is not awaited, so the guard is released and the
                // popup removed while the add request runs behind its own loader.
                AddProduct(carrito, producto, cantidad);
                App.isPageOpen = false;
                PopupNavigation.Instance.RemovePageAsync(addProduct);
            };

            // A favorite change made in the popup is reflected on the list item even if the user
            // never adds the product.
            addProduct.UpdateProductFavorite += (bool IsFavorite) =>
            {
                producto.esFavorito = IsFavorite;
            };

            await PopupNavigation.Instance.PushAsync(addProduct);
        }

        /// <summary>
        /// Builds a cart Producto with a fresh local GUID in _ID and the server id in IDServer,
        /// then sends it through CarritoHelper.AgregarItem. On success it records the branch's
        /// cart-coupon row, raises UpdateTotalsEvent, shows a success alert and calls
        /// Listener_UpdateTotalsEvent.
        /// </summary>
        async void AddProduct(Carrito carrito, SucursalProducto _producto, int cantidad)
        {
            PopupPage loader = Methods.Loader();
            await PopupNavigation.Instance.PushAsync(loader);

            try
            {
                string ProductID = Guid.NewGuid().ToString();

                Producto producto = new Producto()
                {
                    _ID = ProductID,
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

                var (resultAddItem, messageAddItem, statusAdd) = await CarritoHelper.AgregarItem(producto);
                if (resultAddItem && statusAdd == CarritoHelper.STATUS_CODE.SUCCESS)
                {
                    SaveCarritoSucursal(carrito, producto);
                    UpdateTotalsEvent?.Invoke();
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Producto agregado correctamente", Views.Popups.Type.Success));
                    Listener_UpdateTotalsEvent();
                }
                else
                {
                    // Failures are written only to the console, and the user sees no alert for
                    // them.
                    if (!resultAddItem && statusAdd == CarritoHelper.STATUS_CODE.NEED_LOGIN)
                    {
                        Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN: " + messageAddItem);
                    }
                    else if (resultAddItem && statusAdd == CarritoHelper.STATUS_CODE.ERROR)
                    {
                        Console.WriteLine("OCURRIO UN ERROR CON EL PROCESO DE ARMADO DEL CARRITO Y/O PRODUCTOS: " + messageAddItem);
                    }
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "AddProduct"));
            }

            // The loader is removed after the try/catch, so it is taken down after success,
            // failure or a logged exception.
            await PopupNavigation.Instance.RemovePageAsync(loader);
        }

        /// <summary>
        /// Stores a CuponCarrito for the product's branch in the LiteDB collection. This method
        /// inserts a row only when none exists for that id_sucursal. id_carrito is 0 when no cart
        /// was passed in.
        /// </summary>
        void SaveCarritoSucursal(Carrito carrito, Producto producto)
        {
            CuponCarrito cuponCarrito = new CuponCarrito()
            {
                id_sucursal = producto.id_sucursal,
                id_carrito = carrito?.ID ?? 0
            };

            var exist = CuponCarritoDAO.Instance.Collection.FindOne(x => x.id_sucursal == producto.id_sucursal) != null;
            if (!exist)
            {
                CuponCarritoDAO.Instance.Collection.Insert(cuponCarrito);
            }
        }

        /// <summary>
        /// While offline, runs ShakeCommand on the page. When online, the tap does nothing.
        /// </summary>
        void TryConnection_Clicked(object sender, EventArgs e)
        {
            if (NetworkService.NetworkStatus != NetworkAccess.Internet)
            {
                ShakeCommand.Execute(null);
                return;
            }
        }

        /// <summary>
        /// Opens the device's maps app with driving navigation to the branch coordinates, using an
        /// empty name when the branch has none. OpenMap prevents a second launch while one is in
        /// progress.
        /// </summary>
        async void OpenMap_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!OpenMap)
                {
                    OpenMap = true;

                    var location = new Location((double)sucursal.latitud, (double)sucursal.longitud);
                    var options = new MapLaunchOptions { Name = sucursal.sucursal ?? "", NavigationMode = NavigationMode.Driving };

                    await Xamarin.Essentials.Map.OpenAsync(location, options);

                    OpenMap = false;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds a minimal SucursalSearchResponse holding only the weekly schedule and the branch
        /// name for the HorarioSucursal popup. Nothing opens when the schedule is null or empty.
        /// </summary>
        async void OpenSchedule_Tapped(object sender, EventArgs e)
        {
            try
            {
                SucursalSearchResponse sucursal = new SucursalSearchResponse
                {
                    HorarioSemanal = this.sucursal.HorarioSemanal,
                    sucursal = this.sucursal.sucursal
                };

                if (sucursal.HorarioSemanal != null && sucursal.HorarioSemanal.Count > 0)
                {
                    // The popup stack is searched for an existing HorarioSucursal so that repeated
                    // taps do not stack a second copy.
                    var isPopupOpened = PopupNavigation.Instance.PopupStack
                        .FirstOrDefault(x => x.GetType() == typeof(HorarioSucursal));

                    if (isPopupOpened != null)
                        return;


                    await PopupNavigation.Instance.PushAsync(new HorarioSucursal(sucursal));
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
