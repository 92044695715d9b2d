/*
 * Popup page where the user picks how to pay for a pet-care reservation and then moves on to the
 * reservation summary. The constructor hides every payment frame, shows the price, and starts
 * ValidarMetodosPago, which asks the payment-method service which methods are accepted, reveals
 * the matching frames, and sets NoData when neither card nor cash is offered. The tap handlers
 * store the choice in metodoPago and mark only the chosen option's icon. pagarAlFinalizarReserva
 * reads that choice, writes the payment fields onto the shared reservation object, and pushes the
 * summary page with the same animal and reservation.
 */
using FFImageLoading;
using LeoJHarris.FormsPlugin.Abstractions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using System.Web;
using Velnobex.Helpers;
using Velnobex.Models;
using static Velnobex.Models.Comisiones;
using Velnobex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Favors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayFavor : PopupPage
    {
        /// <summary>
        /// Payment-method service; Activo is set on it before the list is requested.
        /// </summary>
        MetodoPagoServicio MetodoPagoSkeleton = new MetodoPagoServicio();
        string cvv="";
        /// <summary>
        /// Holds a MetodoPago value, or 4 when the terminal frame is tapped; 0 means nothing has
        /// been chosen yet.
        /// </summary>
        int metodoPago = 0;
        /// <summary>
        /// Amounts are integer hundredths and are divided by 100.0 only for display.
        /// </summary>
        long total = 0;
        long totaAplicativo = 0;
        long totalCliente = 0;
        Animal animal = null;
        ReservationPets reservation = null;
        /// <summary>
        /// Set when the fetched list has neither card nor cash, or when the fetch throws; checked
        /// when the user tries to pay.
        /// </summary>
        bool NoData = false;
        public enum MetodoPago
        {
            None = 0,
            Tarjeta = 1,
            Efectivo = 2
        }
        /// <summary>
        /// Frames start hidden so that only the methods the service returns are shown.
        /// </summary>
        public PayFavor(Animal animal, long total, ReservationPets reservation)
        {
            InitializeComponent();
            FrameTarjeta.IsVisible = false;
            frameEfectivo.IsVisible = false;
            framePagarasCon.IsVisible = false;
            frameTerminal.IsVisible = false;
            frameCVV.IsVisible = false;
            this.total = total;
            totalPagar.Text = "$" + (total / 100.0).ToString("0.00");
            this.animal = animal;
            this.reservation = reservation;
            // Not awaited, so the constructor finishes first and the frames appear once the
            // response arrives.
            ValidarMetodosPago();
            titleProductos.Text = "Tu Favor para Cuidar a " + animal.name;
            // Replaces the text set above with the reservation price plus 20 hundredths, e.g.
            // precio_reservacion 15000 gives 15020 / 100.0 = "$150.20".
            totalPagar.Text = "$" + ((reservation.precio_reservacion+20)/ 100.0).ToString("0.00");
            totalProductos.Text = animal.cantidad + " días";

        }

        /// <summary>
        /// Maps id_metodo_pago 1 to card and 2 to cash; ids that appear more than once just set the
        /// same flag again, and other ids are ignored. If Lista is null, the foreach throws and the
        /// catch below runs.
        /// </summary>
        public async void ValidarMetodosPago() {
            bool validarAceptaTarjeta = false;
            bool validarAceptaEfectivo = false;
            bool validarAceptaTerminal = false;
            MetodoPagoSkeleton.Activo = true;
            try
            {
                var result = await MetodoPagoSkeleton.GetMetodosPagoAsync();
                
                foreach (var pago in result.Lista)
                {

                    if (pago.id_metodo_pago == 1)
                    {
                        validarAceptaTarjeta = true;
                    }
                    else if (pago.id_metodo_pago == 2)
                    {

                        validarAceptaEfectivo = true;
                    }
                }
                if (validarAceptaTarjeta)
                {
                    FrameTarjeta.IsVisible = true;
                    // The CVV entry and framePagarasCon belong to card payment, so they are shown
                    // together with the card frame.
                    frameCVV.IsVisible = true;
                    framePagarasCon.IsVisible = true;
                }

                if (validarAceptaEfectivo)
                {
                    frameEfectivo.IsVisible = true;
                }

                if (validarAceptaTerminal)
                {
                    frameTerminal.IsVisible = true;
                }

                if (validarAceptaTarjeta == false && validarAceptaEfectivo == false)
                {
                    NoData = true;
                }
                // Status toasts come after the frames are updated, so any methods that were
                // returned stay visible even when a warning is shown.
                if (result.Status == Status.NoInternet)
                {
                    MyAlerts.ToastSkia(Helpers.Settings.ApplicationTexts.Text_No_Internet, SkiaSharp.SKColor.Parse("#cc0000"), SkiaSharp.SKColor.Parse("#FFFFFF"), 3000);
                }
                else if (result.Status != Status.Success && result.Status != Status.NoInternet)
                {
                    MyAlerts.ToastSkia(Helpers.Settings.ApplicationTexts.Text_Error, SkiaSharp.SKColor.Parse("#cc0000"), SkiaSharp.SKColor.Parse("#FFFFFF"), 3000);
                }

                if (result.Exception != null)
                {
                    Console.WriteLine("Mensaje de Exception");
                    MyAlerts.ToastSkia(Helpers.Settings.ApplicationTexts.Text_Error, SkiaSharp.SKColor.Parse("#cc0000"), SkiaSharp.SKColor.Parse("#FFFFFF"), 3000);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Mensaje de Exception");
                Core.Helpers.MagicLog.Instance.NewLog("Catch MetodoPagoSkeleton.GetMetodosPagoAsync()", DeviceInfo.Model.ToString(), ex.ToString());
                MyAlerts.ToastSkia(Helpers.Settings.ApplicationTexts.Text_Error, SkiaSharp.SKColor.Parse("#cc0000"), SkiaSharp.SKColor.Parse("#FFFFFF"), 3000);
                FrameTarjeta.IsVisible = false;
                frameEfectivo.IsVisible = false;
                framePagarasCon.IsVisible = false;
                NoData = true;
            }
        }

        /// <summary>
        /// Neutral icon colors, reassigned when another option is selected.
        /// </summary>
        Color tarjetaIconColor = new Color(0.204);
        Color efectivoIconColor = new Color(0.204);
        Color terminalIconColor = new Color(0.204);

        /// <summary>
        /// Selecting card marks its icon, shows the CVV entry and resets the cash and terminal
        /// icons, so only one option looks selected at a time.
        /// </summary>
        private async void FrameTarjeta_Tapped(object sender, EventArgs e)
        {
            metodoPago = (int)MetodoPago.Tarjeta;
            iconSuccessTarjeta.TextColor = Color.FromHex("#39DA27");
            iconSuccessTarjeta.Text = "check_circle";
            frameCVV.IsVisible = true;

            iconSuccessEfectivo.Text = "check_circle_outline";
            efectivoIconColor = new Color(0.204);
            iconSuccessEfectivo.TextColor = efectivoIconColor;

            iconSuccessTerminal.Text = "check_circle_outline";
            terminalIconColor = new Color(0.204);
            iconSuccessTerminal.TextColor = terminalIconColor;
        }
        private async void FrameEfectivo_Tapped(object sender, EventArgs e)
        {
            metodoPago = (int)MetodoPago.Efectivo;
            iconSuccessEfectivo.TextColor = Color.FromHex("#39DA27");
            iconSuccessEfectivo.Text = "check_circle";

            frameCVV.IsVisible = false;

            iconSuccessTarjeta.Text = "check_circle_outline";
            tarjetaIconColor = new Color(0.204);
            iconSuccessTarjeta.TextColor = tarjetaIconColor;
            
            iconSuccessTerminal.Text = "check_circle_outline";
            terminalIconColor = new Color(0.204);
            iconSuccessTerminal.TextColor = terminalIconColor;
        }
        /// <summary>
        /// Terminal uses the raw value 4 rather than a MetodoPago member; pagarAlFinalizarReserva
        /// checks for the same literal.
        /// </summary>
        private async void frameTerminal_Tapped(object sender, EventArgs e)
        {
            metodoPago = 4;
            iconSuccessTerminal.TextColor = Color.FromHex("#39DA27");
            iconSuccessTerminal.Text = "check_circle";

            frameCVV.IsVisible = false;

            iconSuccessEfectivo.Text = "check_circle_outline";
            efectivoIconColor = new Color(0.204);
            iconSuccessEfectivo.TextColor = efectivoIconColor;

            iconSuccessTarjeta.Text = "check_circle_outline";
            tarjetaIconColor = new Color(0.204);
            iconSuccessTarjeta.TextColor = tarjetaIconColor;
        }

        private async void pagarAlFinalizarReserva(object sender, EventArgs e)
        {

            // Shows a toast here, and the checks below still run.
            if(NoData == true)
            {
                MyAlerts.Toast("No hay ningún método de pago disponible. Favor de comunicarse a soporte.", SkiaSharp.SKColor.Parse("#cc0000"), true);
            }

            if (metodoPago == (int)MetodoPago.None)
            {
                MyAlerts.Toast(Helpers.Settings.ApplicationTexts.Text_Please_Select_A_Pay_Method, SkiaSharp.SKColor.Parse("#cc0000"), true);
            }
            else
            {
                // Cash and terminal both set efectivoPay and differ only in id_metodo_pago;
                // neither needs a CVV.
                if (metodoPago == (int)MetodoPago.Efectivo)
                {
                    reservation.id_metodo_pago = (int)Mercado_pago.pago_efectivo;
                    reservation.tarjetaPay = false;
                    reservation.efectivoPay = true;
                    reservation.entregado = false;
                    StartReservation();
                }else if (metodoPago == (int)4)
                {
                    reservation.id_metodo_pago = (int)Mercado_pago.pago_Terminal;
                    reservation.tarjetaPay = false;
                    reservation.efectivoPay = true;
                    reservation.entregado = false;
                    StartReservation();
                }
                else
                {
                    if (entryCvv.Text == null || entryCvv.Text == "")
                        MyAlerts.AlertError(Helpers.Settings.ApplicationTexts.Text_Insert_Cvv);
                    else
                    {
                        cvv = entryCvv.Text;

                        // Stores the CVV on the reservation, which the summary page receives.
                        reservation.id_metodo_pago = (int)Mercado_pago.pago_terjeta;
                        reservation.cvv = cvv;
                        reservation.tarjetaPay = true;
                        reservation.efectivoPay = false;
                        reservation.entregado = false;
                        StartReservation();
                    }
                }
            }
        }

        /// <summary>
        /// The returned navigation Task is discarded, so this method returns before the push
        /// completes.
        /// </summary>
        private async void StartReservation()
        {

            _ = Navigation.PushAsync(new Reservacion.ResumenReservacion(animal, reservation));
            
        }

        /// <summary>
        /// Hides both panels for one second, then shows only the main content again; NoInternet
        /// stays hidden at the end.
        /// </summary>
        private async void on_try_again(System.Object sender, System.EventArgs e)
        {
            ContentMain.IsVisible = false;
            ContentMain.IsEnabled = false;
            NoInternet.IsVisible = false;
            NoInternet.IsEnabled = false;

            await Task.Delay(1000);

            ContentMain.IsVisible = true;
            ContentMain.IsEnabled = true;
            NoInternet.IsVisible = false;
            NoInternet.IsEnabled = false;
        }
        public async void onVideoTapped(object sender, EventArgs e)
        {

            // Null or empty URL skips straight to the no-video toast.
            if (Helpers.Settings.ApplicationTexts.Text_Video_Url != null && Helpers.Settings.ApplicationTexts.Text_Video_Url != "")
            {
                // An invalid URL makes the Uri constructor throw, and launch failures land here
                // too; both log and show the same toast as a missing URL.
                try
                {
                    Uri uri = new Uri(Helpers.Settings.ApplicationTexts.Text_Video_Url);
                    await Launcher.OpenAsync(uri);
                }
                catch (Exception ex)
                {
                    MyAlerts.ToastSkia(Helpers.Settings.ApplicationTexts.Text_No_Video_Url, SkiaSharp.SKColor.Parse("#cc0000"), SkiaSharp.SKColor.Parse("#FFFFFF"), 4000);
                    Core.Helpers.MagicLog.Instance.NewLog("Catch onVideoTapped()", DeviceInfo.Model.ToString(), ex.ToString());
                }
            }
            else
            {
                MyAlerts.ToastSkia(Helpers.Settings.ApplicationTexts.Text_No_Video_Url, SkiaSharp.SKColor.Parse("#cc0000"), SkiaSharp.SKColor.Parse("#FFFFFF"), 4000);
            }
        }
    }
}
