/*
 * A popup page that closes a taxi trip: it shows the trip's cost, distance, driver, plates and
 * time, then opens the rating popup. The constructor stores the service id and starts loading the
 * trip info without waiting for it. The continue button fetches the rating types and pushes a
 * RateTaxi popup with them and the stored id. Errors in either path are logged, not shown.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Velnobex.Clases;
using Velnobex.Controller;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EndTaxi : Rg.Plugins.Popup.Pages.PopupPage
    {
        private int IdTaxi;

        /// <summary>
        /// Set while the continue handler awaits, so taps that arrive in the meantime are ignored.
        /// </summary>
        bool ContinueAction; // Accion de click continuar

        public EndTaxi(int id_servicio)
        {
            InitializeComponent();

            IdTaxi = id_servicio;

            // PrintInfo is async void, so the page can appear before its labels are filled.
            PrintInfo(id_servicio);
        }

        private async void PrintInfo(int id_servicio)
        {
            try
            {

                var informacion = await InformacionController.GetTaxiInfo(id_servicio);

                if (informacion.IsSuccess() && informacion.Result.IsSuccess() && informacion.Result.Result != null)
                {
                    var data = informacion.Result.Result;
                    // Only the first record is read; an empty pago, repartidor or vehiculos list
                    // throws, and the catch logs it.
                    if (data.Count.Equals(0) == false)
                    {
                        // "C" formats the cost as currency in the current culture.
                        lblCostoViaje.Text = data[0].pago[0].costoEnvio.ToString("C");
                        // The value is divided by 1000, so 3000 shows as "3 kilometros".
                        lblDistancia.Text = string.Format("{0} kilometros", data[0].kmDestinoCliente / 1000);
                        lblNameTaxista.Text = data[0].repartidor[0].nombre;
                        lblPlacas.Text = data[0].vehiculos[0].placas;
                        lblTime.Text = string.Format("{0} minuto(s)", data[0].tiempoReal);

                    }
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "EndTaxi", "PrintInfo"));
            }
        }

        private async void btnContinuar_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (ContinueAction == false)
                {
                    ContinueAction = true;

                    // Obtener las calificaciones
                    var Calificaiones = new List<Models.Calificaciones.TipoCalificacionServicio>();
                    var response = await InformacionController.GetCalificacionesTaxi();
                    if (response.IsSuccess() && response.Result.IsSuccess())
                    {
                        Calificaiones = response.Result.Result;
                        var RateClienteRestaurante = new RateTaxi(Calificaiones, IdTaxi);
                        await PopupNavigation.Instance.PushAsync(RateClienteRestaurante);
                    }
                    // The flag is cleared even when the request fails, so the user can tap again.
                    ContinueAction = false;
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "EndTaxi", "btnContinuar_Clicked"));
                ContinueAction = false;
            }
        }
    }
}
