/*
 * Adds a promotion combo to the cart for the combo's branch. It first loads the cart. On success
 * it looks for an existing line for this combo, and on ERROR or INVALID it logs and stops. If the
 * existing line has no stock left, it shows an alert and stops. Otherwise it calls AgregarItem,
 * and on success refreshes the totals and shows a confirmation. Every exception is caught and
 * dropped without a message.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    public partial class PopUpPromotions : PopupPage
    {
        private async void AddItemPromotion(Combo combo)
        {
            try
            {
                CarritoDetalle itemProductInCart = null;

                var carritoObj = await CarritoHelper.GetCarrito(combo.id_sucursal);

                // Item1 is the success flag, Item2 the cart and Item3 the status. Combinations not
                // matched here, such as a true flag with ERROR, fall through with no cart line
                // found and still try to add the combo.
                if (carritoObj.Item1 && carritoObj.Item3 == CarritoHelper.STATUS_CODE.SUCCESS)
                {
                    itemProductInCart = carritoObj.Item2?.carritoDetalle?.Find(prod => prod.id_combo == combo.ID);
                }
                else if (!carritoObj.Item1 && carritoObj.Item3 == CarritoHelper.STATUS_CODE.ERROR)
                {
                    Console.WriteLine("OCURRIO UN ERROR AL INTENTAR EJECUTAR LA PETICIÓN");
                    return;
                }
                else if (!carritoObj.Item1 && carritoObj.Item3 == CarritoHelper.STATUS_CODE.INVALID)
                {
                    Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN");
                    return;
                }

                // The stock check only runs when the combo is already in the cart. A combo not yet
                // in the cart is added without it.
                if (itemProductInCart != null && itemProductInCart?.comboCarrito.stock <= 0)
                {
                    // The alert push is not awaited, so the method returns while the alert is
                    // still opening.
                    PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento ya no hay más existencias de este producto en la tienda.", Type.Success), true);
                    return;
                }

                // The first argument is null and the combo goes in the second position.
                var resultAddProduct = await CarritoHelper.AgregarItem(null, combo);

                if (resultAddProduct.Item1 && resultAddProduct.Item3 == CarritoHelper.STATUS_CODE.SUCCESS)
                {
                    // The totals are refreshed before the success alert is pushed.
                    Listener_UpdateTotalsEvent();
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Producto agregado correctamente", Type.Success), true);
                }
                else if (!resultAddProduct.Item1 && resultAddProduct.Item3 == CarritoHelper.STATUS_CODE.INVALID)
                {
                    Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN: " + resultAddProduct.Item2);
                }
                else if (resultAddProduct.Item1 && resultAddProduct.Item3 == CarritoHelper.STATUS_CODE.ERROR)
                {
                    Console.WriteLine("OCURRIO UN ERROR CON EL PROCESO DE ARMADO DEL CARRITO Y/O PRODUCTOS: " + resultAddProduct.Item2);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
