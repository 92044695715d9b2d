/*
 * Adds a combo to the cart of its branch. It first reads the current cart to find an existing line
 * for the combo. The method stops without adding when reading the cart fails, when the user is not
 * logged in, or when that existing line reports no stock. Otherwise it asks CarritoHelper to add
 * the combo, shows a confirmation on success and then raises UpdateTotalsEvent so listeners can
 * refresh totals.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velnobex.Models;
using Velnobex.Helpers;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Events;
using Velnobex.Models.Carrito;

namespace Velnobex.Views.Redesign
{
    public partial class BusinessTurnsPage : ContentPage
    {
        private async void AddCombo(Combo combo)
        {
            try
            {
                CarritoDetalle aux = null;
                var (executed, carritoDetalle, msg1) = await CarritoHelper.GetCarrito(combo.id_sucursal);

                // When the read succeeds, the cart is searched for a line with the same combo ID.
                // Any other combination of flag and status leaves aux null and continues to the
                // add.
                if (executed && msg1 == CarritoHelper.STATUS_CODE.SUCCESS)
                {
                    aux = carritoDetalle?.carritoDetalle?.Find(prod => prod.id_combo == combo.ID);
                }
                else if (!executed && msg1 == CarritoHelper.STATUS_CODE.ERROR)
                {
                    System.Console.WriteLine($"OCURRIO UN ERROR AL INTENTAR EJECUTAR LA PETICIÓN");
                    return;
                }
                else if (!executed && msg1 == CarritoHelper.STATUS_CODE.USER_NOT_LOGGED)
                {
                    System.Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN");
                    return;
                }

                // The stock check applies only when the combo is already in the cart. A combo not
                // yet in the cart is always sent to AgregarItem.
                if (aux != null && aux.comboCarrito.stock <= 0)
                {
                    PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog("Por el momento ya no hay más existencias de este producto en la tienda.", Views.Popups.Type.Success, false));
                    return;
                }

                var (statusCode, msg, codeStatus) = await CarritoHelper.AgregarItem(null, combo);

                if (statusCode && codeStatus == CarritoHelper.STATUS_CODE.SUCCESS)
                {
                    await PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog("Producto agregado correctamente", Views.Popups.Type.Success, false));
                }
                else if (!statusCode && codeStatus == CarritoHelper.STATUS_CODE.USER_NOT_LOGGED)
                {
                    System.Console.WriteLine($"OCURRIO UN ERROR CON LA PETICIÓN: {msg}");
                }
                else if (statusCode && codeStatus == CarritoHelper.STATUS_CODE.ERROR)
                {
                    System.Console.WriteLine($"OCURRIO UN ERROR CON EL PROCESO DE ARMADO DEL CARRITO Y/O PRODUCTOS: {msg}");
                }

                // The event is raised after any result of the add, including the logged failure
                // cases. An exception ends the method before this line runs.
                UpdateTotalsEvent?.Invoke();
            }
            catch (Exception)
            {
                return;
            }
        }
    }
}
