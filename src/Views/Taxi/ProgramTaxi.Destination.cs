/*
 * Handles the destination side of a taxi-scheduling popup page: it copies a chosen saved address
 * into the pending service registration, asks the server whether coordinates lie in a served zone,
 * and attaches the network listener when the page appears.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Xamarin.Forms;

namespace Velnobex.Views.Taxi
{
    public partial class ProgramTaxi : Rg.Plugins.Popup.Pages.PopupPage
    {
        private async void PopUpDirections_DirectionSelectedEventDestiny(DireccionCliente direccionCliente)
        {
            OpenDirectionsAction = false;
            lblDirectionDestiny.Text = direccionCliente.nombre;
            referenciasDestiny.Text = "";
            // Copies the chosen address field by field into the registration's destination, with
            // the country always set to "México" rather than taken from the address.
            TaxiServicioClienteRegistro.DireccionDestino = new DireccionFavorRegistro
            {
                calle = direccionCliente.calle,
                ciudad = direccionCliente.ciudad,
                codigoPostal = direccionCliente.codigoPostal,
                CP = direccionCliente.CP,
                colonia = direccionCliente.colonia,
                estado = direccionCliente.estado,
                latitud = direccionCliente.latitud,
                longitud = direccionCliente.longitud,
                numeroExterior = direccionCliente.numeroExterior,
                numeroInterior = direccionCliente.numeroInterior,
                referencia = direccionCliente.referencia,
                id_direccion = direccionCliente.ID,
                pais = "México"
            };
        }
				private async Task<bool> PointIsInside(List<ZonaUrbana> zonasUrbanas, double lat, double lng)
        {
            try
            {
                // Coordinates are converted to decimal for the server call. An exception, such as
                // a network failure, is caught below and returns false without showing the alert.
                Transaction<Transaction<int?>> transaction = await InformacionController.ValidateCoordinatesZone(Convert.ToDecimal(lat), Convert.ToDecimal(lng));
                // The point counts as inside only when the call succeeds and its inner result is
                // not null.
                if (transaction.IsSuccess())
                    return transaction.Result.Result != null;
                await PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog("Ocurrió un problema al validar tu dirección, reintenta más tarde", Popups.Type.Error, false), true);
                return false;
            }
            catch (Exception)
            {
            }
            return false;
        }
					
    protected override void OnAppearing()
            {
                base.OnAppearing();
                // Removing before adding keeps a single subscription, so repeated appearances
                // don't make the handler fire several times per event.
                NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
                NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
            }
    }
}
