/*
 * Drives the cart tutorial popup's order submission, from the user's confirmation through server
 * creation of the order to an optional card charge. ConfirmPedido reacts to the confirmation popup
 * and, on a yes, opens a countdown popup whose CancelPedido event leads into AcceptOrCancel.
 * AcceptOrCancel sends the pending pedidos, clears this branch's cart data on success, and then
 * charges a card when the created order's payment type is card. Failures end in an alert dialog;
 * card-step failures also set ExcecuteEvent.
 */
using LeoJHarris.FormsPlugin.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Models;
using static Velnobex.Models.EntregaHelper;
using Velnobex.ViewModels;
using static Velnobex.ViewModels.ShoppingCarViewModelV1_1;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups.ToolTips {
    public partial class CarritoTutorial : PopupPage {

        /// <summary>
        /// Handles the confirmation popup's answer; Regresar and any other value only close it,
        /// while Si continues toward sending.
        /// </summary>
        async void ConfirmPedido(PopUpDetailsPedido.Evento ev)
        {
             Rg.Plugins.Popup.Extensions.NavigationExtension.RemovePopupPageAsync(Navigation, pageConfirmPedido);
            switch (ev)
            {
                case PopUpDetailsPedido.Evento.Regresar:
                    break;
                case PopUpDetailsPedido.Evento.Si:
                    //mostrar pop up timer

                    var page = new PopUpTimerPedido("Su pedido se está enviando...", "Continuar con mi pedido");
                    // The handler is attached only after the timer popup is shown, so its Enviar
                    // answer routes into AcceptOrCancel.
                    await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Navigation, page);
                    page.CancelPedido += AcceptOrCancel;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only Enviar does any work; the loader popup stays up until the server answers and is
        /// removed on both the success and failure branches.
        /// </summary>
        async void AcceptOrCancel(PopUpTimerPedido.CancelarPedido ev)
        {
            switch (ev)
            {
                case PopUpTimerPedido.CancelarPedido.Enviar:
                    var load = Methods.Loader();
                    await PopupNavigation.Instance.PushAsync(load, true);
                    // Success needs both layers: the outer call and the inner Result must each
                    // report success before the cart is cleared.
                    var transPedido = await CoreController.AddPedidoV3(pedidos,300);
                    if(transPedido.IsSuccess() && transPedido.Result.IsSuccess()){
                        //Eliminos los productos
                        ProductoDAO.Instance.Collection.Delete(x => x.id_sucursal == Sucursal.IdSucursal);
                        ComboShoppingCarDAO.Instance.Collection.Delete(x => x.id_sucursal == Sucursal.IdSucursal);
                        DescuentoShoppingCarDAO.Instance.Collection.Delete(x => x.id_sucursal == Sucursal.IdSucursal);
                        SucursalCarritoDAO.Instance.Collection.Delete(x => x.IdSucursal == Sucursal.IdSucursal);
                        PopupNavigation.Instance.RemovePageAsync(load);


                        // The payment and the final popups run inside a main-thread callback; a
                        // return inside it ends only this callback and skips the accepted page.
                        Device.BeginInvokeOnMainThread(async () => {
                            // Takes the first returned order, which supplies the payment type,
                            // total and ID used below.
                            var pedido = transPedido.Result.Result?.FirstOrDefault()?.Result;
                            // Only card orders go through the charge; other payment types go
                            // straight to the accepted page.
                            if(pedido.PedidoPago.tipoPago == (int)TipoPago.Tarjeta){
                                JObject reponseConekta = null;
                                try {
                                    //realizar el pago
                                    var paymentList = new List<object>();
                                    paymentList.Add(new
                                    {
                                        type = "card",
                                        card = VM.CardDB.CardId
                                    });
                                    // The amount is sent in whole cents, so an ImporteTotal of
                                    // 150.50 becomes 15050.
                                    var conektaPayment = new
                                    {
                                        currency = "MXN",
                                        amount = Convert.ToInt32(pedido.ImporteTotal * 100), //10000 = 100 MXN
                                        line_items = GetItemsConekta(pedido),
                                        shipping_lines = new List<object>(),//gastos de envío
                                        customer_info = new
                                        {
                                            customer_id = AppEnvironment.MiUsuario.id_customer_conekta
                                        },
                                        charges = paymentList// listo métodos de pago
                                    };
                                    var str = JsonConvert.SerializeObject(conektaPayment);

                                    // The order ID and the anonymous payment object are passed to
                                    // the payment controller.
                                    var response = await ConektaController.CreatePaymentOrder(pedido.ID, conektaPayment); ;
                                    if (response.IsSuccess())
                                    {
                                        var strResponse = JsonConvert.SerializeObject(response.Result);
                                        reponseConekta = JObject.Parse(strResponse);
                                        // The serialized result is re-read as JSON so its
                                        // statusCode can be checked; any value other than 200 is
                                        // handed to CatchError.
                                        if (Convert.ToInt32(reponseConekta["statusCode"]) != 200)
                                        {
                                            CatchError(reponseConekta);
                                            ExcecuteEvent = true;
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema con el servidor", Type.Error, false), true);
                                        ExcecuteEvent = true;
                                        return;
                                    }
                                } catch (Exception) {
                                    // If the failure came after the response was parsed, that
                                    // response drives the error shown; otherwise a generic server
                                    // alert is pushed.
                                    if (reponseConekta != null)
                                        CatchError(reponseConekta);
                                    else
                                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema con el servidor", Type.Error, false), true);
                                    ExcecuteEvent = true;
                                    return;
                                }

                            }
                            //mostrar mensaje
                            PopupNavigation.Instance.PushAsync(new AcceptedPage(), true);
                            // On success the tutorial popup closes itself after the accepted page
                            // is pushed.
                            PopupNavigation.Instance.RemovePageAsync(this);
                        });
                    }
                    else
                    {
                        // Falls back to the generic text unless a log is available: the inner
                        // result's Log when it exists and failed, else the outer Log when the call
                        // failed and the Log is not blank.
                        string message = "Ocurrió un problema con el servidor";
                        if (transPedido.Result != null && !transPedido.Result.IsSuccess())
                            message = transPedido.Result.Log;
                        else if (!transPedido.IsSuccess() && !string.IsNullOrWhiteSpace(transPedido.Log))
                            message = transPedido.Log;
                        //mostrar pop up de error
                        PopupNavigation.Instance.RemovePageAsync(load);
                        // The cart is left untouched on this path, so the user still has the items
                        // after the warning.
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(message, Type.Warning, false));
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
