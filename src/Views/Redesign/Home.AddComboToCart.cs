/*
 * Adds a combo to the shopping cart from the Home page and reports the outcome. CreateFav first
 * loads the cart for the combo's branch and looks for an existing entry for the combo. It stops
 * early on a failed cart lookup or when that entry shows no stock left. Otherwise it calls
 * CarritoHelper.AgregarItem, shows a success popup or logs the failure, then raises
 * UpdateTotalsEvent.
 */
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Net.Http;
using System.Text.Json;
using Rg.Plugins.Popup.Services;
using Velnobex.Controls;
using Velnobex.Services;
using Velnobex.ViewModels;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Velnobex.Models;
using Velnobex.Helpers;
using Plugin.Geolocator;

namespace Velnobex.Views.Redesign
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home : ContentPage
    {
        private void RefreshUserData()
        {
            DataUserAsync();
        }
        public async void CreateFav(Combo combo)
        {
            try
            {
                Velnobex.Models.Carrito.CarritoDetalle item = null;
                // The cart is read for the combo's id_sucursal so the stock of a matching cart
                // entry can be checked before adding.
                var validation = await CarritoHelper.GetCarrito(combo.id_sucursal);
                if (validation.Success && validation.Status == CarritoHelper.STATUS_CODE.SUCCESS)
                {
                    //Funciçon para obtener un combo en específico del carrito
                    item = validation.Data?.carritoDetalle?.Find(prod => prod.id_combo == combo.ID);
                }
                else
                {
                    // Only these two failure statuses end the method; any other unsuccessful
                    // status falls through and the add is still attempted.
                    if (!validation.Success && validation.Status == CarritoHelper.STATUS_CODE.ERROR)
                    {
                        Console.WriteLine("OCURRIO UN ERROR AL INTENTAR EJECUTAR LA PETICIÓN");
                        return;
                    }
                    else if (!validation.Success && validation.Status == CarritoHelper.STATUS_CODE.NOT_FOUND)
                    {
                        Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN");
                        return;
                    }
                }

                // When the combo is not yet in the cart, item is null and null <= 0 is false, so
                // the add proceeds; only an existing entry with stock 0 or less is blocked.
                if (item?.comboCarrito.stock <= 0)
                {
                    PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento ya no hay más existencias en la tienda.", Views.Popups.Type.Warning));
                    return;
                }

                var add = await CarritoHelper.AgregarItem(null, combo);
                if (add.Success && add.Status == CarritoHelper.STATUS_CODE.SUCCESS)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Combo agregado correctamente", Views.Popups.Type.Success));
                }
                else
                {
                    if (!add.Success && add.Status == CarritoHelper.STATUS_CODE.NOT_FOUND)
                    {
                        Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN: " + add.Message);
                    }
                    else if (add.Success && add.Status == CarritoHelper.STATUS_CODE.ERROR)
                    {
                        Console.WriteLine("OCURRIO UN ERROR CON EL PROCESO DE ARMADO DEL CARRITO Y/O PRODUCTOS: " + add.Message);
                    }
                }

                // Raised after every add attempt that gets this far, successful or not, so
                // listeners can recompute totals.
                UpdateTotalsEvent?.Invoke();
            }catch (Exception e) { }
        }
    }
}
