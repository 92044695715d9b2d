/*
 * Shows a page of businesses for one commercial activity near a client address, and runs the
 * actions behind its promotional banners. The constructor builds a BussinesTurnsVM from the
 * activity id, the address coordinates and the business types, then wires commands, the network
 * listener, the totals event, view-model events and a MessagingCenter subscription. A banner tap
 * goes through ActionBanner, which uses OpenBannerAction as a re-entry guard and dispatches by
 * banner type to async handlers that clear the flag when they finish or fail. Coupon handling
 * reads the carts through CarritoHelper and writes coupon data into CuponCarritoDAO's collection.
 * Combo and discount codes are redeemed on the server and stored in the matching local collection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ImageCircle.Forms.Plugin.Abstractions;
using MonkeyCache.FileStore;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using Velnobex.Services;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;

using SkiaSharp;
using Acr.UserDialogs;
using Newtonsoft.Json;

using System.IO;
using Directory = System.IO.Directory;
using Plugin.Media;
using Plugin.Media.Abstractions;

using System.Net.Http;
using Microsoft.AspNetCore.SignalR.Client;
using LiteDB;
using static Velnobex.ViewModels.ShoppingCarViewModelV1_1;
using System.Linq;
using System.Windows.Input;
using Velnobex.ViewModels.Redesign;
using System.Runtime.CompilerServices;

namespace Velnobex.Views.Redesign
{
    public partial class BusinessTurnsPage : ContentPage
    {
        /// <summary>
        /// Holds the shared NetworkService instance; the constructor subscribes to its
        /// NetworkListenerEvent.
        /// </summary>
        NetworkService NetworkService;
        public int id_actividad_comercial;
        /// <summary>
        /// Backing field for ExecuteSwipe; it starts true and only this class can change it through
        /// the private setter.
        /// </summary>
        bool _executeSwipe = true;
        public bool ExecuteSwipe
		{
            get
            {
                return _executeSwipe;
            }

            private set
            {
                // The equality check means bindings are notified only when the value actually
                // changes.
                if (_executeSwipe != value)
                {
                    _executeSwipe = value;
                    OnPropertyChanged(nameof(ExecuteSwipe));
                }
            }
        }

		
		List<GiroComercialInfo> girosComerciales;
		DireccionCliente Direccion;
		BussinesTurnsVM vm;
		List<Sucursal> Sucursales = new List<Sucursal>();
		List<string> Giros = new List<string>();
		string Actividad;
		/// <summary>
		/// The public bool fields below are page-state flags; several act as guards so that a
		/// second tap cannot start the same action while one is running.
		/// </summary>
		public bool IsFirstOpenedPage = true;
		public bool OpenSearch = true;
		public bool SwipeFromSucursal = false;
		public bool OpenSucursal = true;
		public bool IsSelectedItem = false;
		/// <summary>
		/// Set by ActionBanner before it dispatches a banner and cleared by the handlers, so a
		/// banner tap is ignored while an earlier banner action is still in progress.
		/// </summary>
		public bool OpenBannerAction = false;
		public bool OpenShopCar = true;
		public bool OpenShowSchedule = true;
		public bool OpenGoogleMaps = true;
		/// <summary>
		/// Guards ShowDetailPageComplementos against opening a second detail page; it is cleared
		/// when the page disappears or when opening it throws.
		/// </summary>
		public bool ViewDetailProducto = false;

		/// <summary>
		/// Direccion is dereferenced right away for its coordinates, so a null address throws
		/// during construction.
		/// </summary>
		public BusinessTurnsPage(string Actividad, int id_actividad_comercial, List<GiroComercialInfo> girosComerciales, DireccionCliente Direccion)
		{
			InitializeComponent();

			this.Actividad = Actividad;
			this.girosComerciales = girosComerciales;
			this.Direccion = Direccion;
			this.id_actividad_comercial = id_actividad_comercial;
			// The view model gets the activity id, the address latitude and longitude cast to
			// double, and the business types; vm keeps a typed reference to that same
			// BindingContext.
			this.BindingContext = new BussinesTurnsVM(this.id_actividad_comercial, (double)this.Direccion.latitud, (double)this.Direccion.longitud, this.girosComerciales);
			vm = this.BindingContext as BussinesTurnsVM;

			ViewSucursalCommand = new Command(ViewSucursal);
			ShowScheduleCommand = new Command(ShowSchedule);
			OpenGoogleMapsCommand = new Command(OpenGoogleMapsLocation);
			BannerActionCommand = new Command(ActionBanner);

			// The page title label shows the activity text passed by the caller.
			lblCategoria.Text = this.Actividad;

			(Application.Current.MainPage as NavigationPage).BarBackgroundColor = Color.White;
			SetGesture();
			NetworkService = NetworkService.Instance;
			NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;

			// The handler is attached before the event is raised, so the invoke on the next line
			// computes the totals once at construction.
			UpdateTotalsEvent += Listener_UpdateTotalsEvent;
			UpdateTotalsEvent?.Invoke();

			// The view model raises these events to ask the page to refresh its list and its
			// categories.
			vm.UpdateListEvent += Vm_UpdateListEvent;
			vm.UpdateCategoriesEvent += Vm_UpdateCategoriesEvent;

			subscribe();
		}

		void subscribe()
		{
            // Any "Actualizar" message sent with a string sender recalculates the totals on this
            // page; Unsuscribe removes this registration.
            MessagingCenter.Subscribe<string>(this, "Actualizar", (msj) =>
            {
                Listener_UpdateTotalsEvent();
            });
        }
		/// <summary>
		/// Must use the same message name and sender type as subscribe, or the subscription stays
		/// active.
		/// </summary>
		void Unsuscribe()
		{
            MessagingCenter.Unsubscribe<string>(this, "Actualizar");
        }
		#region BANNERS 





        /// <summary>
        /// Receives the banner bound to BannerActionCommand; any parameter that is not a Publicidad
        /// is ignored. Type 2 opens a branch, 3 adds a product, 4 redeems a combo short code, and 5
        /// applies a coupon. For example, a banner with id_tipo_publicidad 3 and id_producto 15
        /// calls AddProductoFromBanner(15). The handlers are async void and not awaited, so this
        /// method returns while the flag is still set, and its catch only sees exceptions thrown
        /// before their first await.
        /// </summary>
        void ActionBanner(object obj)
        {
            try
            {
                if (!(obj is Publicidad banner))
                    return;

                if (OpenBannerAction)
                {
                    return;
                }

                OpenBannerAction = true;

                switch (banner.id_tipo_publicidad)
                {
                    case 2:
                        OpenSucursalFromBanner(banner.id_sucursal, null);
                        break;
                    case 3:
                        AddProductoFromBanner(banner.id_producto);
                        break;
                    case 4:
                        AddComboFromBanner(banner.codigoCortoCombo);
                        break;
                    case 5:
                        AddCuponFromBanner(banner.codigoCupon);
                        break;
                    default:
                        // Unknown banner types clear the guard here because no handler will clear
                        // it.
                        OpenBannerAction = false;
                        return;
                }

            }
            catch (Exception ex)
            {
                OpenBannerAction = false;
            }
        }

        /// <summary>
        /// Looks up the coupon with the current user's stored address, cast to float coordinates.
        /// The reply is a transaction inside a transaction: the outer one reports the request and
        /// the inner one carries the validity check and its message.
        /// </summary>
        async void AddCuponFromBanner(string codigoCupon)
        {
            try
            {
                var myUser = Methods.GetMyAdress(AppEnvironment.MiUsuario.id_usuario);
                Transaction<Transaction<CuponBusqueda>> tx = await InformacionController.BuscarCupon(codigoCupon, (float)myUser.latitud, (float)myUser.longitud);
                if (tx.IsSuccess())
                {
                    var result = tx.Result;
                    if (!result.Result.valido)
                    {
                        // An invalid code shows the server's Log text to the user.
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(result.Log, Views.Popups.Type.Error, false));
                        OpenBannerAction = false;
                        return;
                    }

                    var cupon = result.Result;
                    // Only codes of type CUPON go on to UseCupon, which then owns clearing the
                    // guard; any other code type just clears it.
                    if (cupon.tipo == TIPO_CODIGO.CUPON)
                    {
                        var cup = cupon.Cupon;
                        UseCupon(cup);
                    }
                    else
                    {
                        OpenBannerAction = false;
                    }

                }
                else
                {
                    OpenBannerAction = false;
                }
            }
            catch (Exception ex)
            {
                OpenBannerAction = false;
            }
        }

        /// <summary>
        /// Applies a validated coupon to the local carts. It refuses when there are no carts or
        /// when any cart holds a combo. If the coupon lists no participating branches, it applies
        /// to every cart. Otherwise it applies only to stored entries whose branch appears in the
        /// coupon's list.
        /// </summary>
        async void UseCupon(CuponInfo cuponSelected)
        {
            var (success, Carritos, code) = await CarritoHelper.GetCarrito();
            // A null cart list and an empty one get the same message: products must be added
            // before a discount can be used.
            if (success && code == CarritoHelper.STATUS_CODE.SUCCESS)
            {
                if (Carritos == null)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Lo sentimos, para poder usar un descuento primero debes agregar productos a tu carrito", Views.Popups.Type.Car, false));
                    IsBusy = false;
                    OpenBannerAction = false;
                    return;
                }
                else if (Carritos.Count == 0)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Lo sentimos, para poder usar un descuento primero debes agregar productos a tu carrito", Views.Popups.Type.Car, false));
                    IsBusy = false;
                    OpenBannerAction = false;
                    return;
                }
            }
            else if (!success && code == CarritoHelper.STATUS_CODE.CONNECTION_SERVICE_ERROR)
            {
                System.Console.WriteLine("ERROR AL DESCARGAR LOS CARRITOS DE LAS SUCURSALES");
                IsBusy = false;
                OpenBannerAction = false;
                return;
            }
            else if (!success && code == CarritoHelper.STATUS_CODE.ERROR)
            {
                System.Console.WriteLine("ERROR AL INTENTAR DESCARGAR LOS CARRITOS DE LAS SUCURSALES");
                IsBusy = false;
                OpenBannerAction = false;
                return;
            }

            // Coupons and combos do not mix; one combo line in any cart blocks the coupon.
            if (ExistsCombos(Carritos))
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("No fue posible aplicar tu cupón. Tienes un combo agregado en tu carrito.", Views.Popups.Type.Error, false));
                IsBusy = false;
                OpenBannerAction = false;
                return;
            }


            /// check if cupon has sucursalesParticipantes
            if (cuponSelected.SucursalesParticipantes.Count.Equals(0))
            {
                // An empty participant list means the coupon applies everywhere, so SetCupon
                // attaches it to every cart.
                SetCupon(Carritos, cuponSelected);
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Descuento aplicado correctamente", Views.Popups.Type.Success, false));
                OpenBannerAction = false;
                return;
            }

            // Matches the coupon's participating branches against the coupon rows stored in
            // CuponCarritoDAO by id_sucursal. For example, if the coupon lists branches A and B
            // and the stored rows are for B and C, only B is matched and updated.
            List<Guid> listSucursalesMatch = new List<Guid>();
            var sucursalesParticipantes = CuponCarritoDAO.Instance.Collection.FindAll().ToList();
            cuponSelected.SucursalesParticipantes.ForEach(sp =>
            {
                var matchSuc = sucursalesParticipantes.Find(x => x.id_sucursal == sp.id_sucursal);
                if (matchSuc != null)
                {
                    listSucursalesMatch.Add(matchSuc.id_sucursal);
                }
            }); 
            
            if (listSucursalesMatch.Count.Equals(0))
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Lo sentimos, para poder usar este descuento primero debes agregar productos de las sucursales participantes", Views.Popups.Type.Car, false));
                IsBusy = false;
                OpenBannerAction = false;
                return;
            }

            listSucursalesMatch.ForEach(s =>
            {
                // This lookup cannot miss, because s was taken from this same list during
                // matching.
                var entry = sucursalesParticipantes.Find(x => x.id_sucursal == s);
                // Copies the coupon id, name, value, applicable type, amount type and code into
                // each matched row; unlike SetCupon, it does not set id_carrito.
                CuponHelper cuponHelper = new CuponHelper()
                {
                    idCupon = cuponSelected.ID,
                    nombreCupon = cuponSelected.nombre,
                    valor = cuponSelected.valor,
                    tipoCupon = cuponSelected.id_tipo_cupon_aplicable,
                    tipoMontoCupon = cuponSelected.id_tipo_monto,
                    codigoCupon = cuponSelected.codigo
                };
                entry.Cupon = cuponHelper;
                CuponCarritoDAO.Instance.Collection.Update(entry);
            });

            await PopupNavigation.Instance.PushAsync(new AlertDialog("Descuento aplicado correctamente", Views.Popups.Type.Success, false));
            OpenBannerAction = false;

        }

        /// <summary>
        /// Treats any cart line whose IsProduct is false as a combo and returns true at the first
        /// one. An exception while walking the carts, such as a null detail list, is swallowed, and
        /// the result is false.
        /// </summary>
        bool ExistsCombos(List<Carrito> carritos)
        {
            try
            {
                foreach (var item in carritos)
                {
                    foreach (var product in item.carritoDetalle)
                    {
                        if (!product.IsProduct)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return false;
        }
        /// <summary>
        /// Builds a separate CuponHelper for each cart, filled from the coupon and from the cart's
        /// own ID, so the cart IDs must be non-null. All carts are then written in one Update call,
        /// and any exception is swallowed.
        /// </summary>
        void SetCupon(List<Carrito> carritos, CuponInfo cupon)
        {
            try
            {
                foreach (var carrito in carritos)
                {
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
                CuponCarritoDAO.Instance.Collection.Update(carritos);
            }
            catch (Exception ex)
            {
                return;
            }
        }

        /// <summary>
        /// Redeems a short code and shows the loader while the request runs. The reply's TipoPromo
        /// decides what it holds: 2 is a combo and 1 is a discount. A null Result shows the
        /// server's Log instead. Each payload is added only if it contains at least one product.
        /// </summary>
        async void AddComboFromBanner(string codigoCortoCombo)
        {
            var loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader, true);
                Transaction<object> tx = await InformacionController.RedeemCupon(codigoCortoCombo);
                if (tx.IsSuccess())
                {
                    // Round-tripping through JSON turns the untyped Result into a typed
                    // Transaction<object>, so its TipoPromo and Log can be read.
                    var result = JsonConvert.DeserializeObject<Transaction<object>>(JsonConvert.SerializeObject(tx.Result));
                    if (result.Result == null)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(result.Log, Views.Popups.Type.Error, false));
                    }
                    else
                    {
                        if (result.TipoPromo == 2)
                        {
                            var combo = JsonConvert.DeserializeObject<Combo>(JsonConvert.SerializeObject(result.Result));

                            if (combo.Productos.Count > 0)
                            {
                                // AddCombo is not awaited, so the loader is removed without
                                // waiting for it.
                                AddCombo(combo);
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertDialog("El combo no contiene productos", Views.Popups.Type.Error, false));
                            }
                        }
                        else if (result.TipoPromo == 1)
                        {
                            var descuento = JsonConvert.DeserializeObject<Descuento>(JsonConvert.SerializeObject(result.Result));

                            if (descuento.Productos.Count > 0)
                            {
                                // AddDescuento returns a Task but is not awaited, so its success
                                // alert may appear after the loader has been removed.
                                AddDescuento(descuento);
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertDialog("El descuento no contiene productos", Views.Popups.Type.Error, false));
                            }
                        }
                    }

                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    OpenBannerAction = false;
                }
                else
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
                OpenBannerAction = false;
            }
            catch (Exception ex)
            {
                // The loader is removed only if it is still on the popup stack, because the
                // failure may have happened before it was pushed or after it was removed.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                OpenBannerAction = false;
            }
        }
        /// <summary>
        /// Keeps one local row per discount ID: a new discount is inserted, and a repeat raises
        /// Cantidad by one up to stock. For example, with stock 3, a row at Cantidad 2 becomes 3
        /// and is saved, while a row already at 3 shows the no-stock message and stays as it is. A
        /// null stock never blocks the increment.
        /// </summary>
        async Task AddDescuento(Descuento descuento)
        {
            var alreadyAdded = DescuentoShoppingCarDAO.Instance.Collection.FindOne(x => x.ID == descuento.ID);
            if (alreadyAdded == null)
            {
                DescuentoShoppingCarDAO.Instance.Collection.Insert(new DescuentoShoppingCar(descuento));
            }
            else
            {
                if (alreadyAdded.stock != null && alreadyAdded.Cantidad == alreadyAdded.stock)
                {
                    PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento ya no hay más existencias de este producto en la tienda.", Views.Popups.Type.Success, false));
                    return;
                }

                alreadyAdded.Cantidad += 1;
                DescuentoShoppingCarDAO.Instance.Collection.Update(alreadyAdded);
            }
            await PopupNavigation.Instance.PushAsync(new AlertDialog("Descuento agregado correctamente", Views.Popups.Type.Success, false));
        }
        /// <summary>
        /// Adds a banner's product to the cart flow. Guests get the guest popup and nothing else. A
        /// null id_producto throws on .Value, and the catch then clears the guard. The loader is
        /// pushed only after the product is found and in stock, so earlier exits have nothing to
        /// remove.
        /// </summary>
        async void AddProductoFromBanner(int? id_producto)
        {
            var loader = Methods.Loader();
            try
            {
                if (AppEnvironment.UserInvitado)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado());
                    OpenBannerAction = false;
                    return;
                }

                Transaction<Transaction<SucursalProducto>> tx = await InformacionController.GetProductoByID(id_producto.Value);
                if (tx.IsSuccess())
                {
                    var result = tx.Result;
                    if (result.IsSuccess())
                    {
                        var producto = result.Result;

                        // Products the server marks as out of stock are refused before the cart is
                        // read.
                        if (producto.sinExistencias)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("El producto no se tiene existencias", Views.Popups.Type.Error, false));
                            OpenBannerAction = false;
                            return;
                        }

                        CarritoDetalle productCarrito = null;
                        await PopupNavigation.Instance.PushAsync(loader, true);
                        // Reads only the cart of the product's branch, to learn whether this
                        // product is already in it.
                        var (success, carrito, code) = await CarritoHelper.GetCarrito(producto.id_sucursal);
                        if (success && code == CarritoHelper.STATUS_CODE.SUCCESS)
                        {
                            // A null cart or detail list leaves productCarrito null, which is
                            // treated as the product not being in the cart yet.
                            productCarrito = (carrito?.carritoDetalle?.Find(prod => prod.id_producto == producto.ID) ?? null);
                        }
                        else if (!success && code == CarritoHelper.STATUS_CODE.ERROR)
                        {
                            System.Console.WriteLine("OCURRIO UN ERROR AL INTENTAR EJECUTAR LA PETICIÓN");
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            OpenBannerAction = false;
                            return;
                        }
                        else if (!success && code == CarritoHelper.STATUS_CODE.CONNECTION_SERVICE_ERROR)
                        {
                            System.Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN");
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            OpenBannerAction = false;
                            return;
                        }

                        // This limit applies only when the product cannot be sold without stock.
                        // For example, with stock 5 and 5 units already in the cart, the warning
                        // is shown and the local product is marked out of stock; with 4 units in
                        // the cart, the flow continues.
                        if (!producto.venderSinStock && productCarrito != null && productCarrito.producto.cantidad >= producto.stock)
                        {
                            OpenBannerAction = false;
                            producto.action = false;
                            producto.sinExistencias = true;
                            var page = new AlertDialog("Sin más productos en existencia", Views.Popups.Type.Warning, false);
                            PopupNavigation.Instance.PushAsync(page);
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            return;
                        }

                        //Cargamos complementos
                        Transaction<List<ProductoComplementos>> result_complementos = await InformacionController.GetComplementosProducto(producto.ID);
                        // A failed complements request is shown as a server error, and the product
                        // is not added.
                        if (!result_complementos.IsSuccess())
                        {
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            var page = new AlertDialog("Ocurrió un error en el servidor, intenta nuevamente", Views.Popups.Type.Warning, false);
                            PopupNavigation.Instance.PushAsync(page);
                            OpenBannerAction = false;
                            return;
                        }

                        //Verificamos si el producto tiene complementos
                        if (result_complementos.Result.Count() == 0)
                        {
                            // A product with no complements goes straight to the comment popup;
                            // otherwise the detail page lets the user choose complements.
                            ShowPopUpComentario(producto, carrito);
                        }
                        else
                        {
                            ShowDetailPageComplementos(producto, result_complementos.Result, carrito);
                        }

                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        OpenBannerAction = false;
                        return;
                    }
                }
                // Reached when the outer or inner product request failed; the loader was never
                // pushed on this path.
                OpenBannerAction = false;
            }
            catch (Exception ex)
            {
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                OpenBannerAction = false;
            }
        }
        /// <summary>
        /// Opens the product detail popup with the product's data, its complements and the branch
        /// cart. Closing the page copies the favorite flag back to the product, clears both
        /// page-open flags and recalculates the totals. Errors are reported through
        /// CoreController.SendLogError.
        /// </summary>
        private async void ShowDetailPageComplementos(SucursalProducto producto, List<ProductoComplementos> listComplementos, Carrito carrito)
        {
            ProductoDetalle productoDetalle;

            try
            {
                if (ViewDetailProducto)
                    return;

                if (AppEnvironment.UserInvitado)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado());
                    ViewDetailProducto = false;
                    return;
                }

                ViewDetailProducto = true;
                // Copies the complements into a new list, so the detail page does not hold the
                // caller's list.
                var lista = new List<ProductoComplementos>();
                productoDetalle = new ProductoDetalle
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

                lista.AddRange(listComplementos);
                productoDetalle.complementosProductos = lista;

                var pageDetail = new ProductDetailPage(productoDetalle);
                await PopupNavigation.Instance.PushAsync(pageDetail, true);
                // The Disappearing handler is attached only after the push completes; this is the
                // normal way ViewDetailProducto is cleared.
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


        #endregion


        /// <summary>
        /// Raised at construction, on an "Actualizar" message, and when the product detail page
        /// closes; Listener_UpdateTotalsEvent recalculates the totals in response.
        /// </summary>
        public event UpdateTotals UpdateTotalsEvent;
        /// <summary>
        /// The command properties are bound from the page's XAML. The constructor assigns the
        /// branch, schedule, maps and banner commands to the methods that handle each action.
        /// </summary>
        public ICommand ViewSucursalCommand { get; set; }
		public ICommand ShakeCommand { get; set; }
		public ICommand ShowScheduleCommand { get; set; }
		public ICommand OpenGoogleMapsCommand { get; set; }
		public ICommand BannerActionCommand { get; set; }
	}
}
