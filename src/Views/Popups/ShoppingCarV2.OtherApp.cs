/*
 * Handles two taps on the shopping cart page for one branch's cart. The order tap runs a chain of
 * guards: a re-entry flag, connectivity, guest and user status, branch lookup, delivery
 * availability, phone number and Validations. It then recomputes shipping, checks or clears the
 * coupon, builds the order list and opens a confirmation popup. That popup's Confirm callback
 * rebuilds the orders and hands them to PedirPedido, either directly or through a
 * change-for-payment popup, after copying the delivery address into ConfirmOrderTask.order. The
 * branch tap switches a card to home delivery and resets its payment choice, and both handlers log
 * exceptions through CoreController.SendLogError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Runtime.CompilerServices;
using Velnobex.Clases;
using Velnobex.Controls;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Interfaces;
using Velnobex.Models;
using Velnobex.ViewModels;
using Velnobex.Views.Popups.Phone;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Velnobex.ViewModels.ShoppingCarViewModelV1_1;

namespace Velnobex.Views.Popups
{
    public partial class ShoppingCarV2
    {
        #region Pedir
        /// <summary>
        /// Entry point for placing an order, where obj is expected to be the tapped branch card.
        /// Every early exit clears acceptedPage so the button works again. The one exception is the
        /// path that opens the confirmation popup, which returns with the flag still set.
        /// </summary>
        private async void PedirTapped(object obj, EventArgs e)
        {
            try
            {
                // acceptedPage works as a re-entry guard: a second tap while an earlier one is
                // still awaiting network calls or popups is ignored. It is set before the first
                // await, so two quick taps cannot both pass.
                if (acceptedPage)
                    return;

                acceptedPage = true;

                // When offline, the main layout is swapped for the no-internet layout and no
                // request is attempted.
                if (Connectivity.NetworkAccess == NetworkAccess.None)
                {
                    stackNoInternet.IsVisible = true;
                    stackMain.IsVisible = false;
                    acceptedPage = false;
                    return;
                }

                // Guest users get the guest popup and cannot order from here.
                if (AppEnvironment.UserInvitado)
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                    acceptedPage = false;
                    return;
                }
                // A user whose status is 2 is stopped with no message shown.
                if(AppEnvironment.MiUsuario.status == 2)
                {
                    acceptedPage = false;
                    return;
                }
                // A tap from a branch card passes the SucursalInfo itself. Any other sender, or a
                // null obj, uses the first branch instead. If Sucursals is empty, that indexing
                // throws and control lands in the catch below.
                var _sucursal = obj as ShoppingCarViewModelV1_1.SucursalInfo;

                if (_sucursal == null)
                {
                    _sucursal = Sucursals[0];
                }
                // The branch is looked up again by IdSucursal, so the rest of the method works on
                // the instance held in Sucursals. If the tapped branch is no longer in the list,
                // the tap does nothing.
                var sucursal = Sucursals.Find(x => x.IdSucursal == _sucursal.IdSucursal);
                if(sucursal == null)
                {
                    acceptedPage = false;
                    return;
                }
                // Availability is queried with the branch coordinates and the current partner id.
                // A failed call falls through to the final else, which only clears the flag.
                var disponibilidad = await InformacionController.GetDisponibilidadDelivery(new Models.DisponibilidadSucursal.DisponibilidadHorarioSucursal { latitud = sucursal.latitud, longitud = sucursal.longitud, idSocio = AppEnvironment.IdSocio });
                if (disponibilidad.IsSuccess())
                {
                    if(disponibilidad.Result.StatusCode == 404)
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog("Los pedidos en esté negocio no están disponibles por el momento.", Type.Error));
                    }    
                    // Only the first availability entry is checked. A false status opens the
                    // no-service popup with that entry's details.
                    if (!disponibilidad.Result.Result[0].status)
                    {
                        var page = new PopUpNoServiceDelivery(disponibilidad.Result.Result[0]);
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(page, true);
                        acceptedPage = false;
                        return;
                    }
                    // Without a stored mobile number the user is asked for one, and no order is
                    // placed in this tap. On a valid entry, SaveNumberPhone receives the number,
                    // the country and this branch.
                    if (string.IsNullOrEmpty(AppEnvironment.MiUsuario.Usuario.celular))
                    {
                        var pagePhone = new RequestPhoneV2();
                        pagePhone.valid += (number, country) => SaveNumberPhone(number, country, sucursal);
                        pagePhone.Disappearing += RequestPhone_Disappearing;
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pagePhone, true);
                        acceptedPage = false;
                        return;
                    }

                    // A false result from Validations stops the order.
                    if (!await Validations(sucursal)) { acceptedPage = false; return; }

                    // For home delivery, the shipping cost is recomputed from the current address,
                    // picker index and selected vehicle before any order is built below.
                    if (sucursal.RecibirEnDomicilio.Value)
                    {
                        await CalcularCostoEnvio(sucursal, sucursal.direccionCliente, sucursal.SelectedIndexPicker, true);
                        UpdateCostos(sucursal.idVehiculoSelected);
                    }

                    // Coupon handling runs when a code is typed or the branch has its coupon flag
                    // set. The coupon is revalidated with the server only when ExistComboInPedido
                    // is false; otherwise it is dropped.
                    if (!string.IsNullOrEmpty(sucursal.codigoCupon) || sucursal.hasCupon)
                    {
                        // The favorite address supplies the coordinates for validation. With no
                        // favorite address, both coordinates are sent as 0.
                        var addressActive = AppEnvironment.MiUsuario.Direcciones.Find(d => d.favorita == true);
                        if (!ExistComboInPedido(sucursal))
                        {
                            // The amount sent is the sum of importe over the cart lines. For
                            // example, lines of 120 and 80 send 200.
                            var result = await InformacionController.GetCupon(sucursal.codigoCupon, (float)(addressActive?.latitud ?? 0), (float)(addressActive?.longitud ?? 0), sucursal.IdSucursal.ToString(), (decimal)sucursal.CarritoDetalles.Sum(x => x.importe));
                            if (result.IsSuccess())
                            {
                                var cuponValidated = result.Result.Result;
                                // An invalid coupon shows the server's Log text and stops the
                                // order. A valid coupon must also be applied successfully by
                                // AplicarCupon. A failed request stops the order without any
                                // message.
                                if (!cuponValidated.valido)
                                {
                                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog(result.Result.Log, Type.Error));
                                    acceptedPage = false;
                                    return;
                                }
                                else
                                {
                                    if (!await AplicarCupon(sucursal, cuponValidated.Cupon))
                                    {
                                        acceptedPage = false;
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                acceptedPage = false;
                                return;
                            }
                        }
                        else if (sucursal.cuponHelper != null || !string.IsNullOrEmpty(sucursal.codigoCupon))
                        {
                            // Clearing the coupon updates both sources: the persisted cart row
                            // gets an empty CuponHelper, and the in-memory branch is reset.
                            // Afterwards neither source carries a discount.
                            var currentSuc = SucursalCarritoDAO.Instance.Collection.FindOne(x => x.IdSucursal == sucursal.IdSucursal);
                            if (currentSuc != null)
                            {
                                currentSuc.CuponHelper = new CuponHelper();
                                SucursalCarritoDAO.Instance.Collection.Update(currentSuc);
                            }

                            sucursal.Descuento = 0;
                      

                            sucursal.totalConDescuento = 0;
                            sucursal.cuponHelper = null;
                            sucursal.hasCupon = false;
                            sucursal.codigoCupon = string.Empty;
                            // These three assignments reopen the coupon entry at full opacity so a
                            // new code can be typed.
                            sucursal.NonExistentCoupon = true;
                            sucursal.enabledEntryCupon = true;
                            sucursal.OpacityEntryCupon = 1;
                        }
                    }

                    // An empty cart shows a warning and clears the flag instead of opening the
                    // confirmation popup.
                    if (sucursal.CarritoDetalles.Count > 0)
                    {
                        // A selected address is looked up by its name through GetAddressClient,
                        // and no selection yields an empty DireccionCliente. The fallback below
                        // applies only when a named lookup returns null and the order is for home
                        // delivery. In that case the branch's own address object is used.
                        DireccionCliente addressDelivery = null;
                        if (sucursal.direccionCliente != null)
                        {
                            addressDelivery = GetAddressClient(sucursal.direccionCliente.nombre);
                        }
                        else
                        {
                            addressDelivery = new DireccionCliente { };
                        }
                        if (addressDelivery == null && sucursal.RecibirEnDomicilio.Value)
                        {
                            addressDelivery = sucursal.direccionCliente;
                        }
                        // pedidos is a page field that is rebuilt on each tap and filled by
                        // ArmadoPedidos from the branch and address. MontoIsValid can reject the
                        // totals before the confirmation popup opens.
                        pedidos = new List<PedidoNuevo>();
                        ArmadoPedidos(pedidos, addressDelivery, sucursal);
                        if (!await MontoIsValid(sucursal, pedidos))
                        {
                            acceptedPage = false;
                            return;
                        }
                        var pageConfirmPedido = new PopUpDetailsPedido(pedidos, sucursal);
                        pageConfirmPedido.Disappearing += PageConfirmPedido_Disappearing;
                        // Runs when the user confirms in the details popup. The orders are rebuilt
                        // from scratch rather than reusing pedidos, so the popup's message and any
                        // branch it returns are used.
                        pageConfirmPedido.Confirm += async (helper) =>
                        {
                            // When helper.s is not null, it replaces the captured branch.
                            ShoppingCarViewModelV1_1.SucursalInfo data = helper.s != null ? (ShoppingCarViewModelV1_1.SucursalInfo)helper.s : sucursal;
                            var couponsByBrunch = new CouponSimpleHelper();

                            // Coupon items come from the in-memory cuponHelper first, then from
                            // the persisted cart row. If neither has one, couponsByBrunch stays
                            // empty and numeroPedidoMultiplicar keeps its default.
                            if (data.cuponHelper != null)
                            {
                                couponsByBrunch.products = data.cuponHelper?.products;
                                couponsByBrunch.condiments = data.cuponHelper?.condiments;
                                couponsByBrunch.RequiredItems = data.cuponHelper?.RequiredItems;
                                couponsByBrunch.numeroPedidoMultiplicar = data.cuponHelper != null ? data.cuponHelper.numeroPedidoMultiplicar : 0;
                            }
                            else
                            {
                                var currentSuc = SucursalCarritoDAO.Instance.Collection.FindOne(x => x.IdSucursal == data.IdSucursal);
                                if (currentSuc != null && currentSuc.CuponHelper != null)
                                {
                                    couponsByBrunch.products = currentSuc.CuponHelper?.products;
                                    couponsByBrunch.condiments = currentSuc.CuponHelper?.condiments;
                                    couponsByBrunch.RequiredItems = currentSuc.CuponHelper?.RequiredItems;
                                    couponsByBrunch.numeroPedidoMultiplicar = currentSuc.CuponHelper != null ? currentSuc.CuponHelper.numeroPedidoMultiplicar : 0;
                                }
                            }
                            // The message is stored on data before ArmadoPedidos runs, so it is
                            // present when the final orders are built.
                            data.message = helper.Message;
                            var pedidosFinal = new List<PedidoNuevo>();

                            // addressDelivery is the one captured by the outer tap; it is not
                            // resolved again from data.
                            ArmadoPedidos(pedidosFinal, addressDelivery, data);

                            // There are three outcomes. With the toggle on and an amount set, the
                            // change popup opens. With the toggle on and no amount, conCambio is
                            // cleared and the order is placed directly. With the toggle off, the
                            // order is placed directly. In each case the address is copied first
                            // when data has one.
                            if (helper.ToggleActive == true)
                            {
                                if (helper.MontoCambio > 0)
                                {
                                    // The chosen amount becomes a one-element list: 50 gives 500,
                                    // 100 gives 1000, and so on up to 450, which gives 4500. Any
                                    // other value, for example 75 or 500, gives 5000.
                                    var lstCambio = new List<decimal>(){
                                helper.MontoCambio == 50
                                ? 500
                                : helper.MontoCambio == 100
                                ? 1000
                                : helper.MontoCambio == 150
                                ? 1500
                                : helper.MontoCambio == 200
                                ? 2000
                                : helper.MontoCambio == 250
                                ? 2500
                                : helper.MontoCambio == 300
                                ? 3000
                                : helper.MontoCambio == 350
                                ? 3500
                                : helper.MontoCambio == 400
                                ? 4000
                                : helper.MontoCambio == 450
                                ? 4500
                                : 5000
                                    };

                                    // Null estado, municipio and numero values become empty
                                    // strings. The nullable ids are always filled here, because
                                    // this block has already checked direccionCliente.
                                    if (data.direccionCliente != null)
                                    {
                                        ConfirmOrderTask.order.direccionEntrega = new Models.PedidoCajaSignalR.DireccionEntrega
                                        {
                                            altura = data.direccionCliente.altura,
                                            calle = data.direccionCliente.calle,
                                            colonia = data.direccionCliente.colonia,
                                            codigoPostal = data.direccionCliente.codigoPostal,
                                            estado = data.direccionCliente?.estado ?? "",
                                            idCiudad = data.direccionCliente != null ? (int?)data.direccionCliente.idCiudad : null,
                                            idColonia = data.direccionCliente != null ? (int?)data.direccionCliente.idColonia : null,
                                            idPais = data.direccionCliente != null ? (int?)data.direccionCliente.idPais : null,
                                            idTipoDireccion = data.direccionCliente != null ? (int?)data.direccionCliente.idTipoDireccion : null,
                                            latitud = (float)data.direccionCliente?.latitud,
                                            longitud = (float)data.direccionCliente?.longitud,
                                            municipio = data.direccionCliente?.municipio ?? "",
                                            numero = data.direccionCliente?.numero ?? "",
                                        };
                                    }
                                    // PedirPedido runs later, from the change popup's callback,
                                    // with the chosen change. The return only ends this handler.
                                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopUpChangeForPay(lstCambio, data.TotalCarrito, pedidosFinal, data, changeHelper => PedirPedido(changeHelper, helper, data, pedidosFinal, couponsByBrunch)));

                                    return;
                                }
                                else
                                {
                                    // Finds the last order whose metodoPago is neither 1 nor 2 and
                                    // sets its conCambio to false. If no order matches, nothing
                                    // changes.
                                    var index = pedidosFinal.FindLastIndex(item => item.pedido.metodoPago != 1 && item.pedido.metodoPago != 2);
                                    if (index >= 0)
                                        pedidosFinal[index].pedido.conCambio = false;

                                    if (data.direccionCliente != null)
                                    {
                                        ConfirmOrderTask.order.direccionEntrega = new Models.PedidoCajaSignalR.DireccionEntrega
                                        {
                                            altura = data.direccionCliente.altura,
                                            calle = data.direccionCliente.calle,
                                            colonia = data.direccionCliente.colonia,
                                            codigoPostal = data.direccionCliente.codigoPostal,
                                            estado = data.direccionCliente?.estado ?? "",
                                            idCiudad = data.direccionCliente != null ? (int?)data.direccionCliente.idCiudad : null,
                                            idColonia = data.direccionCliente != null ? (int?)data.direccionCliente.idColonia : null,
                                            idPais = data.direccionCliente != null ? (int?)data.direccionCliente.idPais : null,
                                            idTipoDireccion = data.direccionCliente != null ? (int?)data.direccionCliente.idTipoDireccion : null,
                                            latitud = (float)data.direccionCliente?.latitud,
                                            longitud = (float)data.direccionCliente?.longitud,
                                            municipio = data.direccionCliente?.municipio ?? "",
                                            numero = data.direccionCliente?.numero ?? "",
                                        };
                                    }
                                    // The order is placed directly with a PagoEvento built from
                                    // 5900 and the cart total, the same call used when the toggle
                                    // is off.
                                    PedirPedido(new PopUpChangeForPay.PagoEvento(5900, data.TotalCarrito), helper, data, pedidosFinal, couponsByBrunch);
                                }
                            }
                            else
                            {
                                // The same address copy is repeated for this path, because
                                // PedirPedido is reached without the change popup.
                                if (data.direccionCliente != null)
                                {
                                    ConfirmOrderTask.order.direccionEntrega = new Models.PedidoCajaSignalR.DireccionEntrega
                                    {
                                        altura = data.direccionCliente.altura,
                                        calle = data.direccionCliente.calle,
                                        colonia = data.direccionCliente.colonia,
                                        codigoPostal = data.direccionCliente.codigoPostal,
                                        estado = data.direccionCliente?.estado ?? "",
                                        idCiudad = data.direccionCliente != null ? (int?)data.direccionCliente.idCiudad : null,
                                        idColonia = data.direccionCliente != null ? (int?)data.direccionCliente.idColonia : null,
                                        idPais = data.direccionCliente != null ? (int?)data.direccionCliente.idPais : null,
                                        idTipoDireccion = data.direccionCliente != null ? (int?)data.direccionCliente.idTipoDireccion : null,
                                        latitud = (float)data.direccionCliente?.latitud,
                                        longitud = (float)data.direccionCliente?.longitud,
                                        municipio = data.direccionCliente?.municipio ?? "",
                                        numero = data.direccionCliente?.numero ?? "",
                                    };
                                }
                                PedirPedido(new PopUpChangeForPay.PagoEvento(5900, data.TotalCarrito), helper, data, pedidosFinal, couponsByBrunch);
                            }
                        };
                        // Unlike the other popups in this method, this one is pushed through the
                        // page's Navigation extension rather than PopupNavigation.Instance.
                        await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Navigation, pageConfirmPedido, true);
                    }
                    else
                    {
                        acceptedPage = false;
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog("No tiene productos agregados", Type.Warning));
                    }
                }
                else
                    acceptedPage = false;
            }
            catch (Exception error)
            {
                // Any exception, such as indexing an empty Sucursals, is logged with the file and
                // method name and releases the re-entry guard.
                await CoreController.SendLogError(Methods.GetInfoDevice(error.Message, "ShoppingCarV2.xaml.cs", "PedirTapped"));
                acceptedPage = false;
            }
        }
        #endregion
        #region SucursalTapped
        /// <summary>
        /// Switches the tapped branch card to home delivery. It highlights the delivery option,
        /// greys the pick-up option, sets every payment frame to white, hides every payment icon
        /// and sets PagoEnEfectivo to -1. A sender that is not a SucursalInfo is ignored.
        /// </summary>
        public async void SucursalTapped(object obj, EventArgs e)
        {
            try
            {
                if (obj is ShoppingCarViewModelV1_1.SucursalInfo _sucursal)
                {
                    // TapMap and sucursalTapp are page fields that this method sets on each
                    // accepted tap but never reads.
                    TapMap = true;

                    _sucursal.EnabledPicker = true;
                    _sucursal.VisiblePicker = true;
                    _sucursal.BackGroundColorDomicilio = (Color)Application.Current.Resources["GreenVelnobex"];
                    _sucursal.BackGroundColorSucursal = Color.White;
                    _sucursal.TextColorSucursal = Color.FromHex("#939597");

                    // RecibirEnDomicilio set to true is what PedirTapped later reads to recompute
                    // shipping and choose the delivery address fallback.
                    _sucursal.RecibirEnDomicilio = true;
                    _sucursal.RecibirEnSucursal = false;


                    _sucursal.TextColorDomicilio = Color.White;

                    _sucursal.OpacityFrame = 1;
                    _sucursal.BackGroundFrameEfectivo = Color.White;
                    _sucursal.BackGroundFrameCard = Color.White;
                    _sucursal.BackGroundFrameTerminal = Color.White;
                    _sucursal.BackGroundFrameMercadoPago = Color.White;
                    _sucursal.BackGroundFrameTransferencia = Color.White;

                    _sucursal.frmPayWith = Color.Transparent;
                    _sucursal.lblPayWith = (Color)Application.Current.Resources["GrayVelnobex"];

                    _sucursal.lblPw = (Color)Application.Current.Resources["GrayVelnobex"];
                    _sucursal.VisibleIconTerminal = false;
                    _sucursal.VisibleIconEfectivo = false;
                    _sucursal.VisibleIconTarjeta = false;
                    _sucursal.VisibleIconTransferencia = false;
                    _sucursal.VisibleIconMercadoPago = false;
                    _sucursal.PagoEnEfectivo = -1;

                    sucursalTapp = false;
                    
                    int pickerIndex = _sucursal.SelectedIndexPicker;

                    // With no vehicle chosen in the picker (-1), every delivery vehicle is
                    // disabled and shown at half opacity. When a vehicle is selected, the vehicle
                    // states are left unchanged.
                    if (pickerIndex.Equals(-1))
                    {
                        _sucursal.VehiculosDeEntrega.ForEach(x =>
                        {
                            x.EnabledVehiculo = false;
                            x.OpacityVehiculo = 0.5M;
                        });
                    }
                }
            }
            catch (Exception error)
            {
                // Failures are logged with the file and method name; this handler keeps no flag
                // that needs resetting.
                await CoreController.SendLogError(Methods.GetInfoDevice(error.Message, "ShoppingCarV2.xaml.cs", "SucursalTapped"));
            }
        }
        #endregion
    }
}
