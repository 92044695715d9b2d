/*
 * Builds per-branch orders from a shopping cart, submits them, and handles the payment method the
 * user picked. ArmadoPedidos fills the caller's list with a single PedidoNuevo made by
 * GeneratePedido. sendOrderMercadoPago posts this.pedidos through CoreController.AddPedidoV3,
 * clears the branch's server and local cart records on success, and, when one branch remains and
 * the payment code is 2, asks PagosController for a Mercado Pago link to open. The *Tapped
 * handlers write the chosen method into SucursalInfo.PagoEnEfectivo as a numeric code, which
 * ArmadoPedidos later copies into PedidoPago.tipoPago. RestarCantidadProducto lowers a cart line's
 * quantity, recomputes its amount and saves it through CarritoHelper.UpdateCantidad.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Controls;
using Velnobex.DAO;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using Velnobex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

#nullable disable
namespace Velnobex.Views.Popups
{
  public partial class ShoppingCarV2 : PopUpRender
  {
    /// <summary>
    /// Submits the already built this.pedidos for the given branch, whatever the payment type;
    /// Mercado Pago is involved only when the first returned order has tipoPago 2. A loader popup
    /// covers the whole request and is removed on both the success and the failure paths.
    /// </summary>
    private async void sendOrderMercadoPago(
      ShoppingCarViewModelV1_1.SucursalInfo sucursal)
    {
      PopupPage loader = Methods.Loader();
      await PopupNavigation.Instance.PushAsync(loader, true);
      // The result is nested: the outer transaction reports the request, the inner one reports the
      // batch, and each list entry is one created order. Success needs both the outer and the
      // inner flags.
      Transaction<Transaction<List<Transaction<PedidoNuevo>>>> transPedido = await CoreController.AddPedidoV3(this.pedidos, 300, (string) null);
      if (transPedido.IsSuccess() && transPedido.Result.IsSuccess())
      {
        // ExcecuteEvent is cleared while the cart is deleted, and it is set back to true only in
        // the several-branches path below.
        this.ExcecuteEvent = false;
        // The cart is removed on the server by id_carrito, then the branch's local rows and coupon
        // rows are removed by IdSucursal, so the order is not sent again from stale local data.
        await CarritoHelper.DeleteCarrito(sucursal.id_carrito);
        SucursalCarritoDAO.Instance.Collection.Delete(x => x.IdSucursal == sucursal.IdSucursal);
        CuponCarritoDAO.Instance.Collection.Delete(x => x.id_sucursal == sucursal.IdSucursal);
        PopupNavigation.Instance.RemovePageAsync(loader, true);
        // With several branches in the cart, only this branch is dropped and the popup stays open
        // for the others. The popup closes only when the list becomes empty.
        if (this.VM.Sucursals.Count > 1)
        {
          PopupNavigation.Instance.PushAsync(new AlertDialog("Tu pedido ha sido enviado al negocio", Type.Success, false), true);
          this.VM.Sucursals.Remove(sucursal);
          this.ExcecuteEvent = true;
          if (this.VM.Sucursals.Count.Equals(0))
          {
            await PopupNavigation.Instance.RemovePageAsync(this, true);
          }
        }
        else
        {
          // Only the first created order is inspected. A null order or null payment fails the
          // tipoPago test and takes the plain confirmation path.
          PedidoNuevo pedidoNuevo = transPedido.Result.Result.FirstOrDefault<Transaction<PedidoNuevo>>()?.Result;
          // Code 2 is the value MercadoPagoTapped stores in PagoEnEfectivo, which ArmadoPedidos
          // copies into tipoPago.
          if (pedidoNuevo?.PedidoPago.tipoPago == 2)
          {
            string packageName = AppInfo.PackageName;
            this.newPreference = new NewPreference();
            this.newPreference.idPedido = new int?(pedidoNuevo.ID);
            this.newPreference.idServicio = new int?(0);
            // On Android the return URL is the package name with the dots stripped plus "/", e.g.
            // "com.shop.app" gives "comshopapp/". Other platforms use a web redirect page whose
            // redirectLink is the package name followed by "://".
            if (Device.RuntimePlatform == "Android")
            {
              packageName = packageName.Replace(".", "");
              this.newPreference.backURL = packageName + "/";
            }
            else
              this.newPreference.backURL = "https://app.shop.example:448/RedirectPage.html?redirectLink=" + packageName + "://";
            // On success the inner Result holds the checkout URL as a string.
            Transaction<Transaction<string>> urlMercado = await PagosController.GetPreferenceMercadoPago(this.newPreference);
            if (urlMercado?.Result != null && urlMercado.IsSuccess() && urlMercado.Result.IsSuccess())
            {
              PaymentMercadoPago popup = new PaymentMercadoPago();
              // Whatever the user answers, the handler closes any open MyOrdersPage, shows
              // AcceptedPage and closes this popup. The browser is launched only on Si, and both
              // platform branches make the same call.
              popup.Confirm += async ev =>
              {
                if (ev == PaymentMercadoPago.Evento.Si)
                {
                  if (Device.RuntimePlatform == "iOS")
                  {
                    await Launcher.OpenAsync(urlMercado.Result.Result.ToString());
                  }
                  else
                  {
                    await Launcher.OpenAsync(urlMercado.Result.Result.ToString());
                  }
                }
                PopupPage popupPage = PopupNavigation.Instance.PopupStack.ToList<PopupPage>().Find(p => p.GetType() == typeof (MyOrdersPage));
                if (popupPage != null)
                {
                  await PopupNavigation.Instance.RemovePageAsync(popupPage, true);
                }
                await PopupNavigation.Instance.PushAsync(new AcceptedPage(), true);
                await PopupNavigation.Instance.RemovePageAsync(this, true);
              };
              await this.Navigation.PushPopupAsync(popup, true);
            }
            else
            {
              // The order already exists at this point, so the user still sees AcceptedPage,
              // followed by a warning that the payment link could not be obtained.
              await PopupNavigation.Instance.PushAsync(new AcceptedPage(), true);
              await PopupNavigation.Instance.RemovePageAsync(this, true);
              await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema con el servidor", Type.Warning, false), true);
            }
          }
          else
          {
            // Non-Mercado Pago single-branch path: the same cleanup and confirmation as the
            // Confirm handler, with no payment step.
            PopupPage ordersPage = PopupNavigation.Instance.PopupStack.ToList<PopupPage>().Find(p => p.GetType() == typeof (MyOrdersPage));
            if (ordersPage != null)
            {
              await PopupNavigation.Instance.RemovePageAsync(ordersPage, true);
            }
            await PopupNavigation.Instance.PushAsync(new AcceptedPage(), true);
            await PopupNavigation.Instance.RemovePageAsync(this, true);
          }
        }
      }
      else
      {
        // The message is chosen in a fixed order. A failed inner result's Log comes first.
        // Otherwise a failed outer request's non-blank Log is used. Otherwise the generic text
        // stays. For example, if the request succeeds but the inner result fails with Log "Sin
        // stock", the alert shows "Sin stock".
        string text = "Ocurrió un problema con el servidor";
        Transaction<List<Transaction<PedidoNuevo>>> result = transPedido.Result;
        bool flag;
        if (result == null)
          flag = false;
        else
          flag = !result.IsSuccess();
        if (flag)
          text = transPedido.Result.Log;
        else if (!transPedido.IsSuccess() && !string.IsNullOrWhiteSpace(transPedido.Log))
          text = transPedido.Log;
        // The loader removal is not awaited, so the alert can be pushed while the loader is still
        // closing.
        PopupNavigation.Instance.RemovePageAsync(loader, true);
        await PopupNavigation.Instance.PushAsync(new AlertDialog(text, Type.Warning, false), true);
      }
    }

    /// <summary>
    /// Resets acceptedPage when the confirm-order page goes away.
    /// </summary>
    private void PageConfirmPedido_Disappearing(object sender, EventArgs e)
    {
      this.acceptedPage = false;
    }

    /// <summary>
    /// Shows the server's "log" text as an error alert. A null response or a blank log shows
    /// nothing. If the property is missing, the indexer returns null and ToString throws, and the
    /// empty catch swallows that, so nothing is shown either.
    /// </summary>
    private async void CatchError(JObject response)
    {
      try
      {
        if (response == null)
          return;
        string str = response["log"].ToString();
        if (string.IsNullOrWhiteSpace(str))
          return;
        await PopupNavigation.Instance.PushAsync(new AlertDialog(str, Type.Error, false), true);
      }
      catch (Exception ex)
      {
      }
    }

    /// <summary>
    /// Converts an order into line items with prices in integer hundredths, e.g. a unit price of
    /// 12.50 gives 1250. The list holds products, then combos, then shipping (delivery only and
    /// cost above zero), then the tip. Any exception stops the build and returns the items added so
    /// far.
    /// </summary>
    private List<object> GetItemsConekta(PedidoNuevo pedido, string propina)
    {
      List<object> objectList = new List<object>();
      try
      {
        foreach (PedidoNuevoProducto producto in pedido.Productos)
        {
          var item = new { name = producto.nombreProducto, unit_price = Convert.ToInt32(producto.precioUnitarioFinal * 100M), quantity = producto.cantidad };
          objectList.Add((object) item);
        }
        foreach (PedidoNuevoCombo combo in pedido.Combos)
        {
          var item = new { name = combo.nombreCombo, unit_price = Convert.ToInt32(combo.precioCombo * 100M), quantity = combo.cantidad };
          objectList.Add((object) item);
        }
        if (pedido.entregaDomicilio)
        {
          PedidoNuevoPago pedidoPago = pedido.PedidoPago;
          bool flag;
          // A missing PedidoPago counts as no shipping charge.
          if (pedidoPago == null)
          {
            flag = false;
          }
          else
          {
            decimal costoEnvio = pedidoPago.costoEnvio;
            decimal num = new decimal();
            flag = costoEnvio > num;
          }
          if (flag)
          {
            var item = new { name = "Envío", unit_price = Convert.ToInt32(pedido.PedidoPago.costoEnvio * 100M), quantity = 1 };
            objectList.Add((object) item);
          }
        }
        if (!string.IsNullOrEmpty(propina))
        {
          // The tip must parse as a whole number before it is scaled: "15" gives 1500. "15.5"
          // throws, so the catch returns the list without a tip line.
          var item = new { name = "Propina repartidor", unit_price = Convert.ToInt32(propina) * 100, quantity = 1 };
          objectList.Add((object) item);
        }
      }
      catch (Exception ex)
      {
      }
      return objectList;
    }

    /// <summary>
    /// Resets acceptedPage when the phone-request page goes away.
    /// </summary>
    private void RequestPhone_Disappearing(object sender, EventArgs e)
    {
      this.acceptedPage = false;
    }

    /// <summary>
    /// Reapplies the delivery-vehicle selection for the given id through VehiculosCommand. An id
    /// not found in VehiculosList changes nothing.
    /// </summary>
    private void UpdateCostos(int id_vehiculo)
    {
      ShoppingCarViewModelV1_1.VehiculosDeEntregaInterfaz vehiculosDeEntrega = this.VehiculosList.Find(x => x.idVehiculo == id_vehiculo);
      if (vehiculosDeEntrega == null)
        return;
      this.VehiculosCommand.Execute((object) vehiculosDeEntrega);
    }

    /// <summary>
    /// Adds every cart detail of the branch to one order: the first order in the list is reused, or
    /// created by GeneratePedido when the list is empty. For home delivery without an address the
    /// method returns and leaves the list untouched.
    /// </summary>
    private void ArmadoPedidos(
      List<PedidoNuevo> pedidos,
      DireccionCliente direccion,
      ShoppingCarViewModelV1_1.SucursalInfo sucursal)
    {
      if (sucursal.RecibirEnDomicilio.Value && direccion == null)
        return;
      foreach (CarritoDetalle carritoDetalle in sucursal.CarritoDetalles)
      {
        PedidoNuevo p = pedidos.FirstOrDefault<PedidoNuevo>();
        if (p == null)
        {
          p = this.GeneratePedido(direccion, sucursal);
          pedidos.Add(p);
        }
        if (carritoDetalle.IsProduct)
        {
          PedidoNuevoProducto pedidoNuevoProducto = new PedidoNuevoProducto()
          {
            id_producto = (int) carritoDetalle.id_producto.Value,
            id_pedido = 0,
            id_combo = new int?(),
            id_descuento = new int?(),
            cantidad = carritoDetalle.producto.cantidad,
            comentario = carritoDetalle.producto.comentario,
            nombreProducto = carritoDetalle.producto.nombre,
            precio = (decimal) carritoDetalle.producto.precio.Value,
            costo_final = carritoDetalle.producto.costo_final.Value,
            precioRegular = (decimal) carritoDetalle.producto.precio.Value,
            Complementos = carritoDetalle.producto.complementos.Select<Complemento, long?>(complemento => complemento.id_complemento_resp).ToList<long?>(),
            costo_complementos = (decimal) carritoDetalle.producto.costo_complementos.Value
          };
          // These running totals are provisional. The ForEach at the end overwrites importe with
          // ImporteTotal and totalPagado with importe plus costoEnvio.
          p.PedidoPago.importe = p.PedidoPago.importe + pedidoNuevoProducto.Importe;
          p.PedidoPago.totalPagado = p.PedidoPago.importe + sucursal.costoEnvio;
          p.Productos.Add(pedidoNuevoProducto);
        }
        else
        {
          PedidoNuevoCombo pedidoNuevoCombo = new PedidoNuevoCombo()
          {
            cantidad = carritoDetalle.comboCarrito.cantidad,
            id_combo = (int) carritoDetalle.id_combo.Value,
            precioCombo = (decimal) carritoDetalle.comboCarrito.precioCombo.Value,
            precioRegular = (decimal) carritoDetalle.comboCarrito.precioRegular.Value,
            nombreCombo = carritoDetalle.comboCarrito.nombre
          };
          p.PedidoPago.importe = p.PedidoPago.importe + pedidoNuevoCombo.precioCombo;
          p.PedidoPago.totalPagado = p.PedidoPago.importe + p.PedidoPago.totalPagado;
          p.Combos.Add(pedidoNuevoCombo);
        }
      }
      // At most one coupon id is sent. The same list instance is assigned to every order.
      List<int> listCupones = new List<int>();
      if (sucursal.cuponHelper != null)
        listCupones.Add(sucursal.cuponHelper.idCupon);
      pedidos.ForEach(p =>
      {
        p.PedidoPago.importe = p.ImporteTotal;
        // The payment code comes from the branch's PagoEnEfectivo, as set by the *Tapped handlers.
        p.PedidoPago.tipoPago = sucursal.PagoEnEfectivo;
        p.PedidoPago.costoEnvio = sucursal.costoEnvio;
        p.kmNegocioCliente = sucursal.kmNegocioCliente;
        p.etaReparto = sucursal.etaReparto;
        p.PedidoPago.totalPagado = p.PedidoPago.importe + p.PedidoPago.costoEnvio;
        p.PedidoPago.pagaCon = sucursal.PagaCon;
        p.Cupones = listCupones;
      });
    }

    /// <summary>
    /// Creates an empty order for the current user. It needs direccion to be non-null when
    /// RecibirEnDomicilio is true, which ArmadoPedidos checks first. For pickup, the vehicle is
    /// null, the coordinates are zero and the address is "N/A". For delivery, the address is "calle
    /// numeroExterior colonia ciudad, estado CP". The empty collections and payment object let
    /// ArmadoPedidos add to them at once.
    /// </summary>
    private PedidoNuevo GeneratePedido(
      DireccionCliente direccion,
      ShoppingCarViewModelV1_1.SucursalInfo sucursal)
    {
      PedidoNuevo pedidoNuevo = new PedidoNuevo();
      pedidoNuevo.id_cliente = AppEnvironment.MiUsuario.id_usuario;
      PedidoNuevo pedido1 = pedidoNuevo;
      int? nullable1;
      if (!sucursal.RecibirEnDomicilio.Value)
      {
        int? nullable2 = new int?();
        nullable1 = nullable2;
      }
      else
        nullable1 = sucursal?.idVehiculoSelected;
      pedido1.id_tipo_vehiculo = nullable1;
      pedidoNuevo.clienteLatitud = sucursal.RecibirEnDomicilio.Value ? direccion.latitud : Decimal.Zero;
      pedidoNuevo.clienteLongitud = sucursal.RecibirEnDomicilio.Value ? direccion.longitud : Decimal.Zero;
      pedidoNuevo.direccion = sucursal.RecibirEnDomicilio.Value ? direccion.calle + " " + direccion.numeroExterior + " " + direccion.colonia + " " + direccion.ciudad + ", " + direccion.estado + " " + direccion.CP : "N/A";
      pedidoNuevo.entregaDomicilio = sucursal.RecibirEnDomicilio.Value;
      pedidoNuevo.id_sucursal = sucursal.IdSucursal;
      pedidoNuevo.id_socio = 0;
      pedidoNuevo.Combos = new List<PedidoNuevoCombo>();
      pedidoNuevo.Descuentos = new List<PedidoNuevoDescuento>();
      pedidoNuevo.PedidoPago = new PedidoNuevoPago();
      pedidoNuevo.Productos = new List<PedidoNuevoProducto>();
      pedidoNuevo.referencia = direccion?.referencia;
      return pedidoNuevo;
    }

    /// <summary>
    /// When the current code is 1 or there is no stored card, the tap opens the payment-method
    /// chooser and the selection stays as it is. Otherwise card is selected with code 6, the CVV
    /// entry is enabled and the tip is shown unless sucursalTapp is set.
    /// </summary>
    private void CardTapped(object obj)
    {
      if (!(obj is ShoppingCarViewModelV1_1.SucursalInfo sucursalInfo))
        return;
      if (sucursalInfo.PagoEnEfectivo == 1 || sucursalInfo.CardDB == null)
      {
        this.OpenPaymentMethods((object) null);
      }
      else
      {
        sucursalInfo.BackGroundFrameCard = Color.FromHex("#E3E8F0");
        sucursalInfo.BackGroundFrameEfectivo = Color.White;
        sucursalInfo.VisibleIconEfectivo = false;
        sucursalInfo.BackGroundFrameTerminal = Color.White;
        sucursalInfo.BackGroundFrameMercadoPago = Color.White;
        sucursalInfo.BackGroundFrameTransferencia = Color.White;
        sucursalInfo.frmPayWith = Color.Transparent;
        sucursalInfo.lblPayWith = (Color) Application.Current.Resources["GrayVelnobex"];
        sucursalInfo.lblPw = (Color) Application.Current.Resources["GrayVelnobex"];
        sucursalInfo.VisibleIconTerminal = false;
        sucursalInfo.VisibleIconTarjeta = true;
        sucursalInfo.VisibleIconTransferencia = false;
        sucursalInfo.VisibleIconMercadoPago = false;
        sucursalInfo.PagoEnEfectivo = 6;
        sucursalInfo.EnabledEntryCVV = true;
        sucursalInfo.ShowPayWith = false;
        sucursalInfo.OpacityCvv = Decimal.One;
        sucursalInfo.ShowCvv = true;
        sucursalInfo.ShowTip = !this.sucursalTapp;
      }
    }

    /// <summary>
    /// Selects cash with code 0. The CVV is cleared, the tip is hidden and reset to "0", and the
    /// "pay with" amount field is shown.
    /// </summary>
    private void EfectivoTapped(object obj)
    {
      if (!(obj is ShoppingCarViewModelV1_1.SucursalInfo sucursalInfo))
        return;
      sucursalInfo.BackGroundFrameEfectivo = Color.FromHex("#E3E8F0");
      sucursalInfo.BackGroundFrameCard = Color.White;
      sucursalInfo.BackGroundFrameTerminal = Color.White;
      sucursalInfo.BackGroundFrameMercadoPago = Color.White;
      sucursalInfo.BackGroundFrameTransferencia = Color.White;
      sucursalInfo.frmPayWith = Color.White;
      sucursalInfo.lblPayWith = (Color) Application.Current.Resources["NavyBlueVelnobex"];
      sucursalInfo.lblPw = Color.Black;
      sucursalInfo.VisibleIconTerminal = false;
      sucursalInfo.VisibleIconEfectivo = true;
      sucursalInfo.VisibleIconTarjeta = false;
      sucursalInfo.VisibleIconTransferencia = false;
      sucursalInfo.VisibleIconMercadoPago = false;
      sucursalInfo.PagoEnEfectivo = 0;
      sucursalInfo.EnabledEntryCVV = false;
      sucursalInfo.ShowCvv = false;
      sucursalInfo.ShowPayWith = true;
      sucursalInfo.CVV = (string) null;
      sucursalInfo.ShowTip = false;
      sucursalInfo.tip = "0";
    }

    /// <summary>
    /// Selects terminal with code 4. The tip and the CVV field are hidden, but any CVV value is
    /// kept.
    /// </summary>
    private void TerminalTapped(object obj)
    {
      if (!(obj is ShoppingCarViewModelV1_1.SucursalInfo sucursalInfo))
        return;
      sucursalInfo.BackGroundFrameCard = Color.White;
      sucursalInfo.BackGroundFrameEfectivo = Color.White;
      sucursalInfo.BackGroundFrameMercadoPago = Color.White;
      sucursalInfo.BackGroundFrameTransferencia = Color.White;
      sucursalInfo.BackGroundFrameTerminal = Color.FromHex("#E3E8F0");
      sucursalInfo.frmPayWith = Color.Transparent;
      sucursalInfo.lblPayWith = (Color) Application.Current.Resources["GrayVelnobex"];
      sucursalInfo.lblPw = (Color) Application.Current.Resources["GrayVelnobex"];
      sucursalInfo.VisibleIconEfectivo = false;
      sucursalInfo.VisibleIconTarjeta = false;
      sucursalInfo.VisibleIconTerminal = true;
      sucursalInfo.VisibleIconTransferencia = false;
      sucursalInfo.VisibleIconMercadoPago = false;
      sucursalInfo.ShowCvv = false;
      sucursalInfo.ShowPayWith = false;
      sucursalInfo.PagoEnEfectivo = 4;
      sucursalInfo.ShowTip = false;
    }

    /// <summary>
    /// Selects transfer using the TRANSFERENCIA code. The tip shows unless sucursalTapp is set.
    /// </summary>
    private void TransferenciaTapped(object obj)
    {
      if (!(obj is ShoppingCarViewModelV1_1.SucursalInfo sucursalInfo))
        return;
      sucursalInfo.BackGroundFrameCard = Color.White;
      sucursalInfo.BackGroundFrameEfectivo = Color.White;
      sucursalInfo.BackGroundFrameTerminal = Color.White;
      sucursalInfo.BackGroundFrameMercadoPago = Color.White;
      sucursalInfo.BackGroundFrameTransferencia = Color.FromHex("#E3E8F0");
      sucursalInfo.frmPayWith = Color.Transparent;
      sucursalInfo.lblPayWith = (Color) Application.Current.Resources["GrayVelnobex"];
      sucursalInfo.lblPw = (Color) Application.Current.Resources["GrayVelnobex"];
      sucursalInfo.VisibleIconEfectivo = false;
      sucursalInfo.VisibleIconTarjeta = false;
      sucursalInfo.VisibleIconTerminal = false;
      sucursalInfo.VisibleIconTransferencia = true;
      sucursalInfo.VisibleIconMercadoPago = false;
      sucursalInfo.ShowCvv = false;
      sucursalInfo.ShowPayWith = false;
      sucursalInfo.PagoEnEfectivo = TRANSFERENCIA;
      sucursalInfo.ShowTip = !this.sucursalTapp;
    }

    /// <summary>
    /// Selects Mercado Pago with code 2, the value that sendOrderMercadoPago checks before
    /// requesting a payment link.
    /// </summary>
    private void MercadoPagoTapped(object obj)
    {
      if (!(obj is ShoppingCarViewModelV1_1.SucursalInfo sucursalInfo))
        return;
      sucursalInfo.BackGroundFrameCard = Color.White;
      sucursalInfo.BackGroundFrameEfectivo = Color.White;
      sucursalInfo.BackGroundFrameTerminal = Color.White;
      sucursalInfo.BackGroundFrameMercadoPago = Color.FromHex("#E3E8F0");
      sucursalInfo.frmPayWith = Color.Transparent;
      sucursalInfo.lblPayWith = (Color) Application.Current.Resources["GrayVelnobex"];
      sucursalInfo.lblPw = (Color) Application.Current.Resources["GrayVelnobex"];
      sucursalInfo.BackGroundFrameTransferencia = Color.White;
      sucursalInfo.VisibleIconEfectivo = false;
      sucursalInfo.VisibleIconTarjeta = false;
      sucursalInfo.VisibleIconTerminal = false;
      sucursalInfo.VisibleIconTransferencia = false;
      sucursalInfo.VisibleIconMercadoPago = true;
      sucursalInfo.ShowCvv = false;
      sucursalInfo.ShowPayWith = false;
      sucursalInfo.PagoEnEfectivo = 2;
      sucursalInfo.ShowTip = !this.sucursalTapp;
    }

    /// <summary>
    /// Lowers a cart line's quantity by one. Lines already at 1 are left alone. The branch is
    /// matched by id_carrito, and a detail with a null id_carrito matches none. The line inside it
    /// is matched by ID.
    /// </summary>
    private async void RestarCantidadProducto(object obj)
    {
      if (!(obj is CarritoDetalle carritoDetalle))
        return;
      try
      {
        ShoppingCarViewModelV1_1.SucursalInfo sucursalInfo = this.VM.Sucursals.FirstOrDefault<ShoppingCarViewModelV1_1.SucursalInfo>(x =>
        {
          long id_carrito = x.id_carrito;
          long? idCarrito = carritoDetalle.id_carrito;
          return id_carrito == idCarrito.GetValueOrDefault() && idCarrito.HasValue;
        });
        if (sucursalInfo == null)
          return;
        // Two IDs count as equal when both are null or both hold the same value.
        CarritoDetalle c = sucursalInfo.CarritoDetalles.FirstOrDefault<CarritoDetalle>(det =>
        {
          long? id = det.ID;
          long? id1 = carritoDetalle.ID;
          return id.GetValueOrDefault() == id1.GetValueOrDefault() && id.HasValue == id1.HasValue;
        });
        double? nullable1;
        if (c == null)
          return;
        // For products, costo_final is the new quantity times (precio + costo_complementos). For
        // example, going from 3 to 2 with precio 50 and complementos 10 gives 2 × 60 = 120, which
        // also becomes the line's importe.
        if (c.IsProduct)
        {
          if (c.producto.cantidad <= 1)
            return;
          --c.producto.cantidad;
          ProductoCarrito producto1 = c.producto;
          double cantidad1 = (double) c.producto.cantidad;
          nullable1 = c.producto.precio;
          double? costoComplementos1 = carritoDetalle.producto.costo_complementos;
          double? nullable2;
          if (!(nullable1.HasValue & costoComplementos1.HasValue))
          {
            nullable2 = new double?();
          }
          else
          {
            double valueOrDefault = nullable1.GetValueOrDefault();
            double num = costoComplementos1.GetValueOrDefault();
            nullable2 = new double?(valueOrDefault + num);
          }
          nullable1 = nullable2;
          double? nullable3;
          if (!nullable1.HasValue)
            nullable3 = new double?();
          else
            nullable3 = new double?(cantidad1 * nullable1.GetValueOrDefault());
          producto1.costo_final = nullable3;
          nullable1 = c.producto.costo_final;
          c.importe = nullable1.Value;
          c.cantidad = c.producto.cantidad;
          // Only product lines are recorded in allproductosModify. Combo changes are not.
          this.allproductosModify.Add(carritoDetalle);
        }
        else
        {
          // For combos, importe is the new quantity times precioCombo, e.g. 2 × 80 = 160.
          if (c.comboCarrito.cantidad <= 1)
            return;
          --c.comboCarrito.cantidad;
          double cantidad1 = (double) c.comboCarrito.cantidad;
          nullable1 = c.comboCarrito.precioCombo;
          double? nullable5;
          if (!nullable1.HasValue)
            nullable5 = new double?();
          else
            nullable5 = new double?(cantidad1 * nullable1.GetValueOrDefault());
          c.importe = nullable5.Value;
          c.cantidad = c.comboCarrito.cantidad;
        }
        (bool, CarritoHelper.STATUS_CODE) tuple = await CarritoHelper.UpdateCantidad(carritoDetalle.ID.Value, c.cantidad, c.IsProduct);
        bool isSuccess = tuple.Item1;
        CarritoHelper.STATUS_CODE code = tuple.Item2;
        if (isSuccess)
        {
          this.UpdateCostosPedido(sucursalInfo);
        }
        else
        {
          if (!isSuccess && code == CarritoHelper.STATUS_CODE.NONE)
          {
            Console.WriteLine("Ocurrio un error con la petición");
            return;
          }
          if (!isSuccess)
          {
            if (code == CarritoHelper.STATUS_CODE.ERROR)
              Console.WriteLine("Ocurrio un error al ejecutar la petición");
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception is sent to the server's error log with the device info and this method's
        // name.
        await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ShoppingCarV2.xaml.cs", "RestarCantidadProducto"));
      }
    }
  }
}
