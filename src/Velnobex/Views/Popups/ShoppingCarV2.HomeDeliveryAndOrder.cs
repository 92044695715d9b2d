/*
 * Runs the cart popup's switch to home delivery and its order checkout. DomicilioTapped moves one
 * branch's cart to home delivery: it recolors its two options and shuts off the vehicles while
 * none is picked. PedirTapped runs a fixed chain of checks: network, guest user, branch, phone,
 * Validations, shipping cost, coupon, non-empty cart, address and order amount. Only after all of
 * them pass does it open the confirmation popup, and the shared acceptedPage flag keeps it from
 * running twice at once. RefreshList rebuilds Sucursals from the view model and recomputes each
 * branch's costs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Controls;
using Velnobex.Models;
using Velnobex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Velnobex.Views.Popups
{
    public partial class ShoppingCarV2 : PopUpRender
    {
        /// <summary>
        /// Only a SucursalInfo argument changes anything; any other object leaves the view as it
        /// is. The method also sets the page-wide TapMap to true and sucursalTapp to false.
        /// </summary>
        private async void DomicilioTapped(object obj)
        {
            try
            {
                if (obj is ShoppingCarViewModelV1_1.SucursalInfo sucursal)
                {
                    TapMap = true;
                    sucursal.EnabledPicker = true;
                    sucursal.VisiblePicker = true;
                    sucursal.BackGroundColorDomicilio = (Color)Application.Current.Resources["GreenVelnobex"];
                    sucursal.BackGroundColorSucursal = Color.White;
                    sucursal.TextColorDomicilio = Color.White;
                    sucursal.TextColorSucursal = Color.FromHex("#939597");
                    sucursal.RecibirEnDomicilio = true;
                    sucursal.RecibirEnSucursal = false;
                    sucursal.OpacityFrame = 1;
                    sucursalTapp = false;

                    // While the index is -1, every delivery vehicle is disabled and drawn at half
                    // opacity.
                    if (sucursal.SelectedIndexPicker.Equals(-1))
                    {
                        sucursal.VehiculosDeEntrega.ForEach(x =>
                        {
                            x.EnabledVehiculo = false;
                            x.OpacityVehiculo = 0.5M;
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ShoppingCarV2.xaml.cs", nameof(DomicilioTapped)));
            }
        }

        private async void PedirTapped(object obj)
        {
            // The flag is set before any await. Each early return below and the catch clear it,
            // but the success path leaves it set once the confirmation popup opens.
            if (acceptedPage)
                return;

            acceptedPage = true;
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.None)
                {
                    stackNoInternet.IsVisible = true;
                    stackMain.IsVisible = false;
                    acceptedPage = false;
                    return;
                }

                if (AppEnvironment.UserInvitado)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                    acceptedPage = false;
                    return;
                }

                // A tap that carries no SucursalInfo falls back to the first branch in Sucursals;
                // a null or empty list ends the checkout.
                var sucursal = (obj as ShoppingCarViewModelV1_1.SucursalInfo) ?? Sucursals?.FirstOrDefault();
                if (sucursal == null)
                {
                    acceptedPage = false;
                    return;
                }

                var phoneResult = await VM.ValidateTelephoneNumber();
                if (string.IsNullOrEmpty(phoneResult))
                {
                    acceptedPage = false;
                    return;
                }

                if (!await Validations(sucursal))
                {
                    acceptedPage = false;
                    return;
                }

                // Home delivery recomputes the shipping cost with the picked vehicle before the
                // coupon and the totals use it. A null RecibirEnDomicilio throws here and ends in
                // the catch.
                if (sucursal.RecibirEnDomicilio.Value)
                {
                    await CalcularCostoEnvio(sucursal, sucursal.direccionCliente, sucursal.SelectedIndexPicker, true);
                    UpdateCostos(sucursal.idVehiculoSelected);
                }

                // The coupon is checked when a code is typed or hasCupon is set, unless
                // ExistComboInPedido reports a combo. The request sends the favorite address's
                // coordinates (0 and 0 when there is none) and the cart total; for example,
                // importes of 120.5 and 79.5 send 200.
                if ((!string.IsNullOrEmpty(sucursal.codigoCupon) || sucursal.hasCupon) && !ExistComboInPedido(sucursal))
                {
                    var addressActive = AppEnvironment.MiUsuario.Direcciones?.Find(d => d.favorita);
                    var result = await InformacionController.GetCupon(sucursal.codigoCupon, (float)(addressActive?.latitud ?? 0), (float)(addressActive?.longitud ?? 0), sucursal.IdSucursal.ToString(), (decimal)sucursal.CarritoDetalles.Sum(x => x.importe));
                    // A failed request ends the checkout without a message; a successful request
                    // that marks the coupon invalid shows the server's Log text as an error.
                    if (!result.IsSuccess())
                    {
                        acceptedPage = false;
                        return;
                    }

                    if (!result.Result.Result.valido)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(result.Result.Log, Type.Error, false), true);
                        acceptedPage = false;
                        return;
                    }

                    if (!await AplicarCupon(sucursal, result.Result.Result.Cupon))
                    {
                        acceptedPage = false;
                        return;
                    }
                }

                if (sucursal.CarritoDetalles.Count == 0)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("No tiene productos agregados", Type.Warning, false), true);
                    acceptedPage = false;
                    return;
                }

                // With no direccionCliente, an empty DireccionCliente is used. Otherwise the
                // address is looked up by name, and a failed lookup under home delivery falls back
                // to the branch's own address.
                DireccionCliente addressDelivery = sucursal.direccionCliente != null ? GetAddressClient(sucursal.direccionCliente.nombre) : new DireccionCliente();
                if (addressDelivery == null && sucursal.RecibirEnDomicilio.Value)
                {
                    addressDelivery = sucursal.direccionCliente;
                }

                // The page-wide pedidos list is replaced, filled by ArmadoPedidos, then checked by
                // MontoIsValid before anything is confirmed.
                pedidos = new List<PedidoNuevo>();
                ArmadoPedidos(pedidos, addressDelivery, sucursal);
                if (!await MontoIsValid(sucursal, pedidos))
                {
                    acceptedPage = false;
                    return;
                }

                var pageConfirmPedido = new PopUpDetailsPedido(pedidos, sucursal);
                pageConfirmPedido.Disappearing += PageConfirmPedido_Disappearing;
                // Only a Si answer starts the timer step, passing the payment type chosen inside
                // the confirmation popup.
                pageConfirmPedido.Confirm += async (evento) =>
                {
                    if (evento == PopUpDetailsPedido.Evento.Si)
                    {
                        await pushPopUpTimerAsync(sucursal, pageConfirmPedido.typePay);
                    }
                };
                await PopupNavigation.Instance.PushAsync(pageConfirmPedido, true);
            }
            catch (Exception error)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(error.Message, "ShoppingCarV2.xaml.cs", nameof(PedirTapped)));
                acceptedPage = false;
            }
        }

        private void RefreshList()
        {
            // ToList makes a new list, so later adds or removes on VM.Sucursals do not reach
            // Sucursals, though both lists share the branch objects.
            Sucursals = VM.Sucursals.ToList();
            Sucursals.ForEach(UpdateCostosPedido);
        }

        /// <summary>
        /// Logs under the name of the method that threw, or null when TargetSite is null.
        /// </summary>
        private async void CatchError(Exception ex)
        {
            await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ShoppingCarV2.xaml.cs", ex.TargetSite?.Name));
        }
    }
}
