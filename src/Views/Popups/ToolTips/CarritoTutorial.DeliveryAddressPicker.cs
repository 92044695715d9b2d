/*
 * Lets the user choose where a branch's order is delivered, inside the cart tutorial popup. The
 * picker's selection handler either restores the stored choice, opens a map from the device
 * location, re-checks the saved map pin, or looks up a saved address. A choice inside the coverage
 * zones leads to CalcularCostoEnvio; one outside shows an alert. The shared ExcecuteEvent flag is
 * turned off around programmatic picker changes and back on when each path finishes.
 * AdressComplete turns a geocoded map result into a DireccionCliente and a picker label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Controls;
using Velnobex.Models;
using Velnobex.Services;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using Velnobex.ViewModels;
using static Velnobex.ViewModels.ShoppingCarViewModelV1_1;
using SucursalInfo = Velnobex.ViewModels.ShoppingCarViewModelV1_1.SucursalInfo;

namespace Velnobex.Views.Popups.ToolTips
{
    public partial class CarritoTutorial : PopupPage
    {
        private async void BorderlessPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            BorderlessPicker picker = sender as BorderlessPicker;
            try
            {
                // When the flag is off, the selection change came from code in this handler, so
                // the handler only drops focus and leaves the branch untouched.
                if (ExcecuteEvent == false) { picker.Unfocus(); return; }
                var sucursalSelected = VM.Sucursal;
                if (sucursalSelected == null) { return; }
                string selectedText = picker.SelectedItem as string;
                // With no network, the main layout is swapped for the no-internet view and the
                // selection is cleared before any location or cost work starts.
                if (Connectivity.NetworkAccess == NetworkAccess.None)
                {
                    stackMain.IsVisible = false;
                    stackNoInternet.IsVisible = true;
                    picker.SelectedItem = null;
                    return;
                }
                // A null selection, such as after one of the clears below, puts back the index
                // last stored on the branch, but only if one was stored (index above -1).
                if (selectedText == null)
                {
                    if (sucursalSelected.SelectedIndexPicker > -1)
                    {
                        // The picker gets a fresh copy of the branch's address list as its items,
                        // not the branch's own list.
                        List<string> Direcciones = new List<string>();
                        sucursalSelected.Direcciones.ForEach(x => { Direcciones.Add(x); });
                        picker.ItemsSource = Direcciones;
                        // The flag is off while SelectedIndex is set, so the change event this
                        // raises stops at the guard at the top.
                        ExcecuteEvent = false;
                        picker.SelectedIndex = sucursalSelected.SelectedIndexPicker;
                        ExcecuteEvent = true;
                    }
                }
                else if (selectedText != null && selectedText.Equals("Abrir mapa"))
                {
                    ExcecuteEvent = false;
                    // The loader stays up while the location is fetched, and every exit from this
                    // branch removes it.
                    PopupPage pageLoader = Methods.Loader();
                    await PopupNavigation.Instance.PushAsync(pageLoader, true);
                    // GetLocation returns a tuple of success flag, a "lat/lng" string and an error
                    // message. For example, "19.4/-99.1" splits into "19.4" and "-99.1", which are
                    // then converted to doubles.
                    var location = await CoordinatesService.GetLocation();
                    var worked = location.Item1;
                    var coords = location.Item2;
                    var message = location.Item3;
                    if (!worked)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(message, Type.Error,false), true);
                        ExcecuteEvent = true;
                        await PopupNavigation.Instance.RemovePageAsync(pageLoader, true);
                        return;
                    }
                    var parsingCoords = coords.Split('/');
                    var lat = parsingCoords[0];
                    var lng = parsingCoords[1];
                    PopUpMap popUpMap = new PopUpMap(Convert.ToDouble(lat), Convert.ToDouble(lng), ZonasUrbanas, false);
                    if (PopupNavigation.Instance.PopupStack.Contains(popUpMap))
                    {
                        ExcecuteEvent = true;
                        await PopupNavigation.Instance.RemovePageAsync(pageLoader, true);
                        return;
                    }
                    // When a placemark comes back, the branch's address and picker list are
                    // rebuilt, and index 1 is selected and stored, since AdressComplete inserts
                    // the map label there. Shipping is priced only when the branch has products.
                    // The flag is switched back on even when the placemark is null.
                    popUpMap.adressComplete += async (placemark, position, direccionHelper) =>
                     {
                         if (placemark != null)
                         {
                             DireccionCliente direccionCliente = new DireccionCliente();
                             AdressComplete(direccionCliente, sucursalSelected, placemark, position, direccionHelper);
                             List<string> Direcciones = new List<string>();
                             sucursalSelected.Direcciones.ForEach(x => { Direcciones.Add(x); });
                             picker.ItemsSource = Direcciones;
                             ExcecuteEvent = false;
                             picker.SelectedIndex = 1;
                             sucursalSelected.SelectedIndexPicker = 1;
                             sucursalSelected.direccionCliente = direccionCliente;
                             if (sucursalSelected.Productos.Count > 0)
                             {                                 await CalcularCostoEnvio(sucursalSelected, direccionCliente, picker.SelectedIndex);
                             }
                             picker.Unfocus();
                         }
                         ExcecuteEvent = true;
                     };
                    // Cancelling the map clears the selection so the map option does not stay
                    // selected, and re-enables the handler.
                    popUpMap.CancellTaskAdressEvent += () =>
                    {
                        picker.SelectedItem = null;
                        ExcecuteEvent = true;
                        picker.Unfocus();
                    };
                    await PopupNavigation.Instance.PushAsync(popUpMap, true);
                    await PopupNavigation.Instance.RemovePageAsync(pageLoader, true);
                }
                else
                {
                    // The map entry reuses the coordinates already stored on the branch, cast from
                    // decimal to double for the coverage test.
                    if (selectedText != null && selectedText.Contains("Ubicación mapa"))
                    {
                        ExcecuteEvent = false;
                        if (PointIsInside(ZonasUrbanas, (double)sucursalSelected.direccionCliente.latitud, (double)sucursalSelected.direccionCliente.longitud))
                        {
                            await CalcularCostoEnvio(sucursalSelected, sucursalSelected.direccionCliente, sucursalSelected.SelectedIndexPicker);
                        }
                        else
                        {
                            // When the point is outside coverage, the user gets an alert, and
                            // clearing the selection sends the handler through the null path,
                            // which restores the stored index.
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento no tenemos cobertura en tu zona.", Type.Error,false), true);
                            picker.SelectedItem = null;
                            picker.Unfocus();
                        }
                        ExcecuteEvent = true;
                    }
                    else
                    {
                        ExcecuteEvent = false;
                        //Existing Address
                        DireccionCliente direccion = GetAddressClient(selectedText);
                        if (direccion != null)
                        {
                            // The address is stored on the branch before the coverage test, so a
                            // saved address outside the zones still stays assigned.
                            sucursalSelected.direccionCliente = direccion;
                            if (PointIsInside(ZonasUrbanas, (double)direccion.latitud, (double)direccion.longitud))
                            {
                                await CalcularCostoEnvio(sucursalSelected, sucursalSelected.direccionCliente, picker.SelectedIndex);
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento no tenemos cobertura en tu zona.", Type.Error,false), true);
                                picker.SelectedItem = null;
                                picker.Unfocus();
                            }
                        }
                        else
                        {
                            picker.SelectedItem = null;
                            ExcecuteEvent = true;
                            return;
                        }
                        ExcecuteEvent = true;
                        picker.Unfocus();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the handler is only logged, and the picker loses focus below
                // either way.
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ShoppingCarV2.xaml.cs", "SucursalTapped"));
            }
            picker.Unfocus();
        }

        /// <summary>
        /// Returns whether the point falls in any zone's polygons. An exception is treated as no
        /// coverage and returns false.
        /// </summary>
        private bool PointIsInside(List<ZonaUrbana> zonasUrbanas, double lat, double lng)
        {
            try
            {
                foreach (var item in zonasUrbanas)
                {
                    foreach (var poligonos in item.Poligonos)
                    {
                        // Each polygon's vertices become a Position list. Entries holding that
                        // list are added to the shared AreasCobertura field, which
                        // Methods.AnalizarPunto then tests against the point.
                        List<Position> Position = new List<Position>();
                        foreach (var p in poligonos)
                        {
                            Position.Add(new Position(p.latitud, p.longitud));
                            AreasCobertura.Add(new AreasCobertura
                            {
                                Poligonos = Position
                            });
                        }
                    }
                }
                return Methods.AnalizarPunto(AreasCobertura, lat, lng);
            }
            catch (Exception)
            {
            }
            return false;
        }

        private void AdressComplete(DireccionCliente address, SucursalInfo sucursalSelected, Plugin.Geolocator.Abstractions.Address placemark, Position position, DireccionHelper direccionHelper)
        {
            // If the postal code isn't numeric, TryParse leaves value at 0, so codigoPostal
            // becomes 0 while CP keeps the original text.
            int.TryParse(placemark.PostalCode, out int value);
            if (placemark != null)
            {
                // A missing street number becomes an empty string, and '#' is stripped from a
                // present one, so "#12" becomes "12".
                placemark.SubThoroughfare = string.IsNullOrEmpty(placemark.SubThoroughfare) ? string.Empty : placemark.SubThoroughfare.Replace("#", string.Empty);
                address.latitud = (decimal)position.Latitude;
                address.longitud = (decimal)position.Longitude;
                address.calle = placemark.Thoroughfare;
                address.colonia = placemark.SubLocality;
                address.numeroExterior = placemark.SubThoroughfare;
                address.ciudad = placemark.Locality;
                address.estado = placemark.AdminArea;
                address.codigoPostal = value;
                address.CP = placemark.PostalCode;
                // The fixed name "Ubicación mapa" is what the handler's Contains check uses to
                // recognise the map entry later.
                address.nombre = "Ubicación mapa";
                address.referencia = direccionHelper.Referencias;
                // The full address joins street, number, neighbourhood, city, state and postal
                // code, separated by commas.
                address.direccion = placemark.Thoroughfare + " " + placemark.SubThoroughfare + ", " + placemark.SubLocality + ", " + placemark.Locality + ", " + placemark.AdminArea + ", " + placemark.PostalCode;
                // Any earlier map entry is removed first, so the list holds at most one map label.
                string Direccion = sucursalSelected.Direcciones.Find(x => x.Contains("Ubicación mapa"));
                if (Direccion != null)
                    sucursalSelected.Direcciones.Remove(Direccion);
                string DireccionTxt = address.nombre + " (" + placemark.Thoroughfare + " " + placemark.SubThoroughfare + " " + placemark.SubLocality + ")";
                // The short label goes in at index 1, for example "Ubicación mapa (Reforma 12
                // Centro)". Insert requires the list to already hold at least one item.
                sucursalSelected.Direcciones.Insert(1, DireccionTxt);
            }
        }
    }
}
