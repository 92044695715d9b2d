/*
 * Adds a branch's product to the user's cart from this popup page, and also opens the branch on a
 * map or shows its weekly schedule. AddProducto checks guest status, network, availability and
 * stock, then checks delivery coverage for the favorite address, loads the branch cart and
 * compares stock against what is already in it. Products with no complements go to a quantity
 * popup (ShowPopUpComentario); others open ProductDetailPage (ShowDetailPageComplementos).
 * App.isPageOpen is shared state that blocks a second add flow while one is open; the popups or
 * their Disappearing handlers clear it. AddProduct sends the item to CarritoHelper and, on
 * success, records one CuponCarrito row per branch and raises UpdateTotalsEvent.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using static Velnobex.Models.DisponibilidadSucursal;
using Velnobex.Services;
using Velnobex.ViewModels;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Redesign
{
    public partial class ProductsPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region Metodos
        /// <summary>
        /// obj is cast with as, so a null or non-SucursalProducto argument makes producto null, and
        /// the exception from the next access is caught and logged below.
        /// </summary>
        private async void AddProducto(object obj)
        {
            // Guests only get the invitation popup; nothing else runs.
            if (AppEnvironment.UserInvitado)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpInvitado());
                return;
            }
            // The loader is created outside the try block so the final removal at the end can
            // reach it, but it is pushed only once the add flow actually starts.
            var loader = Methods.Loader();
            try
            {
                // Returns from inside the try block skip the trailing loader removal, which is
                // fine because the loader has not been pushed yet.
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
                // Acts as a re-entrancy guard: while a previous add flow is open, a tap does
                // nothing and falls through to the loader cleanup.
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
                    // List.Find returns the first address flagged favorite, or null when none is.
                    var DireccionFavorita = AppEnvironment.LogInCliente.MiUsuario.Direcciones.Find((arg) => arg.favorita == true);
                    if (DireccionFavorita == null)
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        App.isPageOpen = false;
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona una dirección de entrega favorita", Views.Popups.Type.Warning));
                        return;
                    }
                    var objeto_Request = new DisponibilidadHorarioSucursal
                    {
                        idSocio = AppEnvironment.IdSocio,
                        latitud = (float)DireccionFavorita?.latitud,
                        longitud = (float)DireccionFavorita?.longitud
                    };
                    var transValidate = await InformacionController.GetDisponibilidadDelivery(objeto_Request);
                    if (!transValidate.IsSuccess())
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        App.isPageOpen = false;
                        return;
                    }
                    // Only the first availability entry is read; an empty result list throws and
                    // ends in the catch below.
                    if (!transValidate.Result.Result[0].status)
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        var pageNoService = new PopUpNoServiceDelivery(transValidate.Result.Result[0]);
                        await
                        PopupNavigation.Instance.PushAsync(pageNoService);
                        // The handler is attached after the push, and App.isPageOpen is left true
                        // until this popup disappears.
                        pageNoService.Disappearing += PageNoService_Disappearing;
                        return;
                    }
                    CarritoDetalle productCarrito = null;
                    var carritoStatus = await CarritoHelper.GetCarrito(producto.id_sucursal);
                    bool status = carritoStatus.Item1;
                    var carrito = carritoStatus.Item2;
                    var code = carritoStatus.Item3;
                    // Only the SUCCESS and the two failure combinations are handled; any other
                    // status/code pair continues with productCarrito null, so the cart stock check
                    // below is skipped.
                    if (status && code == CarritoHelper.STATUS_CODE.SUCCESS)
                    {
                        productCarrito = carrito?.carritoDetalle?.Find(prod => prod.id_producto == producto.ID);
                    }
                    else if (!status && code == CarritoHelper.STATUS_CODE.ERROR)
                    {
                        Console.WriteLine("OCURRIO UN ERROR AL INTENTAR EJECUTAR LA PETICIÓN");
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        App.isPageOpen = false;
                        return;
                    }
                    else if (!status && code == CarritoHelper.STATUS_CODE.UNDIFINE)
                    {
                        Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN");
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        App.isPageOpen = false;
                        return;
                    }

                    // Example: stock 5 with 5 units already in the cart marks the product sin
                    // existencias, so later taps stop at the sinExistencias check near the top.
                    if (!producto.venderSinStock && productCarrito != null)
                    {

                        if (productCarrito.producto.cantidad >= producto.stock)
                        {
                            App.isPageOpen = false;
                            producto.action = false;
                            producto.sinExistencias = true;
                            var dialog = new AlertDialog("Sin más productos en existencia", Views.Popups.Type.Warning);
                            PopupNavigation.Instance.PushAsync(dialog);
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            return;
                        }
                    }

                    var transComplementos = await InformacionController.GetComplementosProducto(producto.ID);

                    if (!transComplementos.IsSuccess())
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        var dialog = new AlertDialog("Ocurrió un error en el servidor, intenta nuevamente", Views.Popups.Type.Warning);
                        PopupNavigation.Instance.PushAsync(dialog);
                        App.isPageOpen = false;
                        return;
                    }

                    // Neither popup call is awaited, so control reaches the loader removal right
                    // away while App.isPageOpen stays true until the popup clears it.
                    if (transComplementos.Result.Count() == 0)
                    {
                        ShowPopUpComentario(producto, carrito);
                    }
                    else
                    {
                        ShowDetailPageComplementos(producto, transComplementos.Result, carrito);
                    }
                }
            }
            catch (Exception ex)
            {
                // Clearing the flag after logging keeps a failure from blocking every later add.
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "AddProducto"));

                App.isPageOpen = false;
            }
            try
            {
                // Reached also when the loader was never pushed because App.isPageOpen was already
                // set; any exception from the removal is ignored.
                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Releases the add-flow guard once the no-coverage popup closes.
        /// </summary>
        private void PageNoService_Disappearing(object sender, EventArgs e)
        {
            App.isPageOpen = false;
        }

        /// <summary>
        /// ViewDetailProducto keeps a second detail page from opening on repeated taps; it is reset
        /// when the page disappears or an error occurs.
        /// </summary>
        private async void ShowDetailPageComplementos(SucursalProducto producto, List<ProductoComplementos> listComplementos, Carrito carrito)
        {
            try
            {
                if (ViewDetailProducto)
                {
                    return;
                }

                if (AppEnvironment.UserInvitado)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado());
                    ViewDetailProducto = false;
                    return;
                }
                ViewDetailProducto = true;
                var listComplementosTemp = new List<ProductoComplementos>();


                // Copies the list product into the model the detail page expects, passing the
                // current cart so the page can work against it; FotoSucursal is left empty.
                var productoDetalle = new ProductoDetalle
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

                // The complements go into a new list, so the detail model does not share the
                // caller's list instance, though the items are the same objects.
                listComplementosTemp.AddRange(listComplementos);
                productoDetalle.complementosProductos = listComplementosTemp;
                var pageDetail = new ProductDetailPage(productoDetalle, false, productoDetalle.esFavorito, 0L);


                await PopupNavigation.Instance.PushAsync(pageDetail);


                // When the detail page closes, its favorite state is copied back to the list item,
                // both guards are cleared and totals are refreshed.
                pageDetail.Disappearing += (object sender, EventArgs e) =>
                {
                    producto.esFavorito = productoDetalle.esFavorito;
                    App.isPageOpen = false;
                    ViewDetailProducto = false;
                    UpdateTotalsEvent?.Invoke();
                };
            }
            catch (Exception ex)
            {
                // Both guards are cleared so a failed open does not lock out later taps.
                ViewDetailProducto = false;
                App.isPageOpen = false;
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "DetalleProducto"));
            }
        }

        /// <summary>
        /// Builds the quantity/comment popup and wires its events before pushing it.
        /// </summary>
        private async Task ShowPopUpComentario(SucursalProducto producto, Carrito carrito)
        {
            if (AppEnvironment.UserInvitado)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpInvitado());
                return;
            }
            // The existing cart line is looked up once, when the popup opens; cart changes made
            // while it is open are not seen by the stock check below.
            var existProduct = carrito?.carritoDetalle?.Find(detalle => detalle.id_producto == producto.ID);
            var addProduct = new PopUpAddProduct(producto.nombre, producto.stock, producto.venderSinStock, producto.ID, producto.esFavorito, producto.id_sucursal);
            // Only the No event is handled here: it closes the popup and releases the add-flow
            // guard.
            addProduct.Evento += (ev) =>
            {
                if (ev == PopUpAddProduct.Event.No)
                {
                    PopupNavigation.Instance.RemovePageAsync(addProduct);
                    App.isPageOpen = false;
                }
            };

            // Calls with resultSended false are ignored.
            addProduct.insertComentario += (string comentario, int cantidad, bool resultSended, bool isFavorite) =>
            {
                if (!resultSended)
                {
                    return;
                }
                resultSended = false;

                producto.comentario = comentario;
                producto.esFavorito = isFavorite;

                if (!producto.venderSinStock && existProduct != null)
                {

                    // Example: stock 10 with 7 in the cart; asking for 4 gives 11 > 10 and is
                    // rejected, while 3 gives exactly 10 and is allowed.
                    if (cantidad + existProduct.producto.cantidad > producto.stock)
                    {
                        var dialog = new AlertDialog("La cantidad deseada es mayor a la cantidad disponible por el negocio para este producto", Views.Popups.Type.Warning);
                        PopupNavigation.Instance.PushAsync(dialog);
                        PopupNavigation.Instance.RemovePageAsync(addProduct);
                        App.isPageOpen = false;
                        return;
                    }
                }
                // AddProduct is async void and not awaited, so the popup is removed and the guard
                // cleared while the add request is still running.
                AddProduct(carrito, producto, cantidad);
                App.isPageOpen = false;
                PopupNavigation.Instance.RemovePageAsync(addProduct);
            };

            addProduct.UpdateProductFavorite += (bool IsFavorite) =>
            {
                producto.esFavorito = IsFavorite;
            };

            // Totals are refreshed whenever the popup closes, whether or not anything was added.
            addProduct.Disappearing += (object sender, EventArgs e) =>
            {
                UpdateTotalsEvent?.Invoke();
            };
            await PopupNavigation.Instance.PushAsync(addProduct);
        }

        /// <summary>
        /// Shows its own loader, sends one new cart item and refreshes totals only on success.
        /// </summary>
        private async void AddProduct(Carrito carrito, SucursalProducto _producto, int cantidad)
        {
            var loader = Methods.Loader();
            await PopupNavigation.Instance.PushAsync(loader);
            try
            {
                // A fresh GUID becomes the local _ID, while IDServer keeps the server product id.
                var idProducto = Guid.NewGuid().ToString();
                var producto = new Producto
                {
                    _ID = idProducto,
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
                var status = false;
                var message = "";
                var code = CarritoHelper.STATUS_CODE.ERROR;
                (status, message, code) = await CarritoHelper.AgregarItem(producto, null);
                if (status && code == CarritoHelper.STATUS_CODE.SUCCESS)
                {
                    // The branch cart record is saved only after the server accepted the item.
                    SaveCarritoSucursal(carrito, producto);
                    UpdateTotalsEvent?.Invoke();
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Producto agregado correctamente", Views.Popups.Type.Success));
                }
                else if (!status && code == CarritoHelper.STATUS_CODE.UNDIFINE)
                {
                    // Failures are only written to the console; the user sees no message.
                    Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN: " + message);
                }
                else if (status && code == CarritoHelper.STATUS_CODE.ERROR)
                {
                    Console.WriteLine("OCURRIO UN ERROR CON EL PROCESO DE ARMADO DEL CARRITO Y/O PRODUCTOS: " + message);
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "AddProduct"));
            }
            // Runs after both success and a caught exception.
            await PopupNavigation.Instance.RemovePageAsync(loader);
        }

        /// <summary>
        /// Keeps at most one CuponCarrito row per branch: a row is inserted only when none exists
        /// for id_sucursal, and an existing row is never updated.
        /// </summary>
        private void SaveCarritoSucursal(Carrito carrito, Producto producto)
        {
            var existProductState = new CuponCarrito()
            {
                id_sucursal = producto.id_sucursal,
                id_carrito = carrito?.ID ?? 0

            };
            var cuponPago = DAO.CuponCarritoDAO.Instance.Collection.FindOne(x => x.id_sucursal == producto.id_sucursal);
            if (cuponPago == null)
            {
                CuponCarritoDAO.Instance.Collection.Insert(existProductState);
            }
        }


        /// <summary>
        /// Without internet the shake animation runs; with a connection the click does nothing.
        /// </summary>
        private void TryConnection_Clicked(object sender, EventArgs e)
        {
            if (NetworkService.NetworkStatus != NetworkAccess.Internet)
            {
                ShakeCommand.Execute(null);
                return;
            }
        }

        /// <summary>
        /// OpenMap stops a second tap from launching the map while a launch is in progress; it is
        /// reset only after OpenAsync returns.
        /// </summary>
        private async void OpenMap_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!OpenMap)
                {
                    OpenMap = true;
                    // The branch coordinates are cast to double for Location; a null value would
                    // throw and be ignored by the empty catch.
                    var location = new Location((double)sucursal.latitud, (double)sucursal.longitud);
                    var options = new MapLaunchOptions
                    {
                        Name = sucursal.sucursal ?? "",
                        NavigationMode = NavigationMode.Driving
                    };
                    await Map.OpenAsync(location, options);
                    OpenMap = false;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Shows the branch's weekly schedule popup, passing only the schedule and the branch name.
        /// </summary>
        private async void OpenSchedule_Tapped(object sender, EventArgs e)
        {
            try
            {
                var sucursalTemp = new SucursalSearchResponse
                {
                    HorarioSemanal = sucursal.HorarioSemanal,
                    sucursal = sucursal.sucursal
                };

                // With no schedule entries nothing opens.
                if (sucursal.HorarioSemanal != null && sucursal.HorarioSemanal.Count > 0)
                {
                    //validar para que no este doblemente la popup, con doble click
                    var page = PopupNavigation.Instance.PopupStack.FirstOrDefault(x => x.GetType() == typeof(HorarioSucursal));
                    if (page != null)
                    {
                        return;
                    }

                    // Any exception during the check or push is ignored by the catch below.
                    await PopupNavigation.Instance.PushAsync(new HorarioSucursal(sucursalTemp));
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion
    }
}
