/*
 * Handles the home page's actions that reach out from the header: adding a product picked from a
 * banner to the cart, opening a branch, resolving the delivery address and filling in the user
 * greeting. A banner product goes through a delivery-availability check, a product fetch and a
 * stock check against the cart. It then goes either to ShowPopUpComentario, which leads to
 * AddProduct and SaveCarritoSucursal, or to ShowDetailPageComplementos. The validateType and
 * OpenBannerAction flags are shared guards that stop a second tap from starting the same flow, so
 * each path resets them when it finishes. A loader popup is pushed before slow calls and must be
 * removed on every exit. UpdateTotalsEvent is raised after the cart changes or a child page
 * closes, so the home totals refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.Clases;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velnobex.DAO;
using Plugin.Media;
using System.Collections.ObjectModel;
using Velnobex.Helpers;
using Xamarin.Forms.GoogleMaps;
using Velnobex.Services;
using Velnobex.Views.Popups;
using Velnobex.ViewModels.Redesign;
using LiteDB;
using Velnobex.Models.Carrito;
using Rg.Plugins.Popup.Pages;

namespace Velnobex.Views.Redesign
{
    public partial class Home : ContentPage
    {
        /// <summary>
        /// Adds a product chosen from a banner. A guest only gets the invitation popup. For other
        /// users it checks that delivery reaches their favourite address, loads the product and
        /// compares stock with what is already in the cart, then opens the right add-to-cart
        /// screen. Most exits clear OpenBannerAction, and validateType is set back to true at the
        /// end whether or not the product was added.
        /// </summary>
        private async void AddProductoFromBanner(int? id_producto)
        {
            var loader = Methods.Loader();
            try
            {
                if (AppEnvironment.UserInvitado)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                    OpenBannerAction = false;
                    return;
                }
                else
                {
                    // The favourite address comes from the logged-in client's list first, with
                    // Methods.GetMyAdress as the fallback. If neither gives an address, the float
                    // casts on the null coordinates throw and the catch block ends the action.
                    var direccionFavorita = AppEnvironment.LogInCliente.MiUsuario.Direcciones.Find(x => x.favorita) ?? Methods.GetMyAdress(AppEnvironment.MiUsuario.id_usuario);
                    var transDispo = await InformacionController.GetDisponibilidadDelivery(new DisponibilidadSucursal.DisponibilidadHorarioSucursal
                    {
                        idSocio = AppEnvironment.IdSocio,
                        latitud = (float)direccionFavorita?.latitud,
                        longitud = (float)direccionFavorita?.longitud
                    });
                    if (!transDispo.IsSuccess())
                    {
                        OpenBannerAction = false;
                        return;
                    }
                    // Only the first entry of the availability result is read. A false status
                    // means delivery does not reach that location, and that entry is handed to the
                    // popup that explains it.
                    if (!transDispo.Result.Result[0].status)
                    {
                        PopUpNoServiceDelivery noServiceDeliverypage = new PopUpNoServiceDelivery(transDispo.Result.Result[0]);
                        await PopupNavigation.Instance.PushAsync(noServiceDeliverypage, true);
                        OpenBannerAction = false;
                        return;
                    }
                    else
                    {

                        var transProd = await InformacionController.GetProductoByID((int)id_producto);
                        if (transProd.IsSuccess())
                        {
                            if (transProd.Result.IsSuccess())
                            {
                                var producto = transProd.Result.Result;
                                // A product the server already marks as out of stock is rejected
                                // here, before the loader is pushed, so this exit has no loader to
                                // remove.
                                if (producto.sinExistencias)
                                {
                                    await PopupNavigation.Instance.PushAsync(new AlertDialog("El producto no se tiene existencias", Views.Popups.Type.Error, false), true);
                                    OpenBannerAction = false;
                                    return;
                                }
                                CarritoDetalle productCarrito = null;
                                // The loader is shown only from this point on, so every later
                                // return must remove it.
                                await PopupNavigation.Instance.PushAsync(loader, true);
                                // GetCarrito returns a tuple of success flag, cart and status code
                                // for the product's branch.
                                var isSucess = await CarritoHelper.GetCarrito(producto.id_sucursal);
                                var isSuccess = isSucess.Item1;
                                var Carrito = isSucess.Item2;
                                var code = isSucess.Item3;
                                // The cart is searched for an existing line of this product only
                                // when the call succeeded with SUCCESS. The two error combinations
                                // below stop the flow. Any other combination continues with
                                // productCarrito left null, which skips the stock check.
                                if (isSuccess && code == CarritoHelper.STATUS_CODE.SUCCESS)
                                {
                                    productCarrito = Carrito?.carritoDetalle?.Find(prod => prod.id_producto == producto.ID);
                                }
                                else
                                {
                                    if (!isSuccess && code == CarritoHelper.STATUS_CODE.ERROR)
                                    {
                                        Console.WriteLine("OCURRIO UN ERROR AL INTENTAR EJECUTAR LA PETICIÓN");
                                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                                        OpenBannerAction = false;
                                        return;
                                    }
                                    else if (!isSuccess && code == CarritoHelper.STATUS_CODE.ErrorResponse)
                                    {
                                        Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN");
                                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                                        OpenBannerAction = false;
                                        return;
                                    }
                                }

                                // This limit applies only when the product cannot be sold without
                                // stock and is already in the cart. With stock 5 and 5 already in
                                // the cart, 5 >= 5 blocks the add and marks the product as out of
                                // stock locally.
                                if (!producto.venderSinStock && productCarrito != null)
                                {
                                    if (productCarrito.producto.cantidad >= producto.stock)
                                    {
                                        OpenBannerAction = false;
                                        producto.action = false;
                                        producto.sinExistencias = true;
                                        var alertDialog = new AlertDialog("Sin más productos en existencia", Views.Popups.Type.Warning, false);
                                        PopupNavigation.Instance.PushAsync(alertDialog, true);
                                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                                        return;
                                    }
                                }
                                // The product's complements decide the next screen. An empty list
                                // leads to the simple quantity-and-comment popup; otherwise the
                                // detail page offers the complement options.
                                var transCompl = await InformacionController.GetComplementosProducto(producto.ID);
                                if (!transCompl.IsSuccess())
                                {
                                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                                    PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error en el servidor, intenta nuevamente", Views.Popups.Type.Warning, false), true);
                                    OpenBannerAction = false;
                                    return;
                                }
                                if (transCompl.Result.Count() == 0)
                                    ShowPopUpComentario(producto, Carrito);
                                else
                                    ShowDetailPageComplementos(producto, transCompl.Result, Carrito);
                                await PopupNavigation.Instance.RemovePageAsync(loader, true);
                                OpenBannerAction = false;
                            }
                            OpenBannerAction = false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                OpenBannerAction = false;
            }

            // Reached after the try or the catch, so the page-level guard is always released once
            // the banner flow ends.
            validateType = true;
        }
        /// <summary>
        /// Builds a ProductoDetalle from the branch product, gives it the complements and the
        /// current cart, and shows ProductDetailPage as a popup. The method does nothing while
        /// validateType is false. When the page closes, its favourite state is copied back onto the
        /// product, the open-page flag and guard are cleared, and UpdateTotalsEvent refreshes the
        /// home totals.
        /// </summary>
        private async void ShowDetailPageComplementos(SucursalProducto producto, List<ProductoComplementos> listComplementos, Carrito carrito)
        {
            ProductoDetalle productoDetalle;
            try
            {
                if (!validateType)
                    return;

                if (AppEnvironment.UserInvitado)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                    validateType = false;
                    return;
                }


                validateType = true;
                // A new list is filled from the fetched complements, so the detail model holds its
                // own list instance rather than the caller's.
                List<ProductoComplementos> productoComplementos = new List<ProductoComplementos>();
                productoDetalle = new ProductoDetalle()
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
                    carrito = carrito,
                };
                productoComplementos.AddRange(listComplementos);
                productoDetalle.complementosProductos = productoComplementos;
                var pageDetail = new ProductDetailPage(productoDetalle);
                await PopupNavigation.Instance.PushAsync(pageDetail, true);
                // The handler is attached after the popup has been pushed and runs on every
                // disappearance of the page.
                pageDetail.Disappearing += (sender, e) =>
                {
                    producto.esFavorito = productoDetalle.esFavorito;
                    App.isPageOpen = false;
                    validateType = true;
                    UpdateTotalsEvent?.Invoke();
                };
            }
            catch (Exception ex)
            {
                validateType = true;
                App.isPageOpen = false;
                // Failures are logged remotely with device info, and the guard flags are reset
                // first so the page stays usable.
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "DetalleProducto"));
            }
            validateType = true;
        }
        

        /**
         *  SHOW POPUP COMENTARIO
         */
        private async Task ShowPopUpComentario(SucursalProducto producto, Carrito carrito)
        {
            // Guests cannot add products, so they only see the invitation popup.
            if (AppEnvironment.UserInvitado)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                return;
            }
            /***********************************************/
            // Buscar en el carrito el producto presente. //
            var existProduct = carrito?.carritoDetalle?.Find(detalle => detalle.id_producto == producto.ID);
            /***********************************************/
            Views.Popups.PopUpAddProduct addProduct = new Views.Popups.PopUpAddProduct(producto.nombre, producto.stock, producto.venderSinStock, producto.ID, producto.esFavorito, producto.id_sucursal);
            // Only Event.No closes the popup from here; any other event value is ignored by this
            // handler.
            addProduct.Evento += (Views.Popups.PopUpAddProduct.Event ev) =>
            {
                if (ev != Views.Popups.PopUpAddProduct.Event.No)
                    return;
                PopupNavigation.Instance.RemovePageAsync(addProduct, true);
                App.isPageOpen = false;
            };
            // Runs when the user confirms. It stores the comment and favourite state on the
            // product, checks stock against the cart, then adds the product. With stock 10 and 7
            // already in the cart, asking for 4 gives 11 > 10, which shows the warning and adds
            // nothing; asking for 3 gives 10, which is allowed.
            addProduct.insertComentario += (comentario, cantidad, resultSended, isFavorite) =>
            {
                producto.comentario = comentario;
                producto.esFavorito = isFavorite;
                /**
                 * Antes de agregar el producto al carrito validar si ya existe el producto dentro del carrito y la sumatoria a agregar no supere el stock.
                 */
                if (!producto.venderSinStock && existProduct != null)
                {
                    if (cantidad + existProduct.producto.cantidad > producto.stock)
                    {
                        var alertDialog = new AlertDialog("La cantidad deseada es mayor a la cantidad disponible por el negocio para este producto", Views.Popups.Type.Warning, false);
                        PopupNavigation.Instance.PushAsync(alertDialog, true);
                        PopupNavigation.Instance.RemovePageAsync(addProduct, true);
                        App.isPageOpen = false;
                        return;
                    }
                }
                /**********************************/
                AddProduct(carrito, producto, cantidad);
                App.isPageOpen = false;
                PopupNavigation.Instance.RemovePageAsync(addProduct, true);
            };
            // Keeps the product's favourite flag in step with changes made inside the popup before
            // it is confirmed.
            addProduct.UpdateProductFavorite += delegate (bool IsFavorite)
            {
                producto.esFavorito = IsFavorite;
            };
            await PopupNavigation.Instance.PushAsync(addProduct, true);
        }
        /**
         *  AGREGAR PRODUCTO AL CARRITO
         */
        private async void AddProduct(Carrito carrito, SucursalProducto _producto, int cantidad)
        {
            var loader = Methods.Loader();
            await PopupNavigation.Instance.PushAsync(loader, true);
            try
            {
                // A fresh GUID string serves as the local item id, while IDServer keeps the
                // product's server id.
                string ID = Guid.NewGuid().ToString();
                Producto producto = new Producto
                {
                    _ID = ID,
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
                // These start values are overwritten by the deconstruction of the AgregarItem
                // result.
                var isSuccess = false;
                var error = "";
                var itemCode = CarritoHelper.STATUS_CODE.ERROR;
                (isSuccess, error, itemCode) = await CarritoHelper.AgregarItem(producto, null);
                if (isSuccess && itemCode == CarritoHelper.STATUS_CODE.SUCCESS)
                {
                    /**
                     * GUARDAR INFORMACION DEL CARRITO DEL PRODUCTO BURSADO
                     */
                    SaveCarritoSucursal(carrito, producto);
                    UpdateTotalsEvent?.Invoke();
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Producto agregado correctamente", Views.Popups.Type.Success, false), true);
                }
                else if (!isSuccess && itemCode == CarritoHelper.STATUS_CODE.ErrorResponse)
                    Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN: " + error);
                else if (isSuccess && itemCode == CarritoHelper.STATUS_CODE.ERROR)
                    Console.WriteLine("OCURRIO UN ERROR CON EL PROCESO DE ARMADO DEL CARRITO Y/O PRODUCTOS: " + error);
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "AddProduct"));
            }
            await PopupNavigation.Instance.RemovePageAsync(loader, true);
        }


        /// <summary>
        /// Keeps one CuponCarrito record per branch in the local LiteDB collection. A record is
        /// inserted only when none exists for that branch, so an existing one keeps its original
        /// cart id. A null cart is stored with id_carrito 0.
        /// </summary>
        private void SaveCarritoSucursal(Carrito carrito, Producto producto)
        {
            var cupon = new CuponCarrito { id_sucursal = producto.id_sucursal, id_carrito = carrito?.ID ?? 0 };

            var InDb = CuponCarritoDAO.Instance.Collection.FindOne(x => x.id_sucursal == producto.id_sucursal);
            if (InDb == null)
            {
                CuponCarritoDAO.Instance.Collection.Insert(cupon);
            }
        }
        /**
         *  FIN AGREGAR PRODUCTO AL CARRITO
         */
        private async void OpenSucursalFromBanner(Guid? idSucursal, Guid? idSocio)
        {
            var loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader, true);
                var transSucursal = await InformacionController.GetSucursalInfo((Guid)idSucursal);
                var tran = await InformacionController.GetDistanceBySuc((double)Direccion.latitud, (double)Direccion.longitud, (Guid)idSucursal);
                // If the distance call fails, the user sees an error alert, and the loader is
                // removed here because this return skips the removal at the end.
                if (!tran.IsSuccess())
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al descargar los datos de la sucursal, reintenta más tarde", Views.Popups.Type.Error, false), true);
                    ViewSucursalExecute = true;
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                    return;
                }
                var negocioPage = new NegocioPage(transSucursal.Result, tran.Result.Result);
                negocioPage.Disappearing += (sender, e) =>
                {
                    /**
                     * Actualizar el total e items del carrito al regresar al Home
                     */
                    UpdateTotalsEvent?.Invoke();
                };
                await Navigation.PushAsync(negocioPage);
                OpenBannerAction = false;
            }
            catch (Exception ex)
            {
                OpenBannerAction = false;
            }
            // Reached after a successful push or after the catch, so the loader is removed and the
            // guard released in both cases.
            await PopupNavigation.Instance.RemovePageAsync(loader, true);
            validateType = true;
        }
        private void SetMenuItems()
        {
            // These five labels define the order of the home menu tabs.
            var items = new List<string> { "Inicio", "Pedidos", "Favoritos", "Promos", "Mensajes" };
            menu.Children = items;
        }
        private void HandlerMessages()
        {
            try
            {
                // Both messages only refresh the unread-message count. The subscription is typed
                // on string senders, so only publishers that send with a string sender reach it.
                MessagingCenter.Subscribe<string>(this, MessagingCenterEnum.RefreshListHome.ToString(), (sender) =>
                {
                    GetNumMsjs();
                });
                MessagingCenter.Subscribe<string>(this, MessagingCenterEnum.UpdateIconChat.ToString(), (sender) =>
                {
                    GetNumMsjs();
                });
            }
            catch (Exception)
            {
            }
        }

        #region Datos del Usuario

        /// <summary>
        /// Fills the greeting and avatar. A guest gets "Invitado" and the default icon. Other users
        /// are greeted by name, and the full name is used only when the first-name field does not
        /// already contain the surname. For example, nombre "Ana Ruiz" with apellidos "Ruiz" gives
        /// "Hola, Ana Ruiz". A null surname counts as "", which every string contains, so the name
        /// alone is shown. lblSaludo always shows the first-name field only.
        /// </summary>
        private void SetValuesUser()
        {
            try
            {
                if (AppEnvironment.UserInvitado)
                {
                    vm.NombreUsuario = "Invitado";
                    imgUser.Source = "ic_userdef";
                }
                else
                {
                    if ((AppEnvironment.MiUsuario.Usuario.nombre ?? "").Contains(AppEnvironment.MiUsuario.Usuario.apellidos ?? ""))
                    {
                        vm.NombreUsuario = $"Hola, {AppEnvironment.MiUsuario.Usuario.nombre}";
                        lblSaludo.Text = $"Hola, {AppEnvironment.MiUsuario.Usuario.nombre}";
                    }

                    else
                    {
                        vm.NombreUsuario = $"Hola, {AppEnvironment.MiUsuario.Usuario.nombre} {AppEnvironment.MiUsuario.Usuario.apellidos}";
                        lblSaludo.Text = $"Hola, {AppEnvironment.MiUsuario.Usuario.nombre}";
                    }

                    // Photos of manually registered users are relative paths joined to
                    // APIService.URL. Other photos are used as stored, and an empty one is
                    // replaced with the default icon name and written back onto MiUsuario.
                    if (AppEnvironment.MiUsuario.registroManual)
                        imgUser.Source = string.IsNullOrEmpty(AppEnvironment.MiUsuario.foto) ? "ic_userdef" : $"{APIService.URL}/{AppEnvironment.MiUsuario.foto}";
                    else
                    {
                        if (string.IsNullOrEmpty(AppEnvironment.MiUsuario.foto))
                            AppEnvironment.MiUsuario.foto = "ic_userdef";

                        imgUser.Source = AppEnvironment.MiUsuario.foto;
                    }
                }
                DataUserAsync();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Opens the address picker. validateType and the frame's IsEnabled both block repeated
        /// taps. The frame is switched back on only 800 ms after the picker is shown, so quick
        /// double taps cannot open a second picker. Guests get the invitation popup instead.
        /// </summary>
        private async void OpenAddres()
        {
            try
            {
                if (!validateType)
                    return;
                validateType = false;
                if (frameUbicacion.IsEnabled)
                {
                    frameUbicacion.IsEnabled = false;
                    if (AppEnvironment.UserInvitado)
                    {

                        await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                        validateType = true;
                        frameUbicacion.IsEnabled = true;
                        return;
                    }
                    AddAdressPage = new AddAdressPage();
                    AddAdressPage.ExistAdressEvent += AddAdressPage_ExistAdressEvent;
                    await PopupNavigation.Instance.PushAsync(AddAdressPage, true);
                    validateType = true;
                    await Task.Delay(800);
                    frameUbicacion.IsEnabled = true;
                }
            }
            catch (Exception)
            {
            }
            validateType = true;
        }
        /// <summary>
        /// Works out the delivery address that drives the home content. Guests get server-provided
        /// default coordinates with blank address fields. Logged-in users get their favourite from
        /// the local database, or else the favourite in their address list, which is then stored
        /// locally. With no address, the user is prompted through AddAdressPage. With one, the view
        /// model and label are updated and the home data is loaded.
        /// </summary>
        private async void FindMyAddress()
        {
            if (AppEnvironment.UserInvitado)
            {
                var transDll = await InformacionController.GetDirInvitado();
                if (!transDll.IsSuccess())
                    return;
                DireccionCliente dirInv = new DireccionCliente()
                {
                    calle = "",
                    numeroExterior = "",
                    colonia = "",
                    ciudad = "",
                    estado = "",
                    latitud = transDll.Result.Result[0].latitud,
                    longitud = transDll.Result.Result[0].longitud
                };
                lblDireccion.Text = dirInv.calle + " " + dirInv.ciudad + " " + dirInv.estado;
                Direccion = dirInv;
                vm.Direccion = dirInv;
                vm.Latitud = (float)Direccion.latitud;
                vm.Longitud = (float)Direccion.longitud;
                vm.GetInfoHome();
                return;
            }
            /*
             * Buscar dirección favorita
             */
            var direccionBD = DireccionClienteDAO.Instance.Collection.FindOne(x => x.favorita == true && x.id_cliente == AppEnvironment.MiUsuario.id_usuario);
            if (direccionBD != null)
            {
                Direccion = direccionBD;
            }
            else if (AppEnvironment.MiUsuario.Direcciones != null && AppEnvironment.MiUsuario.Direcciones.Count > 0)
            {
                Direccion = AppEnvironment.MiUsuario.Direcciones.Find(x => x.favorita == true);
                if (Direccion != null)
                {
                    // The local address collection is emptied before the favourite is inserted, so
                    // it holds only this one address afterwards.
                    DireccionClienteDAO.Instance.Collection.Delete(Query.All(1));
                    DireccionClienteDAO.Instance.Collection.Insert(Direccion);
                }
            }

            if (Direccion == null)
            {
                lblDireccion.Text = "Pulsa para obtener tu ubicación";
                AddAdressPage = new AddAdressPage();
                AddAdressPage.ExistAdressEvent += AddAdressPage_ExistAdressEvent;
                // The picker is pushed only when no AddAdressPage is already on the popup stack,
                // so no second copy is opened.
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.ToList().Find(x => x.GetType() == typeof(AddAdressPage)) == null)
                    await PopupNavigation.Instance.PushAsync(AddAdressPage, true);
            }
            else
            {
                vm.Latitud = (float)Direccion.latitud;
                vm.Longitud = (float)Direccion.longitud;
                vm.Direccion = Direccion;
                // The display text joins the fields as "calle numeroExterior, colonia, ciudad,
                // estado", and that text is also stored back on the address.
                Direccion.direccion = Direccion?.calle + " " + Direccion?.numeroExterior + ", " + Direccion?.colonia + ", " + Direccion?.ciudad + ", " + Direccion?.estado;
                lblDireccion.Text = Direccion.direccion;
                vm.GetInfoHome();
                App.AppLoaded?.Invoke();
            }
        }
        /// <summary>
        /// Receives the result of AddAdressPage. A non-null address is adopted, and the label uses
        /// its ready-made text or else the joined fields. A null result clears the address and
        /// falls back to the guest coordinates from the server. In both cases the home content is
        /// then reloaded.
        /// </summary>
        private async void AddAdressPage_ExistAdressEvent(DireccionCliente direccionCliente)
        {
            try
            {
                if (direccionCliente != null)
                {
                    Direccion = direccionCliente;
                    vm.Direccion = Direccion;
                    lblDireccion.Text = Direccion.direccion == null ? direccionCliente.calle + " " + direccionCliente.numeroExterior + " " + direccionCliente.colonia + ", " + direccionCliente.ciudad + ", " + direccionCliente.estado : Direccion.direccion;
                    vm.Latitud = (float)Direccion.latitud;
                    vm.Longitud = (float)Direccion.longitud;
                }
                else
                {
                    lblDireccion.Text = "Pulsa para obtener tu ubicación";
                    Direccion = null;
                    var transDir = await InformacionController.GetDirInvitado();
                    if (!transDir.IsSuccess())
                        return;
                    DireccionCliente dirInv = new DireccionCliente()
                    {
                        calle = "",
                        numeroExterior = "",
                        colonia = "",
                        ciudad = "",
                        estado = "",
                        latitud = transDir.Result.Result[0].latitud,
                        longitud = transDir.Result.Result[0].longitud
                    };
                    Direccion = dirInv;
                    vm.Direccion = dirInv;
                    vm.Latitud = (float)transDir.Result.Result[0].latitud;
                    vm.Longitud = (float)transDir.Result.Result[0].longitud;
                    vm.GetInfoHome();
                }
                vm.GetInfoHome();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles a tap on a branch, and only a SucursalClienteLogIn argument is acted on. When
        /// the branch has no products but offers a digital menu, that menu opens as a popup, or an
        /// alert shows if the menu data is missing. Otherwise the distance is fetched and
        /// NegocioPage is pushed.
        /// </summary>
        private async void ViewSucursal(object obj)
        {
            var loader = Methods.Loader();
            try
            {
                if (!validateType)
                    return;
                validateType = false;
                if (obj is SucursalClienteLogIn sucursal)
                {
                    await PopupNavigation.Instance.PushAsync(loader, true);
                    var transSucursal = await InformacionController.GetSucursalInfo((Guid)sucursal.id_socio, sucursal.ID);
                    // The branch's product list is replaced only when the info call succeeds;
                    // otherwise the list it already had is kept for the checks below.
                    if (transSucursal.IsSuccess())
                        sucursal.Productos = transSucursal.Result.Productos;
                    if (sucursal.Productos.Count.Equals(0) && sucursal.menuDigital)
                    {
                        // The digital menu is looked up by the branch's codigoVinculacion.
                        var transMenu = await InformacionController.GetMenu(sucursal.codigoVinculacion);
                        if (transMenu.IsSuccess())
                        {
                            if (transMenu.Result.IsSuccess())
                            {
                                if (transMenu.Result.Result.MenuInfo != null)
                                {
                                    BusinessMenu menuPage = new BusinessMenu(transMenu.Result.Result);
                                    await PopupNavigation.Instance.PushAsync(menuPage, true);
                                    menuPage.Disappearing += MenuPage_Disappearing;
                                }
                                else
                                    await PopupNavigation.Instance.PushAsync(new AlertDialog("La sucursal seleccionada no cuenta con menú digital ni productos disponibles", Views.Popups.Type.Error, false), true);
                            }
                        }
                    }
                    else
                    {
                        var tran = await InformacionController.GetDistanceBySuc((double)Direccion.latitud, (double)Direccion.longitud, sucursal.ID);
                        if (!tran.IsSuccess())
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al descargar los datos de la sucursal, reintenta más tarde", Views.Popups.Type.Error, false), true);
                            validateType = true;
                            await PopupNavigation.Instance.RemovePageAsync(loader, true);
                            return;
                        }
                        var negocioPage = new NegocioPage(transSucursal.Result, tran.Result.Result);
                        await Navigation.PushAsync(negocioPage);
                        validateType = true;
                    }
                }
                else
                {
                    validateType = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                // The stack trace, not the message, is sent to the remote error log for this
                // handler.
                CoreController.SendLogError(Methods.GetInfoDevice(ex.StackTrace, "Home.xaml.cs", "ViewSucursal"));
            }
            await PopupNavigation.Instance.RemovePageAsync(loader, true);
            validateType = true;
        }
        #endregion
    }
}
