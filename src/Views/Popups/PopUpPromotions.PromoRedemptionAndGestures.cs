/*
 * Redeems a customer's promotion code and passes the server's answer to this popup's combo or
 * discount handling. It also retries after lost connectivity, closes on an iOS swipe, and opens
 * details on a tap. AplicarCombo checks the network, shows a loader popup while
 * InformacionController.RedeemCupon runs, then branches on the promotion type in the response.
 * stackNoInternet and stackMain are toggled as a pair, and btnTryConnection_Clicked undoes the
 * offline state AplicarCombo sets.
 */
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Openpay;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    public partial class PopUpPromotions : PopupPage
    {
        /// <summary>
        /// With no network it switches to the no-internet panel and returns before any loader is
        /// pushed. The loader is removed in finally, so every return inside the try, including
        /// those after error alerts, still closes it. An unsuccessful call shows nothing.
        /// </summary>
        async void AplicarCombo(ComboCliente combo)
        {

            if (Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.None)
            {
                stackNoInternet.IsVisible = true;
                stackMain.IsVisible = false;
                return;
            }
            var loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader);

                var t = await InformacionController.RedeemCupon(combo.codigo_corto);
                if (t.IsSuccess())
                {
                    // Result arrives as a loosely typed object, so it is serialized to JSON and
                    // read back as a typed Transaction. The same round trip turns the inner Result
                    // into a Combo or a Descuento below.
                    var transaction = JsonConvert.DeserializeObject<Transaction<object>>(JsonConvert.SerializeObject(t.Result));
                    // A null Result means the code was not redeemed, and Log supplies the alert
                    // text.
                    if (transaction.Result == null)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(transaction.Log, Type.Error));
                        return;
                    }
                    // TipoPromo 2 is a combo and 1 a discount; any other value ends without an
                    // alert. A promotion with no products gets an alert instead of being added.
                    if (transaction.TipoPromo == 2)
                    {
                        var combonew = JsonConvert.DeserializeObject<Combo>(JsonConvert.SerializeObject(transaction.Result));

                        if (combonew.Productos.Count > 0)
                        {
                            AddCombo(combonew);
                            return;
                        }
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("El combo no contiene productos", Type.Error));
                        return;
                    }
                    if (transaction.TipoPromo == 1)
                    {
                        var descuento = JsonConvert.DeserializeObject<Descuento>(JsonConvert.SerializeObject(transaction.Result));

                        if (descuento.Productos.Count > 0)
                        {
                            AddDescuento(descuento);
                            return;
                        }
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("El descuento no contiene productos", Type.Error));
                    }

                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged only and not shown to the user.
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PopUpPromotions.xaml.cs", "UseCombo"));
            }
            finally
            {
                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }

        /// <summary>
        /// Only when a network is available does it reload the combos and return to the main panel.
        /// Otherwise the no-internet panel stays.
        /// </summary>
        private void btnTryConnection_Clicked(object sender, EventArgs e)
        {
            var loader = Methods.Loader();
            PopupNavigation.Instance.PushAsync(loader);
            if (Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.None)
            {
                VM.GetSetCombos();
                stackMain.IsVisible = true;
                stackNoInternet.IsVisible = false;
            }
            PopupNavigation.Instance.RemovePageAsync(loader);
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // Only a right swipe on iOS closes the popup.
            if (e.Direction == SwipeDirection.Right && Device.RuntimePlatform == Device.iOS)
            {
                PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            // Parameter carries the tap recognizer's CommandParameter, which is passed to
            // ShowDetails.
            var x = e as TappedEventArgs;
            ShowDetails(x.Parameter);
        }
    }
}
