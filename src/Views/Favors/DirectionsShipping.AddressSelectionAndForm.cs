/*
 * Handles the address and person part of a shipping popup, and fills the shared
 * EnvioClienteRegistro. When an address comes from the directions popup, a "Ubicación Actual"
 * entry is first checked against the server's coverage zones. The address is then copied in as the
 * origin or the destination, chosen by SaveOrigin. OnAppearing starts loading the zone polygons in
 * the background and hooks the network listener. The back button and an iOS right swipe both route
 * to Back. Entry focus toggles the keyboard offset, and the owner checkbox fills the person fields
 * and stores the owner as provider or receiver.
 */
using System;
using System.Collections.Generic;
using Velnobex.Models;
using Rg.Plugins.Popup.Services;
using Velnobex.Controller;
using Velnobex.Views.Popups;
using Plugin.Geolocator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using System.Threading.Tasks;
using Velnobex.Clases;
using Acr.UserDialogs;

namespace Velnobex.Views.Favors
{
    public partial class DirectionsShipping : Controls.PopUpRender
    {
        /// <summary>
        /// Writes lblDireccion and referenciasDirection and stores a DireccionRegistro in
        /// EnvioClienteRegistro, as DireccionOrigen when SaveOrigin is true and as DireccionDestino
        /// otherwise. Any exception is caught and discarded, so the screen and the registration
        /// keep their earlier values.
        /// </summary>
        private async void PopUpDirections_DirectionSelectedEvent(DireccionCliente direccionCliente)
        {
            try
            {
                // Cleared before any branch, so it is reset even when the coverage check below
                // returns early.
                DirectionsAction = false;

                // Only the current-location entry goes through the coverage check, and the name
                // comparison is exact and case-sensitive. Saved addresses are stored without any
                // check.
                if (direccionCliente.nombre.Equals("Ubicación Actual"))
                {
                    // Outside coverage, an error alert is shown and the method returns before any
                    // label or registration field is touched.
                    if (!await PointIsInside(ZonasUrbanas, (double)direccionCliente.latitud, (double)direccionCliente.longitud))
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento no tenemos cobertura en tu zona.", Popups.Type.Error, false));
                        return;
                    }

                    lblDireccion.Text = direccionCliente.nombre;
                    // A current-location entry shows no reference text, so the field is emptied.
                    referenciasDirection.Text = "";

                    if (SaveOrigin)
                    {
                        // pais is set to "México" in every branch, whatever the input address
                        // holds.
                        EnvioClienteRegistro.DireccionOrigen = new DireccionRegistro()
                        {
                            calle = direccionCliente.calle,
                            ciudad = direccionCliente.ciudad,
                            codigoPostal = direccionCliente.codigoPostal,
                            CP = direccionCliente.CP,
                            colonia = direccionCliente.colonia,
                            estado = direccionCliente.estado,
                            id_direccion = direccionCliente.ID,
                            latitud = direccionCliente.latitud,
                            longitud = direccionCliente.longitud,
                            numeroExterior = direccionCliente.numeroExterior,
                            numeroInterior = direccionCliente.numeroInterior,
                            pais = "México",
                            referencia = direccionCliente.referencia,
                            nombreDireccion = direccionCliente.nombre,
                            idZona = direccionCliente.id_zona_urbana
                        };
                    }
                    else
                    {
                        EnvioClienteRegistro.DireccionDestino = new DireccionRegistro()
                        {
                            calle = direccionCliente.calle,
                            ciudad = direccionCliente.ciudad,
                            codigoPostal = direccionCliente.codigoPostal,
                            CP = direccionCliente.CP,
                            colonia = direccionCliente.colonia,
                            estado = direccionCliente.estado,
                            id_direccion = direccionCliente.ID,
                            latitud = direccionCliente.latitud,
                            longitud = direccionCliente.longitud,
                            numeroExterior = direccionCliente.numeroExterior,
                            numeroInterior = direccionCliente.numeroInterior,
                            pais = "México",
                            referencia = direccionCliente.referencia,
                            nombreDireccion = direccionCliente.nombre,
                            idZona = direccionCliente.id_zona_urbana
                        };
                    }

                    return;
                }
                else
                {
                    lblDireccion.Text = direccionCliente.nombre;
                    referenciasDirection.Text = "";

                    if (SaveOrigin)
                    {
                        EnvioClienteRegistro.DireccionOrigen = new DireccionRegistro()
                        {
                            calle = direccionCliente.calle,
                            ciudad = direccionCliente.ciudad,
                            codigoPostal = direccionCliente.codigoPostal,
                            CP = direccionCliente.CP,
                            colonia = direccionCliente.colonia,
                            estado = direccionCliente.estado,
                            id_direccion = direccionCliente.ID,
                            latitud = direccionCliente.latitud,
                            longitud = direccionCliente.longitud,
                            numeroExterior = direccionCliente.numeroExterior,
                            numeroInterior = direccionCliente.numeroInterior,
                            pais = "México",
                            referencia = direccionCliente.referencia,
                            nombreDireccion = direccionCliente.nombre,
                            idZona = direccionCliente.id_zona_urbana
                        };
                    }
                    else
                    {
                        // For a saved address used as destination, null strings become empty
                        // strings and a null id_zona_urbana becomes 0; the other three branches
                        // copy these fields as they are.
                        EnvioClienteRegistro.DireccionDestino = new DireccionRegistro()
                        {
                            calle = direccionCliente.calle ?? string.Empty,
                            ciudad = direccionCliente.ciudad ?? string.Empty,
                            codigoPostal = direccionCliente.codigoPostal,
                            CP = direccionCliente.CP,
                            colonia = direccionCliente.colonia ?? string.Empty,
                            estado = direccionCliente.estado ?? string.Empty,
                            id_direccion = direccionCliente.ID,
                            latitud = direccionCliente.latitud,
                            longitud = direccionCliente.longitud,
                            numeroExterior = direccionCliente.numeroExterior,
                            numeroInterior = direccionCliente.numeroInterior,
                            pais = "México",
                            referencia = direccionCliente.referencia,
                            nombreDireccion = direccionCliente.nombre,
                            idZona = direccionCliente.id_zona_urbana ?? 0
                        };
                    }

                    // Replaces the empty reference set above with the address's own referencia,
                    // for both origin and destination.
                    referenciasDirection.Text = direccionCliente.referencia;

                    return;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Gets its answer from the server through ValidateCoordinatesZone. It returns true only
        /// when the call succeeds and the returned zone result has a value. A failed call shows a
        /// retry alert and returns false, and an exception also ends in false.
        /// </summary>
        private async Task<bool> PointIsInside(List<ZonaUrbana> zonasUrbanas, double lat, double lng)
        {
            try
            {
                // The double coordinates are converted to decimal for the controller call.
                var response = await InformacionController.ValidateCoordinatesZone(Convert.ToDecimal(lat), Convert.ToDecimal(lng));

                if (response.IsSuccess())
                {
                    // The zone result is nullable: a null value means the point lies in no covered
                    // zone, which gives false.
                    return response.Result.Result.HasValue;
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema al validar tu dirección, reintenta más tarde", Popups.Type.Error, false));
                    return false;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        protected override void OnAppearing()
        {
            // ContinueAction is reset every time the popup is shown.
            ContinueAction = false;

            // The polygon request is not awaited, so the popup can be used before ZonasUrbanas is
            // refreshed. The list is replaced only when both the outer and inner responses
            // succeed, and a null list becomes an empty one.
            Task.Run(async () =>
            {
                var response = await InformacionController.GetPoligonos();

                if (response.IsSuccess())
                {
                    if (response.Result.IsSuccess())
                    {
                        ZonasUrbanas = response.Result.Result ?? new List<ZonaUrbana>() { };
                    }
                }
            });

            // Removing the handler before adding it keeps a single subscription even when
            // OnAppearing runs several times.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;

            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Back(null) runs first; the value returned is the negation of the base handler's
            // result.
            Back(null);
            return !base.OnBackButtonPressed();
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // Only a right swipe on iOS triggers Back; swipes on other platforms are ignored.
            if (e.Direction == SwipeDirection.Right && Device.RuntimePlatform == Device.iOS)
            {
                Back(null);
            }
        }

        /// <summary>
        /// Sets HasKeyboardOffset to the value of action: true gives true and false gives false.
        /// </summary>
        private void RefreshKeyboardView(bool action)
        {
            if (action)
            {
                HasKeyboardOffset = true;
                return;
            }

            HasKeyboardOffset = false;
        }

        /// <summary>
        /// Focusing an entry turns on the keyboard offset, and Entry_Unfocused below turns it off.
        /// </summary>
        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            HasKeyboardOffset = true;
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            HasKeyboardOffset = false;
        }

        /// <summary>
        /// Checking the box unchecks the other two options, dims the frames, fills a fixed name and
        /// disables both entries. It then stores the owner as ClienteProporciona when SaveOrigin is
        /// true, else as ClienteRecibe. Unchecking only dims the name frame and clears the name;
        /// the entries stay disabled and the stored person is kept.
        /// </summary>
        private void checkPropietario_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                if (e.Value)
                {
                    checkAlguien.IsChecked = false;
                    checkYo.IsChecked = false;
                    frameDetailsPerson.Opacity = 0.5;
                    frameName.Opacity = 0.7;
                    entryNamePerson.Text = "Propietario del negocio";
                    entryTipoPerson.Text = "";
                    entryNamePerson.IsEnabled = false;
                    entryTipoPerson.IsEnabled = false;

                    if (SaveOrigin)
                    {
                        // The owner is recorded with id_tipo_persona 3 and a null parentesco, the
                        // same values for provider and receiver.
                        EnvioClienteRegistro.ClienteProporciona = new ServicioClienteRegistro()
                        {
                            id_tipo_persona = 3,
                            nombre = "Propietario del negocio",
                            parentesco = null
                        };
                    }
                    else
                    {
                        EnvioClienteRegistro.ClienteRecibe = new ServicioClienteRegistro()
                        {
                            id_tipo_persona = 3,
                            nombre = "Propietario del negocio",
                            parentesco = null
                        };
                    }

                    return;
                }

                frameName.Opacity = 0.5;
                entryNamePerson.Text = "";
            }
            catch (Exception ex)
            {
                // The error message is logged together with the device info, file name and method
                // name.
                CoreController.SendLogError(Clases.Methods.GetInfoDevice(ex.Message, "DirectionsShipping.xaml.cs", "checkPropietario_CheckedChanged"));
            }
        }

        private void direccionesPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
    }
}
