/*
 * Lets the cart popup switch each branch between pickup and home delivery and price its delivery
 * vehicles. SucursalTapped puts a branch back to pickup with no shipping. SelectedAddress fills
 * AddressSelected from a reverse-geocoded map point or a saved address, checks zone coverage
 * through ValidaCoberturaZona and clears the other branches; it then asks the server for shipping
 * costs of every branch and writes the returned cost, time and state onto each branch's entries in
 * VehiculosList. SelectedVehiculos parses the cost text that call left on the chosen vehicle and
 * adds it to the branch Total. Totals are kept as currency strings, so each step parses and
 * reformats them, and the TapMap flag carries over from one call to the next.
 */
using BarcodeScanner.XF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Controls;
using Velnobex.Models;
using static Velnobex.Models.EntregaHelper;
using Velnobex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using static Velnobex.ViewModels.ShoppingCarViewModelV1_1;
using SucursalInfo = Velnobex.ViewModels.ShoppingCarViewModelV1_1.SucursalInfo;

namespace Velnobex.Views.Popups
{
    public partial class ShoppingCarV2 : PopUpRender
    {
        /// <summary>
        /// Turns a tapped branch into a pickup order: its vehicles go back to the unselected blue
        /// style with their type icon, and picker, vehicle choice, shipping cost and tip are
        /// cleared before Total is recomputed. Arguments that are not a SucursalInfo are ignored,
        /// and errors are logged rather than thrown, which matters because callers of an async void
        /// method cannot catch them.
        /// </summary>
        private async void SucursalTapped(object obj)
        {
            try
            {
                if (obj is SucursalInfo sucursal)
                {
                    // SelectedVehiculos reads TapMap at its end; clearing it here keeps a later
                    // vehicle choice from setting costoVehiculo to 1.
                    TapMap = false;
                    var vehiculosSucursal = VehiculosList.Where(x => x.IdSucursal == sucursal.IdSucursal).ToList();
                    foreach (var item in vehiculosSucursal)
                    {
                        item.TextColorCostoVehiculo = (Color)App.Current.Resources["SkyBlueVelnobex"];
                        item.TextColorTiempoVehiculo = (Color)App.Current.Resources["SkyBlueVelnobex"];
                        item.BackGroundFrameVehiculo = Color.White;
                        item.BorderColorFrameVehiculo = (Color)App.Current.Resources["SkyBlueVelnobex"];
                        string iconVehicle = "";
                        // Type ids 3, 4 and 5 are bicycle, motorbike and car, as SelectedVehiculos
                        // labels them; any other id keeps the initial icon value.
                        switch (item.idVehiculo)
                        {
                            case 3:
                                iconVehicle = "resource://Velnobex.Svg.bici-a.svg";
                                break;
                            case 4:
                                iconVehicle = "resource://Velnobex.Svg.moto-a.svg";
                                break;
                            case 5:
                                iconVehicle = "resource://Velnobex.Svg.carro-a.svg";
                                break;
                        }
                        item.icon = iconVehicle;
                    }
                    sucursal.EnabledPicker = false;
                    sucursal.VisiblePicker = false;
                    sucursal.BackGroundColorDomicilio = Color.White;
                    sucursal.BackGroundColorSucursal = (Color)Application.Current.Resources["GreenVelnobex"];
                    sucursal.TextColorSucursal = Color.White;
                    sucursal.TextColorDomicilio = Color.FromHex("#939597");
                    sucursal.RecibirEnDomicilio = false;
                    sucursal.RecibirEnSucursal = true;
                    // Sum of the line amounts, formatted with the current culture's currency
                    // format; amounts 100 and 50.5 give 150.50 with that culture's symbol.
                    sucursal.SubTotal = sucursal.CarritoDetalles.Sum(x => x.importe).ToString("C");
                    sucursal.CostoEnvio = "$0.00";
                    sucursal.OpacityFrame = 0.5m;
                    sucursal.SelectedIndexPicker = -1;
                    sucursal.costoVehiculo = 0;
                    sucursal.costoEnvio = decimal.Zero;
                    sucursal.idVehiculoSelected = -1;
                    sucursal.tip = "0";
                    sucursal.ShowTip = false;
                    sucursalTapp = true;
                    // Shipping was just set to zero, so Total is subtotal minus discount: subtotal
                    // 150.50 and discount 20 give 130.50.
                    sucursal.Total = ((decimal)sucursal.CarritoDetalles.Sum(x => x.importe) + sucursal.costoEnvio - sucursal.Descuento).ToString("C");
                    UpdateCostosPedido(sucursal);
                }
            }
            catch (Exception err)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice($"{err.Message} {err.StackTrace}", "ShoppingCarV2.xaml.cs", nameof(SucursalTapped)));
            }
        }

        /// <summary>
        /// Asks the server which zone covers the point and returns true only when a zone id comes
        /// back. With no zone, the branch's vehicle choice is reset and its vehicles are greyed; a
        /// failed response shows an error popup and returns false, and any exception returns false
        /// without logging.
        /// </summary>
        private async Task<bool> ValidaCoberturaZona(double lat, double lng, Guid idSucursal)
        {
            try
            {
                var response = await InformacionController.ValidateCoordinatesZone(Convert.ToDecimal(lat), Convert.ToDecimal(lng));
                if (response.IsSuccess())
                {
                    var idZone = response.Result.Result;
                    if (idZone is null)
                    {
                        // The branch is looked up by idSucursal only in the no-zone case, to grey
                        // its entries in VehiculosList.
                        var sucursal = Sucursals.Find(x => x.IdSucursal == idSucursal);
                        sucursal.idVehiculoSelected = -1;
                        var vehiculoSucursal = VehiculosList.Where(x => x.IdSucursal == sucursal.IdSucursal).ToList();
                        foreach (var itemVehiculos in vehiculoSucursal)
                        {
                            itemVehiculos.TextColorCostoVehiculo = (Color)App.Current.Resources["GrayVelnobex"];
                            itemVehiculos.TextColorTiempoVehiculo = (Color)App.Current.Resources["GrayVelnobex"];
                            itemVehiculos.BackGroundFrameVehiculo = Color.White;
                            itemVehiculos.BorderColorFrameVehiculo = (Color)App.Current.Resources["GrayVelnobex"];
                            if (sucursal.idVehiculoSelected == -1)
                            {
                                sucursal.idVehiculoSelected = -1;
                            }
                        }
                    }
                    return (idZone is null ? false : true);
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema al validar tu dirección, reintenta más tarde", Type.Error));
                    return false;
                }
            }
            catch (Exception err)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs behind a Loader popup: builds the address shown for the branch, then, if the point
        /// is covered, requests shipping costs for every branch and applies them. Coverage is
        /// checked on AddressSelected.Latitud and Longitud, which this method never sets, so the
        /// caller must store the chosen coordinates there first. Errors are logged, and the finally
        /// block records selectedIndex as the branch's tipSelectedIndex and removes the loader.
        /// </summary>
        private async Task SelectedAddress(DireccionCliente address, SucursalInfo sucursalSelected, bool isMap, int selectedIndex)
        {
            // Declared outside the try so the finally block can remove the loader even when a
            // later step throws.
            PopupPage loadComplete = null;
            try
            {
                loadComplete = new Loader();
                await PopupNavigation.Instance.PushAsync(loadComplete);
                var vehiculoSelec = VehiculosList.Where(x => x.IdSucursal == sucursalSelected.IdSucursal).ToList();
                if (isMap)
                {
                    // Reverse-geocodes the map point and uses the first placemark; when none comes
                    // back, reading its fields throws and the method goes to the catch and finally
                    // blocks.
                    var placemarks = await Geocoding.GetPlacemarksAsync((double)address.latitud, (double)address.longitud);
                    var placemark = placemarks?.FirstOrDefault();
                    AddressSelected.isClose = false;

                    // Street plus number becomes the nickname and locality plus administrative
                    // area the address, so street Reforma with number 12 gives the nickname
                    // "Reforma 12".
                    AddressSelected.ApodoDireccion = $"{placemark.Thoroughfare} {placemark.SubThoroughfare}";
                    AddressSelected.Direccion = $"{placemark.Locality}, {placemark.AdminArea}";
                    AddressSelected.Referencia = $"Medificio: {placemark.SubThoroughfare}";
                    sucursalSelected.DireccionCliente.Direccion = AddressSelected.Direccion;
                    sucursalSelected.DireccionCliente.Referencia = AddressSelected.Referencia;
                    sucursalSelected.DireccionCliente.ApodoDireccion = AddressSelected.ApodoDireccion;
                }
                else
                {

                    // Saved addresses are matched by address.ID; when none matches,
                    // AddressSelected keeps its earlier values and those are what the branch gets
                    // below.
                    var direcciones = sucursalSelected.DireccionCliente.ClientesDireccion.Where(x => x.id_direccion == address.ID);
                    if (direcciones.Count() > 0)
                    {
                        var result = direcciones.First();
                        AddressSelected.isClose = result.isClose;
                        // Without a nickname, street and exterior number stand in, as "Reforma
                        // #12"; a null reference text becomes "N/A".
                        AddressSelected.ApodoDireccion = string.IsNullOrEmpty(result.apodo_direccion) ? $"{result.calle} #{result.num_exterior}" : result.apodo_direccion;
                        AddressSelected.Direccion = $"{result.calle} #{result.num_exterior}";
                        AddressSelected.Referencia = (result.referencia ?? "N/A");
                    }
                    sucursalSelected.DireccionCliente.Direccion = AddressSelected.Direccion;
                    sucursalSelected.DireccionCliente.Referencia = AddressSelected.Referencia;
                    sucursalSelected.DireccionCliente.ApodoDireccion = AddressSelected.ApodoDireccion;
                }
                var result_validacion = await ValidaCoberturaZona(AddressSelected.Latitud, AddressSelected.Longitud, sucursalSelected.IdSucursal);
                if (result_validacion)
                {
                    // The request carries every branch's Total parsed back from its currency text,
                    // so "$130.50" gives 130.50 under a culture using $. It is built before the
                    // loop below resets the other branches, so it holds their totals as they were,
                    // including any shipping they had.
                    var datos_envio = new DatosEnvio()
                    {
                        coordenadas = new Coordenadas { latitud = (decimal)AddressSelected.Latitud, longitud = (decimal)AddressSelected.Longitud },
                        sucursales = Sucursals.Select(y => new Sucursal
                        {
                            id_sucursal = y.IdSucursal,
                            precio_total = decimal.Parse(y.Total, System.Globalization.NumberStyles.Currency)
                        }).ToList()
                    };

                    // Every other branch loses its vehicle choice and shipping cost, takes the
                    // frame opacity stored under opacityFrameNew (0.5 when unset), and has Total
                    // recomputed as subtotal minus discount.
                    foreach (var itemSucursal in Sucursals.Where(x => x != sucursalSelected))
                    {
                        itemSucursal.OpacityFrame = decimal.Parse(Preferences.Get("opacityFrameNew", 0.5m.ToString()));
                        itemSucursal.costoVehiculo = 0;
                        itemSucursal.SelectedIndexPicker = -1;
                        itemSucursal.idVehiculoSelected = -1;
                        itemSucursal.costoEnvio = decimal.Zero;
                        itemSucursal.Total = ((decimal)itemSucursal.CarritoDetalles.Sum(x => x.importe) + itemSucursal.costoEnvio - itemSucursal.Descuento).ToString("C");
                    }

                    // If this call fails nothing further is changed and no message is shown; the
                    // other branches stay reset.
                    var responseCostosEnvio = await CoreController.GetCostosEnvio(datos_envio);

                    if (responseCostosEnvio.IsSuccess())
                    {
                        foreach (var itemSucursal in responseCostosEnvio.Result)
                        {
                            // Branches in the response that are not in Sucursals are skipped.
                            var sucursal = Sucursals.Find(x => x.IdSucursal == itemSucursal.id_sucursal);
                            var vehiculosSucursal = VehiculosList.Where(x => x.IdSucursal == itemSucursal.id_sucursal).ToList();
                            if (sucursal != null)
                            {
                                // If any vehicle of the branch is in state 1 or 3, home delivery
                                // is switched off and every one of its vehicles is greyed,
                                // disabled and labelled "No disponible".
                                if (itemSucursal.vehiculos.Any(x => x.id_estado_entrega_vehiculo == 1 || x.id_estado_entrega_vehiculo == 3))
                                {
                                    sucursal.EnabledSwitch = false;
                                    sucursal.RecibirEnDomicilio = false;
                                    foreach (var itemVehiculos in vehiculosSucursal)
                                    {
                                        itemVehiculos.TextColorCostoVehiculo = (Color)Application.Current.Resources["GrayVelnobex"];
                                        itemVehiculos.TextColorTiempoVehiculo = (Color)Application.Current.Resources["GrayVelnobex"];
                                        itemVehiculos.BackGroundFrameVehiculo = Color.White;
                                        itemVehiculos.BorderColorFrameVehiculo = (Color)Application.Current.Resources["GrayVelnobex"];
                                        itemVehiculos.EnabledVehiculo = false;
                                        itemVehiculos.CostoInterfaz = $"No disponible";
                                    }
                                }

                                // Cash is disabled when any vehicle cannot collect cash; the grey
                                // cash image is then set only if recibirPago is 0, otherwise color
                                // and image stay as they were. When every vehicle allows cash, it
                                // is enabled with the green image.
                                if (itemSucursal.vehiculos.Any(x => x.permite_levantar_efectivo == false))
                                {
                                    sucursal.EnabledCash = false;
                                    if (sucursal.recibirPago == 0)
                                    {
                                        sucursal.CashColor = (Color)Application.Current.Resources["GrayVelnobex"];
                                        sucursal.ImageCash = (FileImageSource)ImageSource.FromResource("Velnobex.Images.efectivo_gris.png");
                                    }
                                }
                                else
                                {
                                    sucursal.EnabledCash = true;
                                    sucursal.CashColor = (Color)Application.Current.Resources["PrimaryColor"];
                                    sucursal.ImageCash = (FileImageSource)ImageSource.FromResource("Velnobex.Images.efectivo_verde.png");
                                }

                                // costoVehiculo becomes 1 when at least one vehicle is in a state
                                // other than 1 and 3; otherwise it keeps its value, which is 0 for
                                // the branches reset above.
                                foreach (var venCost in itemSucursal.vehiculos)
                                {
                                    if (venCost.id_estado_entrega_vehiculo != 1 && venCost.id_estado_entrega_vehiculo != 3)
                                    {
                                        sucursal.costoVehiculo = 1;
                                    }
                                }

                                // A branch with any vehicle in state 2 gets its picker, switch and
                                // full opacity back. This runs after the state 1 and 3 block and
                                // its loop covers every returned vehicle, so a branch with mixed
                                // states ends with all its vehicles enabled and priced.
                                if (itemSucursal.vehiculos.Any(x => x.id_estado_entrega_vehiculo == 2))
                                {
                                    sucursal.EnabledPicker = true;
                                    sucursal.DomicilioTapp = true;
                                    sucursal.OpacityFrame = 1m;
                                    sucursal.VisiblePicker = true;
                                    sucursal.EnabledSwitch = true;
                                    foreach (var itemCosto in itemSucursal.vehiculos)
                                    {
                                        // First throws when no entry in VehiculosList has this
                                        // type id; the exception ends the whole loop in the catch,
                                        // leaving later branches as they were.
                                        var vehiculo = vehiculosSucursal.First(x => x.idVehiculo == itemCosto.id_tipo_vehiculo);
                                        // This cost text is what SelectedVehiculos later parses
                                        // back into a number.
                                        vehiculo.CostoInterfaz = itemCosto.costo_envio.ToString("C");
                                        vehiculo.EnabledVehiculo = true;
                                        vehiculo.Tiempo = itemCosto.tiempo;
                                        vehiculo.Descripcion = itemCosto.vehicle_description;
                                        vehiculo.TextColorCostoVehiculo = (Color)Application.Current.Resources["GrayVelnobex"];
                                        vehiculo.TextColorTiempoVehiculo = (Color)Application.Current.Resources["GrayVelnobex"];
                                        vehiculo.BackGroundFrameVehiculo = Color.White;
                                        vehiculo.BorderColorFrameVehiculo = (Color)Application.Current.Resources["GrayVelnobex"];
                                    }

                                    //costo de envio
                                    sucursal.SelectedIndexPicker = -1;
                                    // Makes the next SelectedVehiculos call finish by setting
                                    // costoVehiculo to 1.
                                    TapMap = true;
                                }
                                else
                                {
                                    if (sucursal.RecibirEnDomicilio == true
                                        && itemSucursal.vehiculos.Any(x => x.id_estado_entrega_vehiculo == 1 || x.id_estado_entrega_vehiculo == 3))
                                    {
                                        sucursal.EnabledPicker = false;
                                        sucursal.DomicilioTapp = true;
                                        sucursal.OpacityFrame = 0.5m;
                                        sucursal.VisiblePicker = false;
                                        sucursal.IsSelected = true;
                                        TapMap = false;
                                        if (sucursal.IsSelected)
                                        {
                                            sucursal.SubTotal = sucursal.CarritoDetalles.Sum(x => x.importe).ToString("C");
                                            sucursal.CostoEnvio = sucursal.costoEnvio.ToString("C");
                                            sucursal.Total = (decimal.Parse(sucursal.Descuento > 0 ? sucursal.SubTotal : sucursal.SubTotal.Replace("$", ""), System.Globalization.NumberStyles.Currency) + sucursal.costoEnvio - sucursal.Descuento).ToString("C");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(err.Message + " " + err.StackTrace, nameof(ShoppingCarV2) + ".cs", nameof(SelectedAddress)));
            }
            finally
            {
                // Set in finally, so tipSelectedIndex is recorded whether or not the steps above
                // failed.
                sucursalSelected.tipSelectedIndex = selectedIndex;
                await PopupNavigation.Instance.RemovePageAsync(loadComplete, false);
            }
        }

        /// <summary>
        /// Records the chosen vehicle on the branch and, for home delivery, turns its cost text
        /// into a number added to the branch Total. Returns false only when something throws, after
        /// logging. The finally block stores the chosen type in opcionSeleccionada and removes the
        /// topmost Loader on the popup stack, although this method pushes none itself.
        /// </summary>
        public async Task<bool> SelectedVehiculos(int id, SucursalInfo SucursalSelected, VehiculosDeEntregaInterfaz vehicleSelected)
        {
            var costo = decimal.Zero;
            var pagoEfectivo = 1;
            var opcionVehiculo = 0;
            try
            {

                // Ids other than 3, 4 and 5 leave idVehiculoSelected and StrDescription unchanged
                // and opcionVehiculo at 0.
                switch (id)
                {
                    case 3://bicicleta
                        SucursalSelected.idVehiculoSelected = 3;
                        SucursalSelected.StrDescription = vehicleSelected.Descripcion;
                        opcionVehiculo = 3;
                        break;
                    case 4://moto
                        SucursalSelected.idVehiculoSelected = 4;
                        SucursalSelected.StrDescription = vehicleSelected.Descripcion;
                        opcionVehiculo = 4;
                        break;
                    case 5://carro
                        SucursalSelected.idVehiculoSelected = 5;
                        SucursalSelected.StrDescription = vehicleSelected.Descripcion;
                        opcionVehiculo = 5;
                        break;
                }
                //costo de envio seleccionado                
                if (SucursalSelected.RecibirEnDomicilio == true)
                {
                    SucursalSelected.costoVehiculo = 2;
                    SucursalSelected.CostoEnvio = SucursalSelected.costoEnvio.ToString("C");
                    //quitar seleccionado de sucursal
                    SucursalSelected.IsSelected = false;
                    UpdateCostosPedido(SucursalSelected);
                }
                // With pagoEfectivo at 1, cash gets the primary color and recibirPago becomes 0,
                // which picks the green image below.
                switch (pagoEfectivo)
                {
                    case 0:
                        SucursalSelected.CashColor = (Color)App.Current.Resources["GrayVelnobex"];
                        SucursalSelected.recibirPago = 1;
                        break;
                    case 1:
                        SucursalSelected.CashColor = (Color)App.Current.Resources["PrimaryColor"];
                        SucursalSelected.recibirPago = 0;
                        break;
                }
                SucursalSelected.ImageCash = ((FileImageSource)ImageSource.FromResource(SucursalSelected.recibirPago switch
                {
                    1 => "Velnobex.Images.efectivo_gris.png",
                    0 => "Velnobex.Images.efectivo_verde.png",
                    _ => "Velnobex.Images.efectivo_gris.png",
                }));
                if (SucursalSelected.RecibirEnDomicilio == true)
                {
                    var estados = new List<int>() { 1, 3 };
                    // When the branch has any vehicle in state 1 or 3, the cost is added only if
                    // the chosen vehicle itself is in neither state; Take(1) makes that block run
                    // at most once.
                    if (estados.Any(x => SucursalSelected.EstadosEntregaVehiculos.Contains(x)))
                    {
                        foreach (var item in SucursalSelected.EstadosEntregaVehiculos.Take(1))
                        {
                            if (vehicleSelected.id_estado_entrega_vehiculo != 1 && vehicleSelected.id_estado_entrega_vehiculo != 3)
                            {
                                SucursalSelected.DuracionEnvio = vehicleSelected.Tiempo;
                                // "No disponible" counts as 0; otherwise the dollar sign and "
                                // MXN" are stripped before conversion with the current culture, so
                                // " $45.00 MXN" gives 45.00.
                                costo = vehicleSelected.CostoInterfaz.Trim() == "No disponible" ? 0 : Convert.ToDecimal(vehicleSelected.CostoInterfaz.Trim().Replace("$", "").Replace(" MXN", ""));
                                //suma del costo de envio
                                SucursalSelected.costoEnvio = costo;
                                // actualzia el costo de envio en el contenedor de total
                                SucursalSelected.CostoEnvio = vehicleSelected.CostoInterfaz;
                                SucursalSelected.tip = "0";
                                SucursalSelected.ShowTip = true;
                                SucursalSelected.EnabledTip = true;
                                try
                                {
                                    // Adds the cost to Total as it stands rather than recomputing
                                    // it, so "$130.50" plus 45 gives "$175.50"; if the currency
                                    // parse fails, it is retried with the dollar sign removed.
                                    SucursalSelected.Total = (decimal.Parse(SucursalSelected.Total, System.Globalization.NumberStyles.Currency) + costo).ToString("C");
                                }
                                catch
                                {
                                    SucursalSelected.Total = (decimal.Parse(SucursalSelected.Total.Trim().Replace("$", ""), System.Globalization.NumberStyles.Currency) + costo).ToString("C");
                                }
                                SucursalSelected.costoVehiculo = 0;
                                // Stores the shipping cost as text under costoEnvioTotal in the
                                // app preferences.
                                Preferences.Set("costoEnvioTotal", SucursalSelected.costoEnvio.ToString());
                            }
                        }
                    }
                    else
                    {
                        SucursalSelected.DuracionEnvio = vehicleSelected.Tiempo;
                        costo = vehicleSelected.CostoInterfaz.Trim() == "No disponible" ? 0 : Convert.ToDecimal(vehicleSelected.CostoInterfaz.Trim().Replace("$", "").Replace(" MXN", ""));
                        SucursalSelected.costoEnvio = costo;
                        SucursalSelected.CostoEnvio = vehicleSelected.CostoInterfaz;
                        SucursalSelected.tip = "0";
                        SucursalSelected.ShowTip = true;
                        SucursalSelected.EnabledTip = true;
                        try
                        {
                            SucursalSelected.Total = (decimal.Parse(SucursalSelected.Total, System.Globalization.NumberStyles.Currency) + costo).ToString("C");
                        }
                        catch
                        {
                            SucursalSelected.Total = (decimal.Parse(SucursalSelected.Total.Trim().Replace("$", ""), System.Globalization.NumberStyles.Currency) + costo).ToString("C");
                        }
                        SucursalSelected.costoVehiculo = 0;
                        Preferences.Set("costoEnvioTotal", SucursalSelected.costoEnvio.ToString());
                    }
                }
                // TapMap is set by SelectedAddress when a branch had a vehicle in state 2, and
                // here it overrides the 0 or 2 set above.
                if (TapMap)
                    SucursalSelected.costoVehiculo = 1;
                return true;
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(e.ToString(), nameof(ShoppingCarV2) + ".cs", nameof(SelectedVehiculos)));
                return false;
            }
            finally
            {
                // Runs even on failure; opcionVehiculo is still 0 if the id was not 3, 4 or 5.
                SucursalSelected.opcionSeleccionada = opcionVehiculo;
                var loader = PopupNavigation.Instance.PopupStack.OfType<Loader>().LastOrDefault();
                if (loader != null)
                    await PopupNavigation.Instance.RemovePageAsync(loader, false);
            }
        }
    }
}
