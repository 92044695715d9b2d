/*
 * Shows the details of one taxi trip as a popup and, depending on the trip's status, lets the user
 * request it again with a chosen payment method or cancel a scheduled trip. The constructor sets
 * the view by status and fills the labels, then loads the payment methods the service allows and
 * shows only those the logged-in client also has. The tap handlers store the chosen method in
 * TypePago, ValidateMontos checks TotalPagar against that method's limits, and the confirm
 * dialog's handler sends the reorder and opens SearchDriver. Each async flow uses its own bool
 * flag so repeated taps start it only once.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.ViewModels.Taxi;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Type = Velnobex.Views.Popups.Type;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailsTrip : PopupPage
    {
        /// <summary>
        /// Bound as BindingContext; CardTapped reads its CardDB, and RefreshCard rewrites the card
        /// fields after the payment-methods popup closes.
        /// </summary>
        private ResumeTaxiViewModel _ViewModel;

        private ICommand backCommand;
        /// <summary>
        /// Re-entry guards, one per flow: each is set when its flow starts and cleared when that
        /// flow ends, fails, or its popup disappears.
        /// </summary>
        private bool BackAction;
        private bool CancelTripAction;
        private bool ButtonAction;
        /// <summary>
        /// Raises a change notification only when a different command instance is assigned, so
        /// bindings update just on real changes; CardCommand and PagaConCommand follow the same
        /// pattern.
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

        private bool SolicitarAction;

        private bool PagaConAction;

        private ICommand cardCommand;
        private ICommand pagaConCommand;
        private bool openCards;
        private MyTripsViewModel.TaxiInterfaz InfoTrip;
        private ConfirmDialog ConfirmDialog;
        /// <summary>
        /// Whole-currency trip total used for limit checks; the int cast truncates, so a total of
        /// 149.99 is checked as 149.
        /// </summary>
        private int TotalPagar;
        /// <summary>
        /// Last cash amount picked in PopUpAddEfectivo, passed back in as the starting value the
        /// next time that popup opens.
        /// </summary>
        private int numeroPagaCon = 0;
        /// <summary>
        /// Selected payment method id: -1 means none chosen, and the tap handlers set 0 for cash, 1
        /// for card and 4 for terminal.
        /// </summary>
        private int TypePago = -1;
        /// <summary>
        /// Starts as an empty list, so ValidateMontos can run before LoadData has replaced it.
        /// </summary>
        private List<Models.MetodoPagoServicio> MetodosPago = new List<Models.MetodoPagoServicio>();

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

        public DetailsTrip(MyTripsViewModel.TaxiInterfaz infoTrip, int estatus)
        {
            InitializeComponent();

            InfoTrip = infoTrip;
            // Commands must exist before BindingContext is set so the bindings find them on their
            // first read.
            BackCommand = new Command(Back);
            CardCommand = new Command(CardTapped);
            PagaConCommand = new Command(PagaCon);
            BindingContext = _ViewModel = new ResumeTaxiViewModel();
            TotalPagar = (int)infoTrip.total;

            // SelectedView runs before LoadData, so button visibility and text are set before any
            // awaited call.
            SelectedView(estatus);
            LoadData(infoTrip);
        }

        /// <summary>
        /// Maps the trip status to which controls show. Only 1, 0, -2 and -1 are handled; any other
        /// value leaves the XAML defaults. The button text set here is what btnSolicitar_Clicked
        /// switches on.
        /// </summary>
        void SelectedView(int estatus)
        {

            switch (estatus)
            {
                case 1: // En servicio
                    stackMetodosPago.IsVisible = false;
                    btnSolicitar.IsVisible = false;
                    break;
                case 0://Pendiente
                    stackMetodosPago.IsVisible = true;
                    btnSolicitar.IsVisible = true;
                    btnSolicitar.Text = $"Solicitar";
                    break;
                case -2: //Programado pendiente
                    stackMetodosPago.IsVisible = false;
                    btnSolicitar.IsVisible = true;
                    btnSolicitar.Text = "Cancelar";
                    break;
                case -1:
                    stackMetodosPago.IsVisible = false;
                    btnSolicitar.IsVisible = false;
                    break;
            }
        }

        /// <summary>
        /// The labels are filled synchronously before the first await, so they appear even if the
        /// payment-method request is slow or fails.
        /// </summary>
        async void LoadData(MyTripsViewModel.TaxiInterfaz infoTrip)
        {
            lblOrigen.Text = infoTrip.DireccionOrigen;
            lblDestiny.Text = infoTrip.DireccionDestino;
            // Time is divided by 60 and distance by 1000 for display, so a time of 900 shows as 15
            // minutos.
            lblTime.Text = $"{infoTrip.time / 60} minutos";
            lblKm.Text = $"{infoTrip.km / 1000} kilometros";
            lblCosotoBase.Text = infoTrip.CostoFijo.ToString("C");
            lblCosotoAd.Text = infoTrip.CostoAdicional.ToString("C");
            totalPagar.Text = infoTrip.Total;

            // If the request or its inner result fails, or the list is empty, the payment frames
            // keep their XAML visibility.
            var transaction = await InformacionController.GetInfoMetodosPagoServicios(4);
            if (transaction.IsSuccess() && transaction.Result.IsSuccess())
            {
                MetodosPago = transaction.Result.Result;
                if (!MetodosPago.Count.Equals(0))
                {
                    // A method is offered only when the service lists it as active and the
                    // client's own method list also holds its id; for example, active cash but no
                    // client entry with ID 0 hides frameEfectivo.
                    var isOpenpayActivo = MetodosPago.Exists(x => x.id_metodo_pago == 4 && x.activo);
                    var isEfectivoActivo = MetodosPago.Exists(x => x.id_metodo_pago == 0 && x.activo);
                    var isTarjetaActivo = MetodosPago.Exists(x => x.id_metodo_pago == 1 && x.activo);

                    var isOpenpay = AppEnvironment.LogInCliente.MetodosPago.Exists(x => x.ID == 4);
                    var isEfectivo = AppEnvironment.LogInCliente.MetodosPago.Exists(x => x.ID == 0);
                    var isTarjeta = AppEnvironment.LogInCliente.MetodosPago.Exists(x => x.ID == 1);

                    frameEfectivo.IsVisible = (isEfectivoActivo && isEfectivo);
                    FrameTarjeta.IsVisible = (isTarjetaActivo && isTarjeta);
                    frameTerminal.IsVisible = (isOpenpayActivo && isOpenpay);  
                }
            }

        }

        /// <summary>
        /// BackAction is never cleared, so only the first tap removes the page and later taps are
        /// ignored.
        /// </summary>
        private async void Back(object obj)
        {
            if (!BackAction)
            {
                BackAction = true;
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {

        }

        /// <summary>
        /// Dispatches on the button's current text, so changing the texts set in SelectedView
        /// requires changing these cases too.
        /// </summary>
        private void btnSolicitar_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ButtonAction)
                {
                    ButtonAction = true;
                    var button = (sender as Button);

                    switch (button.Text)
                    {
                        case "Cancelar":
                            CancelTrip(InfoTrip);
                            break;
                        case "Solicitar":
                            SolicitarTaxi();
                            break;
                    }
                    ButtonAction = false;
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "DatilsTrip", "btnSolicitar_Clicked"));
                ButtonAction = false;
            }

        }

        /// <summary>
        /// Runs the request flow: require a payment method, check amount limits, then ask for
        /// confirmation. SolicitarAction stays set while the confirm dialog is open and is cleared
        /// by its handlers.
        /// </summary>
        private async void SolicitarTaxi()
        {
            try
            {
                if (!SolicitarAction)
                {
                    SolicitarAction = true;

                    // No payment frame has been tapped yet, so an error alert is shown and the
                    // flag is cleared for a retry.
                    if (TypePago.Equals(-1))
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona un método de pago.", Type.Error));
                        SolicitarAction = false;
                        return;

                    }

                    // A false result means a warning was already shown, so this method only resets
                    // the flag.
                    var result = await ValidateMontos();

                    if (!result)
                    {
                        SolicitarAction = false;
                        return;
                    }

                    ConfirmDialog = new ConfirmDialog($"Se solicitará este servicio con toda su configuración, ¿Deseas continuar?");
                    await PopupNavigation.Instance.PushAsync(ConfirmDialog);

                    // Handlers are attached after the push; the Disappearing handler clears
                    // SolicitarAction however the dialog closes.
                    ConfirmDialog.Confirm += PageConfirm_Confirm;
                    ConfirmDialog.Disappearing += PageConfirm_Disappearing1;
                }
            }
            catch (Exception)
            {
                SolicitarAction = false;
            }
        }

        /// <summary>
        /// Looks up the limits for the selected method in MetodosPago and rejects totals outside
        /// them, showing a warning. If the method is not in the list, or TypePago is not 0, 1 or 4,
        /// the check passes.
        /// </summary>
        private async Task<bool> ValidateMontos()
        {
            switch (TypePago)
            {
                // Cash: with a maximum of 500, a TotalPagar of 600 fails the first test and
                // returns false; a total under montoMinimo fails the second.
                case 0:
                    var efectivo = MetodosPago.Find(x => x.id_metodo_pago == 0);
                    if (efectivo != null)
                    {
                        if (TotalPagar > efectivo.montoMaximo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog($"Has excedido el monto máximo de compra para pago en efectivo. El monto máximo es de ${efectivo.montoMaximo}", Type.Warning));
                            return false;
                        }
                        else if (TotalPagar < efectivo.montoMinimo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog($"El monto mínimo para compras en efectivo es de ${efectivo.montoMinimo} pesos.", Type.Warning));
                            return false;
                        }
                    }

                    break;
                case 1:

                    var tarjeta = MetodosPago.Find(x => x.id_metodo_pago == 1);
                    if (tarjeta != null)
                    {
                        if (TotalPagar > tarjeta.montoMaximo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog($"Has excedido el monto máximo de compra para pago con tarjeta. El monto máximo es de ${tarjeta.montoMaximo}", Type.Warning));
                            return false;
                        }
                        else if (TotalPagar < tarjeta.montoMinimo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog($"El monto mínimo para compras con pago con tarjeta es de ${tarjeta.montoMinimo} pesos.", Type.Warning));
                            return false;
                        }
                    }

                    break;
                case 4:
                    var openpay = MetodosPago.Find(x => x.id_metodo_pago == 4);
                    if (openpay != null)
                    {
                        if (TotalPagar > openpay.montoMaximo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog($"Has excedido el monto máximo de compra para pago con terminal. El monto máximo es de ${openpay.montoMaximo}", Type.Warning));
                            return false;
                        }
                        else if (TotalPagar < openpay.montoMinimo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog($"El monto mínimo para compras con pago con terminal es de ${openpay.montoMinimo} pesos.", Type.Warning));
                            return false;
                        }
                    }

                    break;
            }

            // Reached when no limit was broken or none were found for the selected method.
            return true;
        }


        private void PageConfirm_Disappearing1(object sender, EventArgs e)
        {
            SolicitarAction = false;
        }

        /// <summary>
        /// Handles the answer from the request confirmation. The dialog is removed first, then on
        /// Si a loader is shown while ReOrderTaxi runs with the trip ID, TypePago and the text in
        /// pagarasCon.
        /// </summary>
        private async void PageConfirm_Confirm(Evento obj)
        {
            var loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.RemovePageAsync(ConfirmDialog);

                if (obj == Evento.Si)
                {
                    await PopupNavigation.Instance.PushAsync(loader);

                    // pagarasCon.Text holds the amount string chosen in PagaCon; it is sent as
                    // text, not as numeroPagaCon.
                    var transaction = await CoreController.ReOrderTaxi(InfoTrip.ID, TypePago, pagarasCon.Text);
                    if (transaction.IsSuccess() && transaction.Result.IsSuccess())
                    {
                        // A nonzero result is taken as the new service id; zero is handled as a
                        // failed request.
                        if (!transaction.Result.Result.Equals(0))
                        {
                            var idServicio = transaction.Result.Result;

                            // Clears every popup, this page included, before SearchDriver is
                            // pushed; the short delay gives the pops time to finish.
                            await PopupNavigation.Instance.TryPopAllAsync();

                            await Task.Delay(500);
                            await PopupNavigation.Instance.PushAsync(new SearchDriver(idServicio));
                            SolicitarAction = false;
                            return;
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog($"Ocurrió un error al solicitar el servicio", Type.Success));
                            SolicitarAction = false;
                        }
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog($"Ocurrió un error al solicitar el servicio", Type.Success));
                        SolicitarAction = false;
                    }
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
                else
                {
                    SolicitarAction = false;
                }

            }
            catch (Exception ex)
            {
                await PopupNavigation.Instance.RemovePageAsync(loader);
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "DetailsTrip", "PageConfirm_Confirm"));
                SolicitarAction = false;
            }
        }

        /// <summary>
        /// Asks for confirmation, then a cancellation reason, then calls CancelTaxi with the trip
        /// ID and that reason. On success it shows a confirmation alert and removes this page.
        /// </summary>
        private async void CancelTrip(MyTripsViewModel.TaxiInterfaz infoTrip)
        {
            try
            {
                if (!CancelTripAction)
                {
                    CancelTripAction = true;

                    var infoTaxi = infoTrip;
                    if (infoTaxi == null)
                    {
                        CancelTripAction = false;
                        return;
                    }

                    // The flag is cleared when this popup disappears, and again after the cancel
                    // call completes.
                    PopUpConfirmCancelTripProgrammed pageConfirm = new PopUpConfirmCancelTripProgrammed("Esta acción no genera ningún tipo de penalización");
                    await PopupNavigation.Instance.PushAsync(pageConfirm);
                    pageConfirm.Disappearing += PageConfirm_Disappearing;

                    pageConfirm.Confirm += async (obj) =>
                    {
                        if (obj.Equals(PopUpConfirmCancelTripProgrammed.Evento.Yes))
                        {
                            // A null response means no reason was given, so the cancel call is
                            // skipped.
                            var response = await new CancellationReasonTaxi().ShowDialog();

                            if (response is null)
                            {
                                CancelTripAction = false;
                                return;
                            }

                            var transaction = await CoreController.CancelTaxi(infoTaxi.ID, response);
                            if (transaction.IsSuccess() && transaction.Result.IsSuccess())
                            {
                                if (transaction.Result.Result)
                                {
                                    await PopupNavigation.Instance.PushAsync(new AlertDialog($"Servicio cancelado correctamente", Type.Success));
                                    await PopupNavigation.Instance.RemovePageAsync(this);

                                }
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertDialog($"Selecciona un motivo", Type.Error));
                            }
                            CancelTripAction = false;

                        }

                    };


                }
            }
            catch (Exception ex)
            {
                CancelTripAction = false;
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "MyTrips", "CancelTrip"));
            }
        }

        /// <summary>
        /// Clears CancelTripAction when the cancel confirmation popup closes.
        /// </summary>
        private void PageConfirm_Disappearing(object sender, EventArgs e)
        {
            CancelTripAction = false;
        }


        /// <summary>
        /// Opens the cash amount picker, seeded with the last chosen amount and the trip total. The
        /// picked values fill pagarasCon and numeroPagaCon for the reorder request.
        /// </summary>
        private async void PagaCon(object obj)
        {
            try
            {
                if (!PagaConAction)
                {
                    PagaConAction = true;

                    var popUpEfectivo = new PopUpAddEfectivo(numeroPagaCon, TotalPagar);
                    await PopupNavigation.Instance.PushAsync(popUpEfectivo);
                    popUpEfectivo.Disappearing += PopUpEfectivo_Disappearing;

                    // The popup reports both a display string and a number; the string goes to the
                    // label and the number is kept for the next opening.
                    popUpEfectivo.efectivoResult += async (string montoSelected, int montoSelectedNum) =>
                    {
                        await PopupNavigation.Instance.RemovePageAsync(popUpEfectivo);
                        pagarasCon.Text = montoSelected;
                        numeroPagaCon = montoSelectedNum;
                        PagaConAction = false;
                    };
                }
            }
            catch (Exception ex)
            {
                PagaConAction = false;
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PayFavor.xaml.cs", "PagaCon"));
            }
        }

        private void PopUpEfectivo_Disappearing(object sender, EventArgs e)
        {
            PagaConAction = false;
        }

        /// <summary>
        /// Marks cash as selected: it highlights its frame and check icon, clears the other two,
        /// shows the cash-amount frame, hides the CVV frame and sets TypePago to 0.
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
                TypePago = 0;
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PayFavor.xaml.cs", "Efectivo_Tapped"));
            }

        }

        /// <summary>
        /// Selects the terminal method (TypePago 4); neither the cash-amount frame nor the CVV
        /// frame applies, so both are hidden.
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
                TypePago = 4;
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PayFavor.xaml.cs", "Terminal_Tapped"));
            }
        }

        /// <summary>
        /// Without a stored card it opens the payment-methods popup instead of selecting, so the
        /// user must tap again after adding a card; with a card it selects card payment like
        /// Tarjeta_Tapped.
        /// </summary>
        private void CardTapped(object obj)
        {
            if (_ViewModel.CardDB is null)
            {
                OpenPaymentMethods(null);
                return;
            }

            FrameTarjeta.BackgroundColor = Color.FromHex("#E3E8F0");
            frameEfectivo.BackgroundColor = Color.White;
            frameTerminal.BackgroundColor = Color.White;

            iconSuccessEfectivo.IsVisible = false;
            iconSuccessTarjeta.IsVisible = true;
            iconSuccessTerminal.IsVisible = false;

            framePagarasCon.IsVisible = false;
            frameCVV.IsVisible = true;
            TypePago = 1;
        }

        /// <summary>
        /// openCards blocks a second push only while PushAsync is running; it is cleared once the
        /// popup is shown, not when it closes.
        /// </summary>
        async void OpenPaymentMethods(object obj)
        {
            if (!openCards)
            {
                openCards = true;
                var paymentMethods = new PaymentMethods();
                // RefreshCard runs when the payment-methods popup closes, so a card added there
                // becomes CardDB.
                paymentMethods.Disappearing += (o, e) =>
                {
                    RefreshCard();
                };

                await PopupNavigation.Instance.PushAsync(paymentMethods);
                openCards = false;
            }
        }


        /// <summary>
        /// Reloads the favorite card and derives two flags from it: CardIsSelected is true and
        /// ShowAddCard false exactly when a card exists.
        /// </summary>
        void RefreshCard()
        {
            try
            {
                _ViewModel.CardDB = _ViewModel.SetFavoriteCard();
                _ViewModel.CardIsSelected = (_ViewModel.CardDB != null);
                _ViewModel.ShowAddCard = (_ViewModel.CardDB is null);
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PayFavor.xaml.cs", "RefreshCard"));
            }
        }

        /// <summary>
        /// Same selection as CardTapped's card branch but without checking for a stored card, then
        /// sets TypePago to 1 and shows the CVV frame.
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
                TypePago = 1;
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PayFavor.xaml.cs", "Tarjeta_Tapped"));
            }
        }
    }
}
