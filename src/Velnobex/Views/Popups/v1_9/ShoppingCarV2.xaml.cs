/*
 * Checkout logic of the cart popup, handled one business (branch) at a time. Tapping a delivery
 * vehicle restyles that branch's vehicle list, copies the chosen vehicle's cost, ETA, distance and
 * id onto the branch, and recomputes its subtotal and total strings. Before sending, Validations
 * (which calls EnvioIsValid) and MontoIsValid gate the order, showing one warning dialog for the
 * first failure. pushPopUpTimerAsync then shows a countdown popup. Only its send event posts the
 * class's pending orders and clears the stored cart. Depending on the payment type, it then
 * charges a saved card through Conekta, opens a MercadoPago link, shows SPEI details, or just
 * finishes. The branch list in VM.Sucursals and the ExcecuteEvent flag are changed along the way.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Controls;
using Velnobex.DAO;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using Velnobex.ViewModels;

using StaticMethods = Velnobex.Clases.Methods;

namespace Velnobex.Views.Popups
{
    public partial class ShoppingCarV2 : PopUpRender
    {
        #region Metodos de Carrito
        /// <summary>
        /// Handler for a tapped delivery vehicle: it marks that vehicle as the branch's choice,
        /// both visually and in the branch's delivery fields, and refreshes the branch totals.
        /// </summary>
        private void VehiculosTapped(object obj)
        {
            try
            {
                // Only vehicle items are handled; any other argument falls through and nothing
                // changes.
                if (obj is ShoppingCarViewModelV1_1.VehiculosDeEntregaInterfaz vehiculoSelected)
                {
                    if (vehiculoSelected is null)
                    {
                        return;
                    }

                    // Tapping a vehicle whose shipping is not valid leaves the current selection,
                    // styling and totals as they were.
                    if (!vehiculoSelected.EnvioIsValid)
                    {
                        return;
                    }

                    // The owning branch is found by IdSucursal in Sucursals; if no branch matches,
                    // nothing is restyled or recalculated.
                    var sucursalVehiculo = Sucursals.Find(x => x.IdSucursal == vehiculoSelected.IdSucursal);
                    if (sucursalVehiculo != null)
                    {
                        // Resets every valid vehicle of the branch to the unselected look (sky
                        // blue text and border on white), so only the tapped one ends up
                        // highlighted after the steps below. Vehicles with invalid shipping are
                        // not touched and keep their current look.
                        foreach (var vehiculos in sucursalVehiculo.VehiculosDeEntrega.Where(x => x.EnvioIsValid).ToList())
                        {
                            vehiculos.TextColorCostoVehiculo = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                            vehiculos.TextColorTiempoVehiculo = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                            vehiculos.BackGroundFrameVehiculo = Color.White;
                            vehiculos.BorderColorFrameVehiculo = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                            var icono = "";
                            // Vehicle ids 3, 4 and 5 each map to an embedded SVG resource path;
                            // any other id gets an empty icon path.
                            switch (vehiculos.idVehiculo)
                            {
                                case 3:
                                    icono = "resource://Velnobex.Svg.bici-a.svg";
                                    break;

                                case 4:
                                    icono = "resource://Velnobex.Svg.moto-a.svg";
                                    break;

                                case 5:
                                    icono = "resource://Velnobex.Svg.carro-a.svg";
                                    break;
                            }
                            vehiculos.icon = icono;
                        }

                        // Selected look for the tapped vehicle: white text on the navy background
                        // with a transparent border. The icon uses the same id-to-resource mapping
                        // as the loop above.
                        vehiculoSelected.TextColorCostoVehiculo = Color.White;
                        vehiculoSelected.TextColorTiempoVehiculo = Color.White;
                        vehiculoSelected.BackGroundFrameVehiculo = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                        vehiculoSelected.BorderColorFrameVehiculo = Color.Transparent;
                        var icon = "";
                        switch (vehiculoSelected.idVehiculo)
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
                        // The chosen vehicle's ETA, distance, id and cost are copied onto the
                        // branch so checkout reads them from there; idVehiculoSelected is the
                        // value EnvioIsValid later matches against the vehicle list.
                        sucursalVehiculo.etaReparto = vehiculoSelected.eta;
                        sucursalVehiculo.kmNegocioCliente = vehiculoSelected.distanciaCliente;
                        vehiculoSelected.icon = icon;
                        sucursalVehiculo.idVehiculoSelected = vehiculoSelected.idVehiculo;
                        sucursalVehiculo.costoVehiculo = vehiculoSelected.Costo;
                        // SubTotal and Total are stored as strings in the current culture's
                        // currency format. Example: line amounts 100 and 50 with costoEnvio 30
                        // give 150 and 180, shown as "$150.00" and "$180.00" under a peso culture.
                        // The summed importe is cast to decimal before the branch's costoEnvio is
                        // added.
                        sucursalVehiculo.SubTotal = sucursalVehiculo.CarritoDetalles.Sum(x => x.importe).ToString("C");
                        sucursalVehiculo.Total = ((decimal)sucursalVehiculo.CarritoDetalles.Sum(x => x.importe) + sucursalVehiculo.costoEnvio).ToString("C");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is passed to CatchError; properties already assigned before the
                // failure keep their new values.
                CatchError(ex);
            }
        }

        /// <summary>
        /// Checks each order total against the minimum and maximum of the payment method chosen for
        /// the branch. PagoEnEfectivo holds that method's id, and only ids 0, 1 and 4 are checked,
        /// with messages for cash, card and terminal. The limits come from the MetodosPago entry
        /// whose ID equals that id. Any other id, or no matching entry, lets the order pass. Both
        /// bounds are inclusive: with montoMinimo 50 and montoMaximo 2000, totals of 50 and 2000
        /// pass, while 2500 shows the maximum warning and returns false.
        /// </summary>
        private async Task<bool> MontoIsValid(ShoppingCarViewModelV1_1.SucursalInfo sucursal, List<PedidoNuevo> pedidos)
        {
            // The method is chosen from the branch alone, so every order is tested against the
            // same limits. The first failing order stops the loop after its dialog, and an empty
            // order list returns true.
            foreach (var pedido in pedidos)
            {
                if (sucursal.PagoEnEfectivo == 0)
                {
                    var oMetodoPago = sucursal.MetodosPago.Find(pago => pago.ID == 0);
                    if (oMetodoPago != null)
                    {
                        if (pedido.ImporteTotal > oMetodoPago.montoMaximo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog(
                                $"Has excedido el monto máximo de compra para pago en efectivo. El monto máximo es de ${oMetodoPago.montoMaximo}", Type.Warning));
                            return false;
                        }
                        else if (pedido.ImporteTotal < oMetodoPago.montoMinimo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog(
                                $"El monto mínimo para compras en efectivo es de ${oMetodoPago.montoMinimo} pesos.", Type.Warning));
                            return false;
                        }
                    }
                }
                else if (sucursal.PagoEnEfectivo == 1)
                {
                    var oMetodoPago = sucursal.MetodosPago.Find(pago => pago.ID == 1);
                    if (oMetodoPago != null)
                    {
                        if (pedido.ImporteTotal > oMetodoPago.montoMaximo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog(
                                $"Has excedido el monto máximo de compra para pago con tarjeta. El monto máximo es de ${oMetodoPago.montoMaximo}", Type.Warning));
                            return false;
                        }
                        else if (pedido.ImporteTotal < oMetodoPago.montoMinimo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog(
                                $"El monto mínimo para compras con tarjeta es de ${oMetodoPago.montoMinimo} pesos.", Type.Warning));
                            return false;
                        }
                    }
                }
                else if (sucursal.PagoEnEfectivo == 4)
                {
                    var oMetodoPago = sucursal.MetodosPago.Find(pago => pago.ID == 4);
                    if (oMetodoPago != null)
                    {
                        if (pedido.ImporteTotal > oMetodoPago.montoMaximo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog(
                                $"Has excedido el monto máximo de compra para pago con terminal. El monto máximo es de ${oMetodoPago.montoMaximo}", Type.Warning));
                            return false;
                        }
                        else if (pedido.ImporteTotal < oMetodoPago.montoMinimo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog(
                                $"El monto mínimo para compras con terminal es de ${oMetodoPago.montoMinimo} pesos.", Type.Warning));
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Decides whether the branch's delivery choice can be served. Pickup (RecibirEnDomicilio
        /// false) always passes. Home delivery, or no choice yet, needs a vehicle whose idVehiculo
        /// equals idVehiculoSelected and whose EnvioIsValid is true.
        /// </summary>
        private bool EnvioIsValid(ShoppingCarViewModelV1_1.SucursalInfo sucursal)
        {
            if (sucursal.RecibirEnDomicilio.HasValue)
            {
                if (!sucursal.RecibirEnDomicilio.Value)
                {
                    return true;
                }
            }

            // If no vehicle carries the selected id, for instance while idVehiculoSelected is
            // still -1, the result is false.
            var vehiculo = sucursal.VehiculosDeEntrega.Find(vehiculo => vehiculo.idVehiculo == sucursal.idVehiculoSelected);
            if (vehiculo != null)
            {
                if(!vehiculo.EnvioIsValid)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the checkout checks in a fixed order, pushes one warning dialog for the first
        /// failure and returns false; true means every check passed. Amount limits are checked
        /// separately by MontoIsValid.
        /// </summary>
        private async Task<bool> Validations(ShoppingCarViewModelV1_1.SucursalInfo sucursal)
        {
            // A delivery method must be chosen first; past this check RecibirEnDomicilio.Value can
            // be read without throwing.
            if (!sucursal.RecibirEnDomicilio.HasValue)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Seleccione un método de entrega.", Type.Warning));
                return false;
            }

            // Home delivery also needs a customer address; pickup does not.
            if (sucursal.RecibirEnDomicilio.Value && sucursal.direccionCliente == null)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Seleccione una dirección de entrega.", Type.Warning));
                return false;
            }

            // This runs before the vehicle check below. For home delivery with no vehicle chosen,
            // the coverage message therefore appears first, unless some vehicle has id -1.
            if(!EnvioIsValid(sucursal))
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Lo sentimos, la dirección esta fuera de la zona de cobertura.", Type.Warning));
                return false;
            }

            // The branch must be open by its schedule and then also marked available; each has its
            // own message.
            if (!sucursal.SucursalHorario.abierto)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Lo sentimos, el negocio se encuentra cerrado en este momento.", Type.Warning));
                return false;
            }

            if (!sucursal.disponible)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Lo sentimos, el negocio no se encuentra disponible en este momento.", Type.Warning));
                return false;
            }

            // -1 marks that no vehicle is chosen, and it only blocks home delivery; pickup needs
            // no vehicle.
            if (sucursal.idVehiculoSelected == -1)
            {
                if (sucursal.RecibirEnDomicilio.Value)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Seleccione un vehículo de entrega.", Type.Warning));
                    return false;
                }
            }

            // Only payment method 1, the card case in MontoIsValid, asks for a CVV; a
            // whitespace-only value counts as missing.
            if (sucursal.PagoEnEfectivo == 1 && string.IsNullOrWhiteSpace(sucursal.CVV))
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingresa el CVV de tu tarjeta.", Type.Warning));
                return false;
            }

            if (sucursal.ShowTip)
            {
                // The pattern accepts only the digits 0 to 9, so "10.5", "-5" and " 10" are
                // rejected. Because it also matches an empty string, the IsNullOrEmpty test is
                // what rejects a blank tip. The tip is checked only when ShowTip is set.
                if (!Regex.IsMatch(sucursal.tip, "^[0-9]*$") || string.IsNullOrEmpty(sucursal.tip))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingresa una cantidad para propina valida.", Type.Warning));
                    return false;
                }
            }

            // -1 means no payment method is selected. The CVV check above fires only for method 1,
            // so it cannot preempt this message.
            if (sucursal.PagoEnEfectivo == -1)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Seleccione su método de pago.", Type.Warning));
                return false;
            }

            // For home delivery the shipping cost must have been computed; CostoEnvioValido is not
            // checked for pickup.
            if ((sucursal.RecibirEnDomicilio.Value) && !sucursal.CostoEnvioValido)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("No se pudo calcular el costo de envío. Seleccione una dirección e intentelo de nuevo.", Type.Warning));
                return false;
            }

            // A coupon with tipoCupon 2 is refused when the branch is set for pickup through
            // RecibirEnSucursal.
            if (sucursal.hasCupon && sucursal.cuponHelper.tipoCupon == 2 && sucursal.RecibirEnSucursal)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("El cupón agregado solo aplica para entrgas a domicilio.", Type.Warning));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reports whether any cart line is not a product (IsProduct false). An empty cart, or any
        /// exception while reading the lines, gives false.
        /// </summary>
        private bool ExistComboInPedido(ShoppingCarViewModelV1_1.SucursalInfo sucursal)
        {
            try
            {
                foreach (var detalle in sucursal.CarritoDetalles)
                {
                    if (!detalle.IsProduct)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Shows the countdown popup that comes before an order is sent and wires up what happens
        /// when it ends. The ordering work runs later, in the CancelPedido handler, when the popup
        /// raises its event. The surrounding try covers only building and pushing the popup.
        /// </summary>
        public async Task pushPopUpTimerAsync(ShoppingCarViewModelV1_1.SucursalInfo sucursal, int typePay)
        {
            try
            {
                PopUpTimerPedido popUpTimerPedido = new PopUpTimerPedido("Su pedido se está enviando...", "Continuar con mi pedido");
                // PageConfirmPedido_Disappearing runs whenever the countdown popup disappears,
                // whatever the outcome.
                popUpTimerPedido.Disappearing += PageConfirmPedido_Disappearing;
                popUpTimerPedido.CancelPedido += async (PopUpTimerPedido.CancelarPedido ev) =>
                {
                    // Only Enviar submits the order; any other event value does nothing here.
                    if (ev == PopUpTimerPedido.CancelarPedido.Enviar)
                    {
                        // A loader popup is shown while the orders are posted; the success branch
                        // and the error branch each remove it.
                        var loader = StaticMethods.Loader();
                        await PopupNavigation.Instance.PushAsync(loader);
                        // Posts the class's pending orders (pedidos) with the value 300 and the
                        // branch's tip string.
                        var transPedido = await CoreController.AddPedidoV3(pedidos, 300, sucursal.tip);
                        // Success needs the outer call, its inner result and that result's status
                        // to all succeed; anything else goes to the error branch at the end.
                        if (transPedido.IsSuccess() && transPedido.Result != null && transPedido.Result.IsSuccess())
                        {
                            if (transPedido.Result.IsSuccess())
                            {
                                // ExcecuteEvent is lowered while the cart is cleared. Each early
                                // return below raises it again, while a single-branch success
                                // leaves it lowered.
                                ExcecuteEvent = false;
                                // Removes the cart through CarritoHelper, then deletes this
                                // branch's rows from the local cart and coupon collections,
                                // matching on IdSucursal.
                                await CarritoHelper.DeleteCarrito(sucursal.id_carrito);
                                SucursalCarritoDAO.Instance.Collection.Delete(x => x.IdSucursal == sucursal.IdSucursal);
                                CuponCarritoDAO.Instance.Collection.Delete(x => x.id_sucursal == sucursal.IdSucursal);
                                PopupNavigation.Instance.RemovePageAsync(loader);
                                JObject responseConekta = null;
                                // variasSucursales is read before this branch is removed, so it
                                // tells whether other branches were still in checkout. tipoPago
                                // comes from the first order in the response; together they decide
                                // which of the two blocks below run.
                                var variasSucursales = VM.Sucursals.Count > 1;
                                var tipoPago = transPedido.Result.Result.FirstOrDefault()?.Result?.PedidoPago.tipoPago;
                                // With several branches, a success alert is shown, the sent branch
                                // is dropped from the list and the rest stay open. This popup
                                // closes only when the list becomes empty.
                                if (variasSucursales)
                                {
                                    PopupNavigation.Instance.PushAsync(new AlertDialog("Tu pedido ha sido enviado al negocio", Type.Success));
                                    VM.Sucursals.Remove(sucursal);
                                    ExcecuteEvent = true;
                                    if (VM.Sucursals.Count.Equals(0))
                                    {
                                        await PopupNavigation.Instance.RemovePageAsync(this);
                                    }
                                    var pedido = transPedido.Result.Result.FirstOrDefault()?.Result;
                                    // Type 6 charges the saved card through Conekta inside this
                                    // block. MercadoPago and SPEI are handled by the next block,
                                    // and other types end with the alert above.
                                    if (pedido.PedidoPago.tipoPago == 6)// es un pago con conekta
                                    {
                                        responseConekta = null;
                                        try
                                        {
                                            // One charge whose payment source is the stored card
                                            // id from VM.CardDB.
                                            var tarjetas = new List<object>()
                                                {
                                                    new
                                                    {
                                                        payment_method = new
                                                        {
                                                            type = "card",
                                                            payment_source_id = VM.CardDB.CardId
                                                        }
                                                    }
                                                };              
                                            // The amount is sent in cents: ImporteTotal times 100
                                            // through Convert.ToInt32, which rounds to the nearest
                                            // whole number with ties to even, so 123.45 becomes
                                            // 12345. This block uses ImporteTotal; the
                                            // single-branch block below uses
                                            // PedidoPago.totalPagado.
                                            var orden = new
                                            {
                                                currency = "MXN",
                                                amount = Convert.ToInt32(pedido.ImporteTotal * 100),
                                                line_items = GetItemsConekta(pedido, sucursal.tip),
                                                discount_lines = new List<object>(),
                                                customer_info = new
                                                {
                                                    customer_id = AppEnvironment.MiUsuario.id_customer_conekta
                                                },
                                                charges = tarjetas
                                            };

                                            var test = JsonConvert.SerializeObject(orden);
                                            // The payment order is created for the order's ID.
                                            var yayconekta = await ConektaController.CreatePaymentOrder(pedido.ID, orden);
                                            if (yayconekta.IsSuccess())
                                            {
                                                // The result is serialized and parsed back into a
                                                // JObject so its statusCode can be read. Any status
                                                // other than 200 goes to CatchError and returns with
                                                // this popup still open.
                                                var jikke = JsonConvert.SerializeObject(yayconekta.Result);
                                                responseConekta = JObject.Parse(jikke);

                                                if (Convert.ToInt32(responseConekta["statusCode"]) != 200)
                                                {
                                                    CatchError(responseConekta);
                                                    ExcecuteEvent = true;
                                                    return;
                                                }
                                                else
                                                {

                                                    // On status 200, any open MyOrdersPage popup is
                                                    // closed before AcceptedPage is shown, and then this
                                                    // popup is removed.
                                                    var MyOrdersPage = PopupNavigation.Instance.PopupStack.ToList().Find(p => p.GetType() == typeof(MyOrdersPage));
                                                    if (MyOrdersPage != null)
                                                    {
                                                        await PopupNavigation.Instance.RemovePageAsync(MyOrdersPage);
                                                    }

                                                    await PopupNavigation.Instance.PushAsync(new AcceptedPage());
                                                }
                                            }
                                            else
                                            {
                                                // A failed call shows a server error, raises
                                                // ExcecuteEvent and returns before this popup is
                                                // removed.
                                                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema con el servidor", Type.Error, false), true);
                                                ExcecuteEvent = true;
                                                return;
                                            }
                                            await PopupNavigation.Instance.RemovePageAsync(this);
                                        }
                                        catch (Exception)
                                        {
                                            // If the response had already been parsed, it goes to
                                            // CatchError; otherwise a generic server error is
                                            // shown. In both cases ExcecuteEvent is raised and
                                            // this popup stays open.
                                            if (responseConekta != null)
                                                CatchError(responseConekta);
                                            else
                                                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema con el servidor", Type.Error, false), true);
                                            ExcecuteEvent = true;
                                            return;
                                        }
                                    }

                                }
                                // MercadoPago (2) and SPEI (10) are paid outside the app, whether the cart holds one business or several
                                if (!variasSucursales || tipoPago == 2 || tipoPago == 10)
                                {
                                    // Reached for a single branch with any payment type, or for
                                    // several branches when the type is 2 or 10. With several
                                    // branches and type 6, the block above has already handled the
                                    // charge.
                                    var pedido = transPedido.Result.Result.FirstOrDefault()?.Result;
                                    if (pedido?.PedidoPago.tipoPago == 6)// es un pago con conekta
                                    {
                                        responseConekta = null;
                                        try
                                        {
                                            var tarjetas = new List<object>()
                                                {
                                                    new
                                                    {
                                                        payment_method = new
                                                        {
                                                            type = "card",
                                                            payment_source_id = VM.CardDB.CardId
                                                        }
                                                    }
                                                };

                                            // Same Conekta flow as above, but it charges
                                            // PedidoPago.totalPagado in cents, so 250.50 becomes
                                            // 25050.
                                            var orden = new
                                            {
                                                currency = "MXN",
                                                amount = Convert.ToInt32(pedido.PedidoPago.totalPagado * 100),
                                                line_items = GetItemsConekta(pedido, sucursal.tip),
                                                discount_lines = new List<object>(),
                                                customer_info = new
                                                {
                                                    customer_id = AppEnvironment.MiUsuario.id_customer_conekta
                                                },
                                                charges = tarjetas
                                            };

                                            var test = JsonConvert.SerializeObject(orden);
                                            var yayconekta = await ConektaController.CreatePaymentOrder(pedido.ID, orden);
                                            if (yayconekta.IsSuccess())
                                            {
                                                var jikke = JsonConvert.SerializeObject(yayconekta.Result);
                                                responseConekta = JObject.Parse(jikke);
                                                if (Convert.ToInt32(responseConekta["statusCode"]) != 200)
                                                {
                                                    CatchError(responseConekta);
                                                    ExcecuteEvent = true;
                                                    return;
                                                }
                                                else
                                                {
                                                    var MyOrdersPage = PopupNavigation.Instance.PopupStack.ToList().Find(p => p.GetType() == typeof(MyOrdersPage));
                                                    if (MyOrdersPage != null)
                                                    {
                                                        await PopupNavigation.Instance.RemovePageAsync(MyOrdersPage);
                                                    }

                                                    await PopupNavigation.Instance.PushAsync(new AcceptedPage());
                                                }
                                            }
                                            else
                                            {
                                                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema con el servidor", Type.Error, false), true);
                                                ExcecuteEvent = true;
                                                return;
                                            }
                                            await PopupNavigation.Instance.RemovePageAsync(this);
                                        }
                                        catch (Exception)
                                        {
                                            if (responseConekta != null)
                                                CatchError(responseConekta);
                                            else
                                                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema con el servidor", Type.Error, false), true);
                                            ExcecuteEvent = true;
                                            return;
                                        }
                                    }
                                    else if (pedido?.PedidoPago.tipoPago == 2)
                                    {
                                        // MercadoPago: a payment preference is requested for this
                                        // order, carrying a return URL built from the app's
                                        // package name.
                                        string pkgname = AppInfo.PackageName;

                                        newPreference = new NewPreference();
                                        newPreference.idPedido = pedido.ID;
                                        newPreference.idServicio = 0;

                                        // On Android, the return target is the package name with
                                        // its dots removed plus "/", so "com.example.shop" becomes
                                        // "comexampleshop/". Other platforms use a redirect page
                                        // whose redirectLink query is the package name followed by
                                        // "://".
                                        if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                                        {
                                            pkgname = pkgname.Replace(".", "");
                                            newPreference.backURL = pkgname + "/";
                                        }
                                        else
                                        {
                                            newPreference.backURL = "https://app.delivery.example:448/RedirectPage.html?redirectLink=" + pkgname + "://";
                                        }

                                        var urlMercado = await PagosController.GetPreferenceMercadoPago(newPreference);

                                        // The payment link is used only when the outer call and
                                        // its inner result both succeed.
                                        if (urlMercado.IsSuccess() && urlMercado.Result != null && urlMercado.Result.IsSuccess())
                                        {
                                            PaymentMercadoPago dialog = new PaymentMercadoPago();
                                            // Whatever the user answers, MyOrdersPage is closed,
                                            // AcceptedPage is shown and this popup is removed.
                                            // Only the answer Si opens the payment link, through
                                            // Launcher with the system's handler.
                                            dialog.Confirm += async a =>
                                            {
                                                if (a == PaymentMercadoPago.Evento.Si)
                                                {
                                                    if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                                                    {
                                                        await Launcher.OpenAsync(urlMercado.Result.Result.ToString());
                                                    }
                                                    else
                                                    {
                                                        await Launcher.OpenAsync(urlMercado.Result.Result.ToString());
                                                    }
                                                }

                                                var MyOrdersPage = PopupNavigation.Instance.PopupStack.ToList().Find(p => p.GetType() == typeof(MyOrdersPage));
                                                if (MyOrdersPage != null)
                                                {
                                                    await PopupNavigation.Instance.RemovePageAsync(MyOrdersPage);
                                                }

                                                await PopupNavigation.Instance.PushAsync(new AcceptedPage());
                                                await PopupNavigation.Instance.RemovePageAsync(this);
                                            };

                                            await Navigation.PushPopupAsync(dialog);
                                        }
                                        else
                                        {
                                            // Without a link the order has still been placed, so
                                            // the accepted page is shown and this popup closed
                                            // before the warning appears.
                                            await PopupNavigation.Instance.PushAsync(new AcceptedPage());
                                            await PopupNavigation.Instance.RemovePageAsync(this);
                                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema con el servidor", Type.Warning, false), true);
                                        }
                                    }
                                    else if (pedido?.PedidoPago.tipoPago == 10)
                                    {
                                        // SPEI: the dialog is built with the branch's urban zone
                                        // id, and any Confirm value finishes checkout the same way
                                        // as the other paths.
                                        PaymentSPEI dialog = new PaymentSPEI(sucursal.id_zona_urbana);
                                        dialog.Confirm += async a =>
                                        {
                                            var MyOrdersPage = PopupNavigation.Instance.PopupStack.ToList().Find(p => p.GetType() == typeof(MyOrdersPage));
                                            if (MyOrdersPage != null)
                                            {
                                                await PopupNavigation.Instance.RemovePageAsync(MyOrdersPage);
                                            }

                                            await PopupNavigation.Instance.PushAsync(new AcceptedPage());
                                            await PopupNavigation.Instance.RemovePageAsync(this);
                                        };
                                        await Navigation.PushPopupAsync(dialog);
                                    }
                                    else
                                    {
                                        // Any other payment type needs no further step, so
                                        // checkout finishes at once.
                                        var MyOrdersPage = PopupNavigation.Instance.PopupStack.ToList().Find(p => p.GetType() == typeof(MyOrdersPage));
                                        if (MyOrdersPage != null)
                                        {
                                            await PopupNavigation.Instance.RemovePageAsync(MyOrdersPage);
                                        }

                                        await PopupNavigation.Instance.PushAsync(new AcceptedPage());
                                        await PopupNavigation.Instance.RemovePageAsync(this);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The error text is chosen in order: the inner result's Log when the
                            // inner call failed, else the outer Log when the outer call failed and
                            // has text, else this default message.
                            string mensajeError = "Ocurrió un problema vuelva a intentarlo";

                            if (transPedido.Result != null && !transPedido.Result.IsSuccess())
                            {
                                mensajeError = transPedido.Result.Log;
                            }
                            else if (!transPedido.IsSuccess() && !string.IsNullOrWhiteSpace(transPedido.Log))
                            {
                                mensajeError = transPedido.Log;
                            }

                            // The loader is removed before the warning is pushed, and the order
                            // data stays in place for another attempt.
                            PopupNavigation.Instance.RemovePageAsync(loader);
                            await PopupNavigation.Instance.PushAsync(new AlertDialog(mensajeError, Type.Warning));
                        }
                    }
                };
                // The popup is pushed through the Navigation extension; the handlers above stay
                // attached for its lifetime.
                await Navigation.PushPopupAsync(popUpTimerPedido);
            }
            catch (Exception)
            {
            }
        }
        #endregion Metodos de Carrito
    }
}
