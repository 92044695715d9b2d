/*
 * Shows a popup that summarizes a scheduled taxi trip (date, origin, destination, distance, time
 * and fare) and lets the user pick a payment method before sending the request. The constructor
 * fills the labels from the given registration object and starts an asynchronous fare request.
 * That request fills the cost labels, copies the costs into the registration's Pago and sets
 * CostoEnvioValido. The payment handlers record the choice in TypePago, and the continue button
 * checks both before opening a countdown popup, whose Enviar outcome sends the trip through
 * CoreController.SendTaxiProgrammed. Boolean flags block repeated taps while a popup is open, and
 * each popup's Disappearing event or a failure path clears them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.ViewModels.Taxi;
using Velnobex.Views.Favors;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Type = Velnobex.Views.Popups.Type;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramResumeTaxi : Rg.Plugins.Popup.Pages.PopupPage
    {
        private ICommand backCommand;
        private ICommand cardCommand;
        private ICommand pagaConCommand;
        private ICommand shakeCommand;

        /// <summary>
        /// Like the other command properties below, the setter returns early when the same instance
        /// is assigned again, so OnPropertyChanged fires only on a real change and bindings are not
        /// refreshed needlessly.
        /// </summary>
        public ICommand BackCommand
        {
            get => backCommand; set
            {
                if (Equals(backCommand, value))
                {
                    return;
                }

                backCommand = value;
                OnPropertyChanged("BackCommand");
            }
        }

        public ICommand CardCommand
        {
            get => cardCommand; set
            {
                if (Equals(cardCommand, value))
                {
                    return;
                }

                cardCommand = value;
                OnPropertyChanged("CardCommand");
            }
        }

        public ICommand PagaConCommand
        {
            get => pagaConCommand; set
            {
                if (Equals(pagaConCommand, value))
                {
                    return;
                }

                pagaConCommand = value;
                OnPropertyChanged("PagaConCommand");
            }
        }

        public ICommand ShakeCommand
        {
            get => shakeCommand; set
            {
                if (Equals(shakeCommand, value))
                {
                    return;
                }

                shakeCommand = value;
                OnPropertyChanged("ShakeCommand");
            }
        }

        /// <summary>
        /// The boolean flags guard re-entry: a handler sets its flag before opening a popup and
        /// ignores taps until the flag is cleared again.
        /// </summary>
        private bool PagaConAction = false;
        private bool openCards = false;
        private bool BackAction = false;
        private bool ConfirmAction = false;
        private bool CancelAction = false;
        private bool GoToHomeAction = false;
        /// <summary>
        /// Stays false until GetCostosTaxi gets a successful response with a non-null result, and
        /// btnContinuar_Clicked refuses to continue while it is false.
        /// </summary>
        private bool CostoEnvioValido = false;
        /// <summary>
        /// Whole-currency total from the fare response, passed to the cash popup so it can work
        /// with the amount to pay.
        /// </summary>
        private int TotalPagar = 0;
        private int numeroPagaCon;
        /// <summary>
        /// Holds the int value of a TipoPago member and starts at Selecciona, which
        /// btnContinuar_Clicked treats as "nothing chosen yet".
        /// </summary>
        private int TypePago = (int)TipoPago.Selecciona;
        private DateTime FechaSelected;
        private NetworkService NetworkService;
        private ResumeTaxiViewModel _ViewModel;
        private TaxiServicioClienteRegistroProgram TaxiServicioClienteRegistro;

        /// <summary>
        /// tripKm and tripTime are divided by 1000 and 60 for display, so the code treats them as
        /// meters and seconds.
        /// </summary>
        public ProgramResumeTaxi(TaxiServicioClienteRegistroProgram taxiServicioClienteRegistro, DateTime fechaSelected,int tripKm,int tripTime)
        {
            InitializeComponent();
            TaxiServicioClienteRegistro = taxiServicioClienteRegistro;
            FechaSelected = fechaSelected;
            // The same view model instance is kept in _ViewModel so RefreshCard and CardTapped can
            // read and update the card state that the XAML binds to.
            BindingContext = _ViewModel = new ResumeTaxiViewModel();
            BackCommand = new Command(Back);
            CardCommand = new Command(CardTapped);
            PagaConCommand = new Command(PagaCon);
            // Example: a date on a Monday, 5 August at 14:30 gives "Monday, 05 August a las" plus
            // the culture's short time; day and month names follow the current culture.
            lblFecha.Text = $"{fechaSelected.Date:dddd, dd MMMM} a las {fechaSelected.ToShortTimeString()}";
            lblOrigen.Text = TaxiServicioClienteRegistro.DireccionOrigen.calle + " " + TaxiServicioClienteRegistro.DireccionOrigen.numeroExterior + " " + TaxiServicioClienteRegistro.DireccionOrigen.colonia;
            lblDestino.Text = TaxiServicioClienteRegistro.DireccionDestino.calle + " " + TaxiServicioClienteRegistro.DireccionDestino.numeroExterior + " " + TaxiServicioClienteRegistro.DireccionDestino.colonia;
            // Integer division drops the remainder, so 2500 shows as "2 kilometros" and values
            // under 1000 show as 0; tripTime / 60 likewise turns 150 into "2 minutos".
            lblDistancia.Text = $"{tripKm / 1000} kilometros";
            lblTiempo.Text = $"{tripTime / 60} minutos";
            NetworkService = NetworkService.Instance;
            // Subscribed here as well as in OnAppearing, so the page reacts to network changes
            // from the moment it is built.
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
            // Not awaited, because it is async void: the constructor returns at once, and the cost
            // labels and CostoEnvioValido are filled later when the response arrives.
            GetCostosTaxi(tripKm);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing before adding keeps exactly one subscription. The constructor has already
            // added the handler, and a second += would make it run twice per event.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Unsubscribing while the page is hidden stops the singleton service from calling into
            // this page.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
        }

        /// <summary>
        /// Swaps the main content for the no-internet view whenever NetworkStatus is anything other
        /// than NetworkAccess.Internet, including limited or local-only access.
        /// </summary>
        private void NetworkService_NetworkListenerEvent()
        {
            if (NetworkService.NetworkStatus != NetworkAccess.Internet)
            {
                ContentMain.IsVisible = false;
                NoInternet.IsVisible = true;
            }
            else
            {
                ContentMain.IsVisible = true;
                NoInternet.IsVisible = false;
            }
        }

        /// <summary>
        /// Opens the cash-amount popup with the last chosen amount and the total, then stores the
        /// amount the user picks.
        /// </summary>
        private async void PagaCon(object obj)
        {
            try
            {
                if (!PagaConAction)
                {
                    PagaConAction = true;
                    PopUpAddEfectivo popUpEfectivo = new PopUpAddEfectivo(numeroPagaCon, TotalPagar);
                    await PopupNavigation.Instance.PushAsync(popUpEfectivo, true);
                    // Handlers are attached after the push completes. Disappearing clears
                    // PagaConAction if the user closes the popup without choosing an amount.
                    popUpEfectivo.Disappearing += PopUpEfectivo_Disappearing;
                    // The result handler receives the display text and numeric value. It closes
                    // the popup, shows the text and keeps the number so the next PagaCon call
                    // opens with it.
                    popUpEfectivo.efectivoResult += async (montoSelected, montoSelectedNum) =>
                    {
                        await PopupNavigation.Instance.RemovePageAsync(popUpEfectivo, true);
                        pagarasCon.Text = montoSelected;
                        numeroPagaCon = montoSelectedNum;
                        PagaConAction = false;
                    };
                }
            }
            catch (Exception ex)
            {
                PagaConAction = false;
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PayFavor.xaml.cs", nameof(PagaCon)));
            }
        }

        private void PopUpEfectivo_Disappearing(object sender, EventArgs e)
        {
            PagaConAction = false;
        }

        /// <summary>
        /// Cash selection: highlights only the cash frame and its check icon, shows the "pay with"
        /// amount frame, and hides the CVV frame.
        /// </summary>
        private void Efectivo_Tapped(object sender, EventArgs e)
        {
            try
            {
                frameEfectivo.BackgroundColor = Color.FromHex("#E3E8F0");
                FrameTarjeta.BackgroundColor = Color.White;
                frameTerminal.BackgroundColor = Color.White;
                iconSuccessEfectivo.IsVisible = true;
                iconSuccessTarjeta.IsVisible = false;
                iconSuccessTerminal.IsVisible = false;
                framePagarasCon.IsVisible = true;
                frameCVV.IsVisible = false;
                TypePago = (int)TipoPago.Efectivo;
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PayFavor.xaml.cs", "Efectivo_Tapped"));
            }
        }

        /// <summary>
        /// Terminal selection: highlights only the terminal frame, and hides both the cash-amount
        /// and CVV frames because neither applies.
        /// </summary>
        private void Terminal_Tapped(object sender, EventArgs e)
        {
            try
            {
                frameTerminal.BackgroundColor = Color.FromHex("#E3E8F0");
                frameEfectivo.BackgroundColor = Color.White;
                FrameTarjeta.BackgroundColor = Color.White;
                iconSuccessEfectivo.IsVisible = false;
                iconSuccessTarjeta.IsVisible = false;
                iconSuccessTerminal.IsVisible = true;
                framePagarasCon.IsVisible = false;
                frameCVV.IsVisible = false;
                TypePago = (int)TipoPago.Terminal;
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PayFavor.xaml.cs", "Terminal_Tapped"));
            }
        }

        /// <summary>
        /// Bound through CardCommand. With no stored card it opens the payment-methods popup
        /// instead of selecting the card option, so TypePago stays as it was.
        /// </summary>
        private void CardTapped(object obj)
        {
            if (_ViewModel.CardDB == null)
            {
                OpenPaymentMethods(null);
            }
            else
            {
                FrameTarjeta.BackgroundColor = Color.FromHex("#E3E8F0");
                frameEfectivo.BackgroundColor = Color.White;
                frameTerminal.BackgroundColor = Color.White;
                iconSuccessEfectivo.IsVisible = false;
                iconSuccessTarjeta.IsVisible = true;
                iconSuccessTerminal.IsVisible = false;
                framePagarasCon.IsVisible = false;
                frameCVV.IsVisible = true;
                TypePago = (int)TipoPago.Tarjeta;
            }
        }

        /// <summary>
        /// openCards is cleared once the push has finished, not when the popup closes. It only
        /// blocks taps during the push animation.
        /// </summary>
        private async void OpenPaymentMethods(object obj)
        {
            if (!openCards)
            {
                openCards = true;
                PaymentMethods popUpPaymentMethods = new PaymentMethods();
                // Reloads the favorite card whenever the payment-methods popup closes, so a card
                // added there appears on this page.
                popUpPaymentMethods.Disappearing += (o, e) =>
                {
                    RefreshCard();
                };

                await PopupNavigation.Instance.PushAsync(popUpPaymentMethods, true);
                openCards = false;
            }
        }

        /// <summary>
        /// Asks the view model for the favorite card and sets CardIsSelected and ShowAddCard as
        /// opposites: a card hides the add-card prompt, and none shows it.
        /// </summary>
        private void RefreshCard()
        {
            try
            {
                _ViewModel.CardDB = _ViewModel.SetFavoriteCard();
                _ViewModel.CardIsSelected = _ViewModel.CardDB == null ? false : true;
                _ViewModel.ShowAddCard = _ViewModel.CardDB == null ? true : false;
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PayFavor.xaml.cs", nameof(RefreshCard)));
            }
        }

        /// <summary>
        /// Same visual result as the card branch of CardTapped, but without checking whether a card
        /// exists.
        /// </summary>
        private void Tarjeta_Tapped(object sender, EventArgs e)
        {
            try
            {
                FrameTarjeta.BackgroundColor = Color.FromHex("#E3E8F0");
                frameEfectivo.BackgroundColor = Color.White;
                frameTerminal.BackgroundColor = Color.White;
                iconSuccessEfectivo.IsVisible = false;
                iconSuccessTarjeta.IsVisible = true;
                iconSuccessTerminal.IsVisible = false;
                framePagarasCon.IsVisible = false;
                frameCVV.IsVisible = true;
                TypePago = (int)TipoPago.Tarjeta;
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PayFavor.xaml.cs", "Tarjeta_Tapped"));
            }
        }

        /// <summary>
        /// Only acts while still offline; once the connection returns,
        /// NetworkService_NetworkListenerEvent has already switched the content back.
        /// </summary>
        private void TryConnection_Clicked(object sender, EventArgs e)
        {
            if (NetworkService.NetworkStatus != NetworkAccess.Internet)
            {
                ShakeCommand.Execute(null);
            }
        }

        /// <summary>
        /// BackAction is never cleared on this page, so after the first tap further back taps do
        /// nothing while the removal runs.
        /// </summary>
        private void Back(object obj)
        {
            if (!BackAction)
            {
                BackAction = true;
                PopupNavigation.Instance.RemovePageAsync(this, true);
            }
        }

        /// <summary>
        /// Continue checks two things in order: that the fare was calculated, then that a payment
        /// method other than Selecciona was chosen.
        /// </summary>
        private async void btnContinuar_Clicked(object sender, EventArgs e)
        {
            if (!ConfirmAction)
            {
                ConfirmAction = true;

                if (!CostoEnvioValido)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("No se pudo calcular el costo de envio, reintenta más tarde", Type.Error, false), true);
                    return;
                }

                if (TypePago.Equals((int)TipoPago.Selecciona))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona un método de pago.", Type.Error, false), true);
                    ConfirmAction = false;
                    return;
                }

                // The chosen method and the cash text are written into the registration's Pago
                // just before the countdown, so later changes on this page only count if Continue
                // is pressed again.
                TaxiServicioClienteRegistro.Pago.id_metodo_pago = TypePago;
                TaxiServicioClienteRegistro.Pago.pagaCon = pagarasCon.Text;

                PopUpTimerPedido pageTimer = new PopUpTimerPedido("Se está enviando su solicitud de taxi", "Continuar con mi solicitud");
                await PopupNavigation.Instance.PushAsync(pageTimer, true);
                // Disappearing clears ConfirmAction when the countdown popup closes, whichever way
                // it closes, so Continue can be pressed again.
                pageTimer.Disappearing += PageTimer_Disappearing;
                pageTimer.CancelPedido += PageTimer_CancelPedido;
            }
        }

        /// <summary>
        /// Only the Enviar outcome sends the request; any other CancelarPedido value does nothing
        /// here.
        /// </summary>
        private async void PageTimer_CancelPedido(PopUpTimerPedido.CancelarPedido obj)
        {
            Rg.Plugins.Popup.Pages.PopupPage loader = Methods.Loader();
            if (obj == PopUpTimerPedido.CancelarPedido.Enviar)
            {
                try
                {
                    await PopupNavigation.Instance.PushAsync(loader, true);
                    // Success requires both the outer call result and the inner server result to
                    // report success.
                    var resultEnvioProgramado = await CoreController.SendTaxiProgrammed(TaxiServicioClienteRegistro);
                    if (resultEnvioProgramado.IsSuccess() && resultEnvioProgramado.Result.IsSuccess())
                    {
                        // Navigates home first, then waits 1000 ms before pushing the success
                        // alert, so the alert appears over the home page.
                        Methods.GotoHome();
                        await Task.Delay(1000);
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Servicio programado exitosamente.", Type.Success, false), true);
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al solicitar su taxi.", Type.Error, false), true);
                        // On failure the error alert is shown, ConfirmAction is cleared so the
                        // user can retry, and the loader is removed.
                        ConfirmAction = false;
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                    }
                }
                catch (Exception ex)
                {

                    CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ResumeTaxi.xaml.cs", nameof(PageTimer_CancelPedido)));
                    // The exception may happen before the loader was pushed, so it is removed only
                    // if it is actually on the popup stack.
                    if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                    }
                }
            }
        }

        private void PageTimer_Disappearing(object sender, EventArgs e)
        {
            ConfirmAction = false;
        }

        /// <summary>
        /// Asks for confirmation before dropping the trip. CancelAction blocks a second dialog and
        /// is cleared when that dialog closes.
        /// </summary>
        private void Cancel_Tapped(object sender, EventArgs e)
        {
            if (!CancelAction)
            {
                CancelAction = true;
                ConfirmCancelFavor popCancel = new ConfirmCancelFavor("Al cancelar se perderá toda la configuración de tu viaje.");
                PopupNavigation.Instance.PushAsync(popCancel, true);
                popCancel.ConfirmTappedEvent += Confirm_ConfirmTappedEvent;
                popCancel.Disappearing += Confirm_Disappearing;
            }
        }

        private void Confirm_Disappearing(object sender, EventArgs e)
        {
            CancelAction = false;
        }

        /// <summary>
        /// GoToHomeAction makes the navigation home run at most once, even if the confirm event
        /// fires again. Both flags are cleared if navigation throws, so the user can try again.
        /// </summary>
        private void Confirm_ConfirmTappedEvent()
        {
            try
            {
                if (!GoToHomeAction)
                {
                    GoToHomeAction = true;
                    Methods.GotoHome();
                    CancelAction = false;
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, nameof(ProgramResumeTaxi), nameof(Confirm_ConfirmTappedEvent)));
                CancelAction = false;
                GoToHomeAction = false;
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
        }

        private void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Requests the fare for the origin coordinates and trip length in kilometers: tripKm /
        /// 1000.0 keeps the fraction, so 2500 becomes 2.5.
        /// </summary>
        private async void GetCostosTaxi(int tripKm)
        {
            try
            {
                var resultPedidoProgramado = await InformacionController.GetCostosTaxi(Convert.ToDouble(TaxiServicioClienteRegistro.DireccionOrigen.latitud), Convert.ToDouble(TaxiServicioClienteRegistro.DireccionOrigen.longitud), 5, tripKm/1000.0);

                if (resultPedidoProgramado.IsSuccess() && resultPedidoProgramado.Result.IsSuccess())
                {
                    // A successful response with a null result leaves CostoEnvioValido false
                    // without any alert, so Continue shows the fare error instead.
                    if (resultPedidoProgramado.Result.Result != null)
                    {
                        lblCostoBase.Text = resultPedidoProgramado.Result.Result.costo_base.ToString("C");
                        lblCostoAdicional.Text = resultPedidoProgramado.Result.Result.costo_extra.ToString("C");
                        totalPagar.Text = resultPedidoProgramado.Result.Result.costo_total.ToString("C");
                        // The cast truncates, so a total of 87.50 becomes 87, and the total label
                        // is then rewritten with that whole amount.
                        TotalPagar = (int)resultPedidoProgramado.Result.Result.costo_total;
                        totalPagar.Text = TotalPagar.ToString("C");
                        // The fare parts are copied into Pago here so they travel with the
                        // registration object when it is later sent.
                        TaxiServicioClienteRegistro.Pago.costoVariable = resultPedidoProgramado.Result.Result.costo_base;
                        TaxiServicioClienteRegistro.Pago.costoAdicional = resultPedidoProgramado.Result.Result.costo_extra;
                        TaxiServicioClienteRegistro.Pago.costoEstimadoTotal = resultPedidoProgramado.Result.Result.costo_total;
                        TaxiServicioClienteRegistro.Pago.costoEnvio = resultPedidoProgramado.Result.Result.costo_total;
                        CostoEnvioValido = true;
                    }
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al calcular los costos de tu taxi, reintenta más tarde", Type.Error, false), true);
                    CostoEnvioValido = false;
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, nameof(ProgramResumeTaxi), nameof(GetCostosTaxi)));
            }
        }
    }
}
