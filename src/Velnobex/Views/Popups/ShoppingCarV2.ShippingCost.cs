/*
 * Works out delivery costs for one branch in the cart and updates each vehicle option from the
 * server's answer. When isMap is false, the client's saved address must be in the same urban zone
 * as the branch. Otherwise the branch's vehicles are greyed and disabled, an alert is shown and
 * the method returns before the loader appears. It then reverse-geocodes the branch's coordinates
 * for its country code, sends the distance request and writes time, cost, opacity and validity
 * into each vehicle. Finally it calls UpdateCostos, UpdateCostosPedido and SetCostosVehiculo in
 * that order.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using static Velnobex.Models.EntregaHelper;
using Velnobex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    public partial class ShoppingCarV2 : Controls.PopUpRender
    {
        public async Task CalcularCostoEnvio(DireccionCliente address, ShoppingCarViewModelV1_1.SucursalInfo sucursalSelected, int selectedIndex, bool isMap = false)
        {
            var loader = Methods.Loader();
            try
            {
                // The zone comparison uses the stored copy of the address in
                // AppEnvironment.LogInCliente, matched by the address ID. It runs only when the
                // address did not come from the map.
                if (!isMap)
                {
                    var direccionSelectect = AppEnvironment.LogInCliente.DireccionesCliente.Find(x => x.id_direccion == address.ID);
                    if (sucursalSelected.id_zona_urbana != direccionSelectect.id_zona_urbana)
                    {
                        var sucursal = Sucursals.Find(x => x.IdSucursal == sucursalSelected.IdSucursal);
                        // Setting -1 clears the vehicle selection for this branch while all its
                        // options are greyed out.
                        sucursal.idVehiculoSelected = -1;
                        var vehiculosList = VehiculosList.Where(x => x.IdSucursal == sucursal.IdSucursal).ToList();
                        foreach (var item in vehiculosList)
                        {
                            item.TextColorCostoVehiculo = (Color)Application.Current.Resources["GrayVelnobex"];
                            item.TextColorTiempoVehiculo = (Color)Application.Current.Resources["GrayVelnobex"];
                            item.BackGroundFrameVehiculo = Color.White;
                            item.BorderColorFrameVehiculo = (Color)Application.Current.Resources["GrayVelnobex"];
                            item.EnvioIsValid = false;
                            item.EnabledVehiculo = false;
                            if (sucursal.idVehiculoSelected == -1)
                            {
                                sucursal.idVehiculoSelected = -1;
                            }
                        }
                        _ = PopupNavigation.Instance.PushAsync(new AlertDialog("La ubicación seleccionada no pertenece a la zona de cobertura de la sucursal.", Type.Error, false));
                        return;
                    }
                }
                // The loader is pushed only after the zone check passes. It is removed at the very
                // end, both after a normal finish and after a caught exception.
                await PopupNavigation.Instance.PushAsync(loader);
                var vehicleCostList = VehiculosList.Where(x => x.IdSucursal == sucursalSelected.IdSucursal).ToList();
                foreach (var item in vehicleCostList)
                {
                    item.TextColorCostoVehiculo = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                    item.TextColorTiempoVehiculo = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                    item.BackGroundFrameVehiculo = Color.White;
                    item.BorderColorFrameVehiculo = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                    if (sucursalSelected.idVehiculoSelected == -1)
                    {
                        sucursalSelected.idVehiculoSelected = -1;
                    }
                }
                // Only the country code of the first placemark is used. It is sent next to the
                // client's country code.
                var placemarks = await Geocoding.GetPlacemarksAsync(new Location((double)sucursalSelected.latitud, (double)sucursalSelected.longitud));
                var entregaDistancia = new EntregaDistancia()
                {
                    clienteLatitud = address.latitud,
                    clienteLongitud = address.longitud,
                    id_sucursal = sucursalSelected.IdSucursal,
                    MontoPedido = (decimal)sucursalSelected.CarritoDetalles.Sum(x => x.importe),
                    sucursalLatitud = sucursalSelected.latitud,
                    sucursalLongitud = sucursalSelected.longitud,
                    TipoVehiculo = 0,
                    codigoPaisCliente = address.codigoPais,
                    codigoPaisSucursal = placemarks.FirstOrDefault().CountryCode,
                };
                sucursalSelected.direccionCliente = address;
                var getCosto = await InformacionController.GetCostoEnvio2(entregaDistancia);
                if (getCosto.IsSuccess())
                {
                    foreach (var item in getCosto.Result)
                    {
                        if (item.valido == false)
                        {
                            var vehiculos = sucursalSelected.VehiculosDeEntrega.Find(x => x.idVehiculo == item.id_tipo_vehiculo);
                            if (vehiculos != null)
                            {
                                vehiculos.EnabledVehiculo = false;
                                vehiculos.OpacityVehiculo = (decimal).5;
                                vehiculos.EnvioIsValid = item.valido;
                            }
                            // When the first result is invalid, the coverage alert is shown and
                            // every vehicle of the branch is disabled at opacity 0.5, not only the
                            // one that was rejected.
                            if (getCosto.Result[0].valido == false)
                            {
                                _ = PopupNavigation.Instance.PushAsync(new AlertDialog("La ubicación seleccionada no pertenece a la zona de cobertura de la sucursal.", Type.Error, false));
                                foreach (var item2 in sucursalSelected.VehiculosDeEntrega)
                                {
                                    item2.EnvioIsValid = false;
                                    item2.EnabledVehiculo = false;
                                    item2.OpacityVehiculo = (decimal).5;
                                }
                            }
                            continue;
                        }
                        sucursalSelected.CostoEnvioValido = true;
                        sucursalSelected.SelectedIndexPicker = selectedIndex;
                        var vehiculo = sucursalSelected.VehiculosDeEntrega.Find(x => x.idVehiculo == item.id_tipo_vehiculo);
                        // The time shown is the rounded-up ETA plus the branch's preparation
                        // minutes. For example, an eta of 12.3 and 15 preparation minutes give 13
                        // + 15, shown as "28min".
                        vehiculo.Tiempo = string.Format("{0}min", Math.Ceiling(item.eta) + (decimal)sucursalSelected.TiemposPreparacion.minutes);
                        vehiculo.EnabledVehiculo = item.isEnabled;
                        // Full opacity requires the server to enable the vehicle and the vehicle
                        // to be available. Any other case shows it at 0.3.
                        vehiculo.OpacityVehiculo = item.isEnabled && vehiculo.disponible ? decimal.One : new decimal(0.3);
                        vehiculo.eta = item.eta;
                        vehiculo.distanciaCliente = item.distanciaEnvio;
                        // The cast to int drops the cents before a literal ".00" is added. For
                        // example, a costoEnvio of 45.7 is shown as "$45.00".
                        vehiculo.CostoInterfaz = string.Format("${0}.00", (int)item.costoEnvio);
                        vehiculo.EnvioIsValid = item.valido;
                    }
                    // These three calls run only after every vehicle has been updated from the
                    // server's results.
                    UpdateCostos(sucursalSelected, getCosto.Result);
                    UpdateCostosPedido(sucursalSelected);
                    SetCostosVehiculo();
                }
                else
                {
                    sucursalSelected.CostoEnvioValido = false;
                    _ = PopupNavigation.Instance.PushAsync(new AlertDialog("No se pudo calcular el costo de envio.", Type.Error, false));
                    // A failed cost request marks the branch's cost as invalid and resets its
                    // picker index to -1.
                    sucursalSelected.SelectedIndexPicker = -1;
                }
            }
            catch (Exception ew)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ew.Message, "ShoppingCarV2.xaml.cs", "CalcularCostoEnvio"));
            }
            _ = PopupNavigation.Instance.RemovePageAsync(loader);
        }
    }
}
