/*
 * Builds and checks a shopping-cart order for one branch inside a popup page. The flow starts at
 * PedirTapped: it checks connectivity, guest status and the phone number, runs Validations,
 * recalculates shipping for home delivery, and reapplies any coupon through AplicarCupon and
 * ValidarMontoMaximoCupon. It then resolves the delivery address, assembles a single PedidoNuevo
 * with ArmadoPedidos and its Add helpers, checks payment-method limits in MontoIsValid, and opens
 * a confirmation popup. VehiculosTapped and ValidateCuponAsync change the same SucursalInfo object
 * that PedirTapped later reads, so selections made earlier decide vehicle, cost and discount.
 * OnAppearing loads fixed-cost ranges and urban-zone polygons in the background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Models;
using Velnobex.Controller;
using Velnobex.DAO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Newtonsoft.Json.Linq;
using Velnobex.ViewModels;
using Color = Xamarin.Forms.Color;
using Openpay;
using Openpay.Interfaces;
using Openpay.Data;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;

namespace Velnobex.Views.Popups.ToolTips
{
    public partial class CarritoTutorial : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Checks the coupon code typed for a branch against the server and, if the server accepts
        /// it, applies it to that branch. The server call uses the signed-in user's own saved
        /// address, not the branch's delivery address. A response that is not a success ends the
        /// method without any message, and exceptions are swallowed.
        /// </summary>
        private async void ValidateCuponAsync(object obj)
        {
            try
            {
                // The command parameter must be a SucursalInfo. Any other object gives null here,
                // and the property reads below then throw into the empty catch.
                ShoppingCarViewModelV1_1.SucursalInfo sucursalSelected = obj as ShoppingCarViewModelV1_1.SucursalInfo;
                DireccionCliente direccionCliente = new DireccionCliente();
                direccionCliente = Methods.GetMyAdress(AppEnvironment.MiUsuario.id_usuario);

                // Coordinates are narrowed to float for the call, and the branch id is sent as
                // text.
                var res = await InformacionController.GetCupon(sucursalSelected.codigoCupon, (float)direccionCliente.latitud, (float)direccionCliente.longitud, sucursalSelected.IdSucursal.ToString());
                if (res.IsSuccess())
                {
                    CuponInfoCarrito resultado = res.Result.Result;
                    // For an invalid coupon the server's Log text is shown as the error message,
                    // and the branch is left as it was.
                    if (!resultado.valido)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(res.Result.Log, Type.Error, false), true);
                        return;
                    }
                    AplicarCupon(sucursalSelected, resultado.Cupon);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Works out the discount for a coupon, writes it and the discounted total onto the branch,
        /// and records the coupon in cuponHelper. It returns false only when a shipping coupon
        /// cannot be used yet, after showing a warning that says why. When id_tipo_monto is 2,
        /// valor is multiplied by a base amount and then capped. Any other id_tipo_monto uses valor
        /// as a fixed amount.
        /// </summary>
        private async Task<bool> AplicarCupon(ShoppingCarViewModelV1_1.SucursalInfo sucursalSelected, Velnobex.Models.CuponInfo cupon)
        {
            decimal montoDescuento = 0;
            // A coupon type other than 1, 2 or 3 matches no case, so it is still recorded with a
            // discount of 0.
            switch (cupon.id_tipo_cupon_aplicable)
            {
                case 1: //Cupon de productos
                    if (cupon.id_tipo_monto.Equals((byte)2))
                    {
                        // Worked example: products summing to 200 with valor 0.10 give 20. If a
                        // cap applies and montoMaximo is 15, the discount becomes 15.
                        montoDescuento = ValidarMontoMaximoCupon(sucursalSelected.Productos.Sum(x => x.Importe) * cupon.valor, cupon);
                    }
                    else
                    {
                        montoDescuento = cupon.valor;
                    }

                    break;
                // A shipping coupon needs a delivery choice first. For home delivery it also needs
                // an address and a vehicle, which VehiculosTapped sets. The checks run in this
                // order, and the first one that fails decides the warning the user sees.
                case 2: //Cupon de costo de envio
                    
                    if (sucursalSelected.RecibirEnDomicilio == null)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Seleccione un método de entrega para activar el cupón de costo de envío.", Type.Warning, false), true);
                        return false;
                    }

                    if (sucursalSelected.direccionCliente == null && sucursalSelected.RecibirEnDomicilio.Value)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Seleccione una dirección de entrega para activar el cupón de costo de envío.", Type.Warning, false), true);
                        return false;
                    }

                    // An idVehiculoSelected of -1 means no vehicle has been chosen.
                    if (sucursalSelected.idVehiculoSelected == -1 && sucursalSelected.RecibirEnDomicilio.Value)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Seleccione un vehículo de entrega para activar el cupón de costo de envío.", Type.Warning, false), true);
                        return false;
                    }

                    // Free shipping leaves nothing to discount, so the coupon is refused rather
                    // than applied as 0.
                    if (sucursalSelected.costoEnvio.Equals(decimal.Zero))
                    {
                       
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("El costo de envío es gratis, no puedes aplicar este cupón", Type.Warning, false), true);
                        return false;
                    }
                    if (cupon.id_tipo_monto.Equals((byte)2))
                        montoDescuento = ValidarMontoMaximoCupon(sucursalSelected.costoEnvio * cupon.valor, cupon);
                    else
                        montoDescuento = cupon.valor;
                    break;
                // A purchase coupon takes its base from products plus shipping. For example, 200 +
                // 40 with valor 0.10 gives 24 before the cap.
                case 3: //Cupon de compra
                    if (cupon.id_tipo_monto.Equals((byte)2))
                    {
                        montoDescuento = ValidarMontoMaximoCupon(
                            (sucursalSelected.Productos.Sum(x => x.Importe) + sucursalSelected.costoEnvio) * cupon.valor, cupon);
                    }
                    else
                    {
                        montoDescuento = cupon.valor;
                    }
                    break;
            }

            sucursalSelected.Descuento = montoDescuento;

            // Worked example: products 200, shipping 40 and a discount of 20 give a
            // totalConDescuento of 220. Nothing here sets a lower limit of zero.
            sucursalSelected.totalConDescuento = (sucursalSelected.Productos.Sum(x => x.Importe) + sucursalSelected.costoEnvio) - montoDescuento;


            // A cuponHelper is created only if the branch has none, so one that already exists is
            // reused and its fields are overwritten.
            if (sucursalSelected.cuponHelper == null)
            {
                sucursalSelected.cuponHelper = new ShoppingCarViewModelV1_1.CuponHelper();
            }
            sucursalSelected.cuponHelper.idCupon = cupon.ID;
            sucursalSelected.cuponHelper.nombreCupon = cupon.nombre;
            sucursalSelected.cuponHelper.tipoCupon = cupon.id_tipo_cupon_aplicable;
            sucursalSelected.cuponHelper.tipoMontoCupon = cupon.id_tipo_monto;
            sucursalSelected.cuponHelper.valor = cupon.valor;  //valor porcentual o numerico sin validar monto maximo
            sucursalSelected.hasCupon = true;
            sucursalSelected.NonExistentCoupon = false;
            return true;
        }
        /// <summary>
        /// Caps a proportional discount at the coupon's montoMaximo, but only when
        /// aplicableMontoMaximo is set. A value exactly equal to the maximum also takes the
        /// maximum. For example, 30 with a maximum of 25 gives 25, and 10 gives 10. On an exception
        /// the method returns 0.
        /// </summary>
        private decimal ValidarMontoMaximoCupon(decimal descuentoPorcentaje, CuponInfo cupon)
        {
            decimal descuentotoConMonto = 0;
            try
            {
                if (cupon.aplicableMontoMaximo && descuentoPorcentaje >= cupon.montoMaximo)
                {
                    descuentotoConMonto = cupon.montoMaximo;
                }
                else descuentotoConMonto = descuentoPorcentaje;
            }
            catch (Exception ex)
            {
            }
            return descuentotoConMonto;
        }
        /// <summary>
        /// Handles a tap on a delivery vehicle for the page's current branch. Vehicles that are
        /// null or whose EnvioIsValid is false are ignored. Otherwise every visible vehicle from
        /// the same IdSocio goes back to the unselected style, and the tapped one is highlighted.
        /// The tapped vehicle's ETA, distance, id and cost are then copied onto the branch.
        /// </summary>
        private void VehiculosTapped(object obj)
        {
            ShoppingCarViewModelV1_1.SucursalInfo sucursalVehiculo = Sucursal;
            ShoppingCarViewModelV1_1.VehiculosDeEntregaInterfaz vehiculoTapped = obj as ShoppingCarViewModelV1_1.VehiculosDeEntregaInterfaz;

            if (vehiculoTapped == null)
            {
                return;
            }

            if (!vehiculoTapped.EnvioIsValid)
            {
                return;
            }
            if (sucursalVehiculo != null)
            {
                // ToList takes a snapshot of the filtered vehicles before their properties are
                // changed. Vehicles from other partners keep whatever style they had.
                foreach (ShoppingCarViewModelV1_1.VehiculosDeEntregaInterfaz vehiculo in sucursalVehiculo.VehiculosDeEntrega.Where(x => x.IsVisible == true && (x.IdSocio == vehiculoTapped.IdSocio)).ToList())
                {
                    vehiculo.TextColorCostoVehiculo = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                    vehiculo.TextColorTiempoVehiculo = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                    vehiculo.BackGroundFrameVehiculo = Color.White;
                    vehiculo.BorderColorFrameVehiculo = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                    string icon = "";
                    // The icon is chosen from idVehiculo 3, 4 or 5. Any other id leaves an empty
                    // icon path.
                    switch (vehiculo.idVehiculo)
                    {
                        case 3:
                            icon = "resource://Velnobex.Svg.bici-a.svg";
                            break;
                        case 4:
                            icon = "resource://Velnobex.Svg.moto-a.svg";
                            break;
                        case 5:
                            icon = "resource://Velnobex.Svg.carro-a.svg";
                            break;
                    }
                    vehiculo.icon = icon;
                }

                vehiculoTapped.TextColorCostoVehiculo = Color.White;
                vehiculoTapped.TextColorTiempoVehiculo = Color.White;
                vehiculoTapped.BackGroundFrameVehiculo = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                vehiculoTapped.BorderColorFrameVehiculo = Color.Transparent;
                string icon2 = "";
                switch (vehiculoTapped.idVehiculo)
                {
                    case 3:
                        icon2 = "resource://Velnobex.Svg.bici-a.svg";
                        break;
                    case 4:
                        icon2 = "resource://Velnobex.Svg.moto-a.svg";
                        break;
                    case 5:
                        icon2 = "resource://Velnobex.Svg.carro-a.svg";
                        break;
                }
                sucursalVehiculo.etaReparto = vehiculoTapped.eta;
                sucursalVehiculo.kmNegocioCliente = vehiculoTapped.distanciaCliente;

                vehiculoTapped.icon = icon2;
                // AplicarCupon and GeneratePedido read idVehiculoSelected later, so a tap here
                // decides the vehicle sent with the order.
                sucursalVehiculo.idVehiculoSelected = vehiculoTapped.idVehiculo;
                sucursalVehiculo.costoVehiculo = vehiculoTapped.Costo;
                // SubTotal and Total are currency strings formatted with "C", so they follow the
                // current culture. Total adds costoEnvio, not the costoVehiculo value set just
                // above.
                sucursalVehiculo.SubTotal = sucursalVehiculo.Productos.Sum(x => x.Importe).ToString("C");
                sucursalVehiculo.Total = (sucursalVehiculo.Productos.Sum(x => x.Importe) + sucursalVehiculo.costoEnvio).ToString("C");
            }
        }
        /// <summary>
        /// Finds the user's saved address by name. A name containing "Ubicación Actual" is looked
        /// up first in the local DireccionClienteDAO store for this client, then in the user's
        /// Direcciones list. The result is also stored in the direccionActual field. Any other name
        /// needs an exact match in Direcciones, and Find returns null when none matches. Exceptions
        /// are logged and give null.
        /// </summary>
        private DireccionCliente GetAddressClient(string nombreAddress)
        {
            try
            {
                if (nombreAddress.Contains("Ubicación Actual"))
                {
                    direccionActual = DireccionClienteDAO.Instance.Collection.FindOne(x => x.nombre.Contains("Ubicación Actual") && x.id_cliente == AppEnvironment.MiUsuario.id_usuario);

                    if (direccionActual == null)
                    {
                        direccionActual = AppEnvironment.MiUsuario.Direcciones.Find(x => x.nombre.Contains("Ubicación Actual"));
                        return direccionActual;
                    }

                    return direccionActual;
                }
                else
                {
                    return AppEnvironment.MiUsuario.Direcciones.Find(x => x.nombre.Equals(nombreAddress));
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.StackTrace, "PopUpShopping.xmal.cs", "GetAddressClient"));
            }

            return null;
        }
        /// <summary>
        /// Creates an empty order header for the branch. RecibirEnDomicilio must have a value,
        /// because reading Value on a null Nullable throws. For pickup there is no vehicle type,
        /// the coordinates are 0 and the address text is "N/A". For home delivery the address is
        /// built as street, number, neighbourhood and city, then state and postal code.
        /// </summary>
        private PedidoNuevo GeneratePedido(Producto producto, DireccionCliente direccion, ShoppingCarViewModelV1_1.SucursalInfo sucursal)
        {
            PedidoNuevo pedido = new PedidoNuevo();
            pedido.id_cliente = AppEnvironment.MiUsuario.id_usuario;
            pedido.id_tipo_vehiculo = !sucursal.RecibirEnDomicilio.Value ? null : sucursal?.idVehiculoSelected;

            pedido.clienteLatitud = sucursal.RecibirEnDomicilio.Value ? direccion.latitud : 0;
            pedido.clienteLongitud = sucursal.RecibirEnDomicilio.Value ? direccion.longitud : 0;
            pedido.direccion = sucursal.RecibirEnDomicilio.Value ? direccion.calle + " " + direccion.numeroExterior + " " + direccion.colonia + " " + direccion.ciudad + ", " + direccion.estado + " " + direccion.CP : "N/A";
            pedido.entregaDomicilio = sucursal.RecibirEnDomicilio.Value;
            pedido.id_sucursal = producto.id_sucursal;
            pedido.id_socio = producto.id_socio;
            pedido.Combos = new List<PedidoNuevoCombo>();
            pedido.Descuentos = new List<PedidoNuevoDescuento>();
            pedido.PedidoPago = new PedidoNuevoPago();
            pedido.Productos = new List<PedidoNuevoProducto>();
            // The reference is read with ?., so a null direccion gives a null reference here. The
            // earlier lines read direccion only when delivery is at home.
            pedido.referencia = direccion?.referencia;
            return pedido;
        }
        /// <summary>
        /// Adds one discount line to the order from a DescuentoShoppingCarItem. It is async void,
        /// and only the error-logging call in the catch is awaited.
        /// </summary>
        private async void AddProductosDescuento(DescuentoShoppingCarItem descuentoShoppingCarItem, PedidoNuevo existPedido)
        {
            try
            {
                existPedido.Descuentos.Add(new PedidoNuevoDescuento()
                {
                    cantidad = descuentoShoppingCarItem.cantidad,
                    descuento = descuentoShoppingCarItem.Descuento.descuento,
                    id_descuento = descuentoShoppingCarItem.Descuento.ID,
                    nombreDescuento = descuentoShoppingCarItem.Descuento.nombre,
                    PrecioDescuento = descuentoShoppingCarItem.precio
                });

            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PopUpShopping.xmal.cs", "AddProductosDescuento"));
            }
        }
        /// <summary>
        /// Adds a regular product line to the order, together with the ids of the complements saved
        /// for it locally. Complements are matched by the cart product's local _ID, and each one's
        /// IDComplementoResp is collected. Both the regular price and the sale price are set from
        /// producto.precio.
        /// </summary>
        private async void AddProductoDescuento(Producto producto, PedidoNuevo existPedido)
        {
            try
            {
                List<long?> complementos = new List<long?>();
                List<ProductoComplementos.ListComplementosSelected> listComplementosSelected = ComplementosDAO.Instance.Collection.Find(x => x._IDProducto == producto._ID, 0, int.MaxValue).ToList();

                foreach (ProductoComplementos.ListComplementosSelected comp in listComplementosSelected)
                {
                    complementos.Add(comp.IDComplementoResp);
                }

                var productoPedido = new PedidoNuevoProducto()
                {
                    cantidad = producto.cantidad,
                    id_combo = null,
                    id_descuento = null,
                    id_pedido = 0,
                    id_producto = producto.IDServer,
                    nombreProducto = producto.nombre,
                    precio = producto.precio,
                    precioRegular = producto.precio,
                    id_socio = producto.id_socio,
                    comentario = producto.comentario,
                    Complementos = complementos
                };

                // importe is set to the sum of prices already in the order, before this product is
                // added, and that sum is added on to totalPagado. ArmadoPedidos overwrites both
                // values afterwards from ImporteTotal and costoEnvio.
                decimal sumaPrecio = 0;
                foreach (PedidoNuevoProducto prod in existPedido.Productos)
                {
                    sumaPrecio += prod.precio;
                }

                existPedido.PedidoPago.importe = sumaPrecio;
                existPedido.PedidoPago.totalPagado = sumaPrecio + existPedido.PedidoPago.totalPagado;

                existPedido.Productos.Add(productoPedido);

            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PopUpShopping.xmal.cs", "AddProductoDescuento"));
            }
        }
        /// <summary>
        /// Adds one combo line to the order, copying its id, name, combo price and regular price.
        /// </summary>
        private async void AddProductosCombo(ComboShoppingCarItem comboShoppingCarItem, PedidoNuevo existPedido)
        {
            try
            {
                existPedido.Combos.Add(new PedidoNuevoCombo()
                {
                    cantidad = comboShoppingCarItem.cantidad,
                    id_combo = comboShoppingCarItem.Combo.ID,
                    precioCombo = comboShoppingCarItem.Combo.precioCombo,
                    precioRegular = comboShoppingCarItem.Combo.precioRegular,
                    nombreCombo = comboShoppingCarItem.Combo.nombre
                });

            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PopUpShopping.xmal.cs", "AddProductosCombo"));
            }
        }
        /// <summary>
        /// Assembles the branch's cart into the pedidos list. FirstOrDefault always returns the
        /// first order once it exists, so all products go into a single order. For home delivery
        /// with no address the method returns at once and pedidos stays empty. cuponHelper must not
        /// be null, which PedirTapped ensures on every path that reaches this method.
        /// </summary>
        private void ArmadoPedidos(List<PedidoNuevo> pedidos, DireccionCliente direccion, ShoppingCarViewModelV1_1.SucursalInfo sucursal)
        {
            if (sucursal.RecibirEnDomicilio.Value && direccion == null)
            {
                return;
            }

            foreach (Producto producto in sucursal.Productos)
            {
                PedidoNuevo existPedido = pedidos.FirstOrDefault();

                if (existPedido == null)
                {
                    existPedido = GeneratePedido(producto, direccion, sucursal);
                    pedidos.Add(existPedido);
                }

                // Combos and discounts are matched by exact runtime type, so a subclass of these
                // item types falls through to the IsProducto check.
                if (producto.IsCombo && producto.GetType() == typeof(ComboShoppingCarItem))
                {
                    AddProductosCombo(producto as ComboShoppingCarItem, existPedido);
                }
                else if (producto.IsDescuento && producto.GetType() == typeof(DescuentoShoppingCarItem))
                {
                    AddProductosDescuento(producto as DescuentoShoppingCarItem, existPedido);
                }
                else if (producto.IsProducto)
                {
                    AddProductoDescuento(producto, existPedido);
                }
            }

            // The list holds the cuponHelper id even when no coupon is applied. In that case it
            // holds the default of a freshly created CuponHelper.
            List<int> listCupones = new List<int>() { sucursal.cuponHelper.idCupon };

            pedidos.ForEach(p =>
            {
                p.PedidoPago.importe = p.ImporteTotal;
                // tipoPago is 0 only when PagoEnEfectivo is 0. Every other payment code, including
                // 4, is sent as 1.
                p.PedidoPago.tipoPago = sucursal.PagoEnEfectivo == 0 ? 0 : 1;
                p.PedidoPago.costoEnvio = sucursal.costoEnvio;
                p.kmNegocioCliente = sucursal.kmNegocioCliente;
                p.etaReparto = sucursal.etaReparto;
                // The final charge is the order's ImporteTotal plus shipping. The coupon discount
                // is sent separately, as the Cupones list.
                p.PedidoPago.totalPagado = p.PedidoPago.importe + p.PedidoPago.costoEnvio;
                p.Cupones = listCupones;
            });
        }
        /// <summary>
        /// Handles the order button. After the pre-checks, acceptedPage is set to true so that
        /// repeated taps are ignored while this method is still awaiting. Every return after that
        /// point resets acceptedPage first, because a return inside try skips the reset at the end
        /// of the method. The earlier returns happen before the flag is set, so they leave it
        /// alone.
        /// </summary>
        private async void PedirTapped(object obj)
        {
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.None)
                {
                    stackNoInternet.IsVisible = true;
                    stackMain.IsVisible = false;
                    return;
                }
                
                if (AppEnvironment.UserInvitado)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                    return;
                }

                // An empty result from the phone check stops the order. The view model is expected
                // to have dealt with the user by then.
                var phoneResult = await VM.ValidateTelephoneNumber();
                if (string.IsNullOrEmpty(phoneResult)) return;
                

                // The command parameter must be the tutorial view model. Its Sucursal is the
                // branch whose cart is ordered.
                ShoppingCarTutoViewModel vm = obj as ShoppingCarTutoViewModel;
                var sucursal = vm.Sucursal;

                if (sucursal == null)
                {
                    return;
                }

                if (!acceptedPage)
                {
                    acceptedPage = true;
                    
                    var isValid = await Validations(sucursal);
                    if (!isValid)
                    {
                        acceptedPage = false;
                        return;
                    }
                    
                    // For home delivery, shipping is recalculated for the current address and
                    // picker index before any coupon is applied. This matters because shipping and
                    // purchase coupons depend on costoEnvio.
                    if (sucursal.RecibirEnDomicilio.Value)
                    {
                        await CalcularCostoEnvio(sucursal, sucursal.direccionCliente, sucursal.SelectedIndexPicker);

                        UpdateCostos(sucursal.idVehiculoSelected);
                    }

                    //Aplicar cupon si selecciono uno antes de entrar a esta pagina
                    if (!string.IsNullOrEmpty(sucursal.codigoCupon) || sucursal.hasCupon)
                    {
                        DireccionCliente direccionCliente = new DireccionCliente();
                        direccionCliente = Methods.GetMyAdress(AppEnvironment.MiUsuario.id_usuario);

                        // Unlike ValidateCuponAsync, this call also sends the product subtotal. If
                        // the response is not a success, the branch's existing coupon state is
                        // kept and the order goes ahead.
                        var res = await InformacionController.GetCupon(sucursal.codigoCupon, (float)direccionCliente.latitud, (float)direccionCliente.longitud, sucursal.IdSucursal.ToString(), sucursal.Productos.Sum(x => x.Importe));
                        if (res.IsSuccess())
                        {
                            CuponInfoCarrito resultado = res.Result.Result;
                            if (!resultado.valido)
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertDialog(res.Result.Log, Type.Error, false), true);
                                acceptedPage = false;
                                return;
                            }
                            else
                            {
                                if (!await AplicarCupon(sucursal, resultado.Cupon))
                                {
                                    acceptedPage = false;
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no coupon, the discount fields are cleared and a new empty
                        // cuponHelper is set, so that ArmadoPedidos can read idCupon.
                        sucursal.Descuento = decimal.Zero;
                        sucursal.totalConDescuento = decimal.Zero;
                        sucursal.cuponHelper = new ShoppingCarViewModelV1_1.CuponHelper();
                        sucursal.hasCupon = false;
                    }

                    if (sucursal.Productos.Count > 0)
                    {
                        var direccionRecoleccion = sucursal.direccionCliente;

                        DireccionCliente direccion = new DireccionCliente();
                        if (direccionRecoleccion != null)
                        {
                            // The address is looked up again by name among the saved addresses. If
                            // the branch has no address, direccion stays a new empty
                            // DireccionCliente.
                            direccion = GetAddressClient(direccionRecoleccion.nombre);
                        }

                        // When the lookup finds nothing, home delivery falls back to the address
                        // held on the branch. Pickup keeps null, and GeneratePedido does not read
                        // the address for pickup.
                        if (direccion == null)
                        {
                            if (sucursal.RecibirEnDomicilio.Value)
                            {
                                direccion = sucursal.direccionCliente;
                            }
                        }

                        // The pedidos field is rebuilt from scratch on every attempt, so orders
                        // from an earlier tap are discarded.
                        pedidos = new List<PedidoNuevo>();

                        ArmadoPedidos(pedidos, direccion, sucursal);

                        if (!await MontoIsValid(sucursal, pedidos))
                        {
                            acceptedPage = false;
                            return;
                        }

                        // The confirmation popup gets the orders and the branch. Its Confirm event
                        // is connected to ConfirmPedido only after the push has finished.
                        pageConfirmPedido = new PopUpDetailsPedido(pedidos, sucursal);

                        await Navigation.PushPopupAsync(pageConfirmPedido, true);
                        pageConfirmPedido.Confirm += ConfirmPedido;
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("No tiene productos agregados", Type.Warning, false), true);

                    }
                }
            }
            catch (Exception exPedirTapped)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(exPedirTapped.Message, "ShoppingCarV2.xaml.cs", "PedirTapped"));
            }

            acceptedPage = false;
        }
        /// <summary>
        /// Shows the "log" field of an error response in an alert. A null response does nothing,
        /// and any exception, including a missing field, is swallowed.
        /// </summary>
        private async void CatchError(JObject response)
        {
            try
            {
                if (response == null)
                    return;

                string mssg = response["log"].ToString();
                await PopupNavigation.Instance.PushAsync(new AlertDialog(mssg, Type.Error, false), true);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Turns the order's products and combos into anonymous items holding a name, a unit price
        /// in cents and a quantity. Convert.ToInt32 rounds to the nearest whole cent, with ties
        /// going to the even number, so 49.90 becomes 4990. Discount lines are not included. If an
        /// exception occurs, the items collected so far are returned.
        /// </summary>
        private List<object> GetItemsConekta(PedidoNuevo pedido)
        {
            List<object> itemsConekteCollection = new List<object>();

            try
            {
                foreach (PedidoNuevoProducto producto in pedido.Productos)
                {
                    var paymentConekteItems = new { name = producto.nombreProducto, unit_price = Convert.ToInt32(producto.costo_final * 100), quantity = producto.cantidad };
                    itemsConekteCollection.Add(paymentConekteItems);
                }

                foreach (PedidoNuevoCombo combo in pedido.Combos)
                {
                    var paymentConekteItems = new { name = combo.nombreCombo, unit_price = Convert.ToInt32(combo.precioCombo * 100), quantity = combo.cantidad };
                    itemsConekteCollection.Add(paymentConekteItems);
                }
            }
            catch (Exception ex)
            {

            }
            return itemsConekteCollection;
        }
        /// <summary>
        /// Checks each order's ImporteTotal against the branch's limits for the chosen payment
        /// code. For code 0 it checks a cash maximum, for 1 a card minimum and maximum, and for 4
        /// the montoMaximo of the method with ID 4, but only if the branch lists that method. Other
        /// codes are not checked. The first order over a limit shows a warning and returns false.
        /// An empty list returns true.
        /// </summary>
        private async Task<bool> MontoIsValid(ShoppingCarViewModelV1_1.SucursalInfo sucursal, List<PedidoNuevo> pedidos)
        {

            foreach (var pedido in pedidos)
            {
                // The limits come from the branch's fields, while the amounts in the warning
                // messages are fixed text.
                if (sucursal.PagoEnEfectivo == 0)
                {
                    if (pedido.ImporteTotal > sucursal.montoMaximoEfectivo)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Has excedido el monto máximo de compra, el pago en efectivo no debe exceder los $1,000.00 pesos, puedes realizar la compra pagando con tarjeta.", Type.Warning, false), true);
                        return false;
                    }
                }
                else if (sucursal.PagoEnEfectivo == 1)
                {
                    if (pedido.ImporteTotal < sucursal.montoMinimoTarjeta)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("El monto mínimo para compras con tarjeta es de $300.00 pesos.", Type.Warning, false), true);
                        return false;
                    }

                    if (pedido.ImporteTotal > sucursal.montoMaximoTarjeta)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Has excedido el monto máximo de compra, el pago con tarjeta no debe exceder los $3,000.00 pesos", Type.Warning, false), true);
                        return false;
                    }
                }
                else if (sucursal.PagoEnEfectivo == 4)
                {
                    MetodoPago terminalMetodoPago = sucursal.MetodosPago.Find(pago => pago.ID == 4);
                    if (terminalMetodoPago != null)
                    {
                        if (pedido.ImporteTotal > terminalMetodoPago.montoMaximo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Has excedido el monto máximo de compra para pago con terminal", Type.Warning, false), true);
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Starts loading the fixed-cost ranges and the urban-zone polygons on a background task,
        /// and does not wait for it, so base.OnAppearing runs straight away. Code that reads
        /// RepartoCostosFijosLimites or ZonasUrbanas may therefore run before they are filled.
        /// </summary>
        protected override void OnAppearing()
        {
            Task.Run(async () =>
            {
                var repartoCostosFijosLimitesResponse = await InformacionController.GetRangosCostosFijos();
                // The fixed-cost result is assigned without checking whether the call succeeded.
                RepartoCostosFijosLimites = repartoCostosFijosLimitesResponse.Result.Result;

                var getPoligonos = await InformacionController.GetPoligonos();
                // ZonasUrbanas is replaced only when both the transport and the server result
                // report success. A null list becomes an empty list, and on failure the previous
                // value is kept.
                if (getPoligonos.IsSuccess() && getPoligonos.Result.IsSuccess())
                {
                    ZonasUrbanas = getPoligonos.Result.Result ?? new List<ZonaUrbana>();
                }
            });
            base.OnAppearing();
        }
    }
}
