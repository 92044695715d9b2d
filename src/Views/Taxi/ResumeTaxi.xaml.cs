/*
 * Shows a summary of a taxi trip before it is requested and sends the request once the user
 * confirms. The constructor fills the route labels and starts GetCostosTaxi, which loads the fare
 * and the allowed payment methods into fields. The tap handlers then record the chosen method in
 * TypePago. btnContinuar_Clicked checks the fare, the method and the amount limits, then opens a
 * timer popup. When that popup reports Enviar, PageTimer_CancelPedido posts
 * TaxiServicioClienteRegistro and moves to SearchDriver. Boolean action flags block repeated taps
 * while each popup or request is pending.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.ViewModels.Taxi;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Type = Velnobex.Views.Popups.Type;

namespace Velnobex.Views.Taxi
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ResumeTaxi : Rg.Plugins.Popup.Pages.PopupPage
	{
        ICommand _backCommand;
        ICommand _cardCommand;
        ICommand _pagaConCommand;
        ICommand _shakeCommand;

        /// <summary>
        /// Each command setter returns early when given the same instance, so bindings are notified
        /// only on a real change; the string passed to OnPropertyChanged must match the property
        /// name for XAML bindings to refresh.
        /// </summary>
        public ICommand BackCommand
        {
            get => _backCommand;
            set
            {
                if (Equals(_backCommand, value))
                {
                    return;
                }

                _backCommand = value;
                OnPropertyChanged("BackCommand");
            }
        }
        public ICommand CardCommand
        {
            get => _cardCommand;
            set
            {
                if (Equals(_cardCommand, value))
                {
                    return;
                }

                _cardCommand = value;
                OnPropertyChanged("CardCommand");
            }
        }
        public ICommand PagaConCommand
        {
            get => _pagaConCommand;
            set
            {
                if (Equals(_pagaConCommand, value))
                {
                    return;
                }

                _pagaConCommand = value;
                OnPropertyChanged("PagaConCommand");
            }
        }
        public ICommand ShakeCommand
        {
            get => _shakeCommand;
            set
            {
                if (Equals(_shakeCommand, value))
                {
                    return;
                }

                _shakeCommand = value;
                OnPropertyChanged("ShakeCommand");
            }
        }

        /// <summary>
        /// Shared connectivity service whose event toggles between the main content and the offline
        /// view.
        /// </summary>
        NetworkService NetworkService;
        /// <summary>
        /// Also the page's BindingContext, so the card state that RefreshCard sets on it drives the
        /// XAML bindings.
        /// </summary>
        ResumeTaxiViewModel _ViewModel;
        /// <summary>
        /// Request object received from the caller; GetCostosTaxi and btnContinuar_Clicked write
        /// its Pago section before CoreController.SendTaxi posts it.
        /// </summary>
        TaxiServicioClienteRegistro TaxiServicioClienteRegistro;
        bool openCards;
        bool acceptedPage;
        bool detailPage;
        /// <summary>
        /// Re-entrancy guards: each is set when its action starts and cleared when the popup it
        /// opened closes or the action ends, so fast double taps don't stack popups or duplicate
        /// requests.
        /// </summary>
        bool CancelAction = false;
        bool GoToHomeAction = false;
        bool BackAction = false;
        bool PagaConAction = false;
        bool ConfirmAction = false;
        /// <summary>
        /// True only after a fare response with a non-null result; btnContinuar_Clicked refuses to
        /// continue while it is false.
        /// </summary>
        bool CostoEnvioValido = false;
        /// <summary>
        /// Integer fare that ValidateMontos compares against the method limits; the cast from
        /// costo_total drops any cents, so 87.60 becomes 87.
        /// </summary>
        int TotalPagar = 0;
        /// <summary>
        /// Last cash amount picked in PopUpAddEfectivo, passed back in so the popup can start from
        /// the previous choice.
        /// </summary>
        int numeroPagaCon = 0;
        double LatOrigin;
        double LongOrigin;
        /// <summary>
        /// Chosen payment method as a TipoPago value; it stays -1 until a method is tapped and is
        /// copied into Pago.id_metodo_pago on confirm.
        /// </summary>
        int TypePago = -1;

        /// <summary>
        /// Starts empty and is replaced by the server list; an empty list makes Find return null,
        /// so ValidateMontos then lets any amount pass.
        /// </summary>
        List<MetodoPagoServicio> MetodosPago = new List<MetodoPagoServicio>();

		/// <summary>
		/// tripKm arrives in meters and tripTime in seconds, and the labels show whole units by
		/// integer division: 2500 m and 150 s display as "2 kilometros" and "2 minutos".
		/// </summary>
		public ResumeTaxi(TaxiServicioClienteRegistro taxiServicioClienteRegistro, int tripTime, int tripKm)
		{
			InitializeComponent ();

            TaxiServicioClienteRegistro = taxiServicioClienteRegistro;
            BindingContext = _ViewModel = new ResumeTaxiViewModel();
            // Origin coordinates are converted once here because GetCostosTaxi needs them for the
            // fare query.
            LatOrigin = Convert.ToDouble(taxiServicioClienteRegistro.DireccionOrigen.latitud);
            LongOrigin = Convert.ToDouble(taxiServicioClienteRegistro.DireccionOrigen.longitud);
            BackCommand = new Command(Back);
            CardCommand = new Command(CardTapped);
            PagaConCommand = new Command(PagaCon);
            lblOrigen.Text = taxiServicioClienteRegistro.DireccionOrigen.calle + " " + taxiServicioClienteRegistro.DireccionOrigen.numeroExterior + " " + taxiServicioClienteRegistro.DireccionOrigen.colonia;
            lblDestiny.Text = taxiServicioClienteRegistro.DireccionDestino.calle + " " + taxiServicioClienteRegistro.DireccionDestino.numeroExterior + " " + taxiServicioClienteRegistro.DireccionDestino.colonia;
            lblKm.Text = string.Format("{0} kilometros", tripKm/1000);
            lblTime.Text = string.Format("{0} minutos", tripTime/60);
            NetworkService = NetworkService.Instance;
            // Subscribes right away so connectivity changes are reflected even before OnAppearing
            // runs.
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;

            // Runs as async void, so the constructor returns before the fare and payment methods
            // arrive; until then CostoEnvioValido stays false.
            GetCostosTaxi(tripKm);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing before adding keeps a single subscription when the page appears again after
            // the constructor already attached the handler.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaches so a hidden page stops reacting to network changes.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
        }

        /// <summary>
        /// Fetches the fare, then the payment methods, in one try block; an exception in the fare
        /// call skips the payment lookup and is only logged.
        /// </summary>
        private async void GetCostosTaxi(int tripKm)
        {
            try
            {
                // Distance is sent in kilometers with a fraction (2500 m becomes 2.5), unlike the
                // truncated label.
                var costoTaxi = await InformacionController.GetCostosTaxi(LatOrigin, LongOrigin,5,tripKm/1000.0);

                // Both the transport result and the inner API result must succeed; a successful
                // call with a null payload leaves CostoEnvioValido false without showing an alert.
                if (costoTaxi.IsSuccess() && costoTaxi.Result.IsSuccess())
                {
                    if (costoTaxi.Result.Result != null)
                    {
                        lblCostoBase.Text = costoTaxi.Result.Result.costo_base.ToString("C");
                        lblCostoAdicional.Text = costoTaxi.Result.Result.costo_extra.ToString("C");
                        totalPagar.Text = costoTaxi.Result.Result.costo_total.ToString("C");
                        TotalPagar = (int)costoTaxi.Result.Result.costo_total;
                        // Replaces the text set just above with the truncated integer total, so
                        // the screen matches the amount ValidateMontos checks, while
                        // Pago.costoEstimadoTotal keeps the full value.
                        totalPagar.Text = TotalPagar.ToString("C");
                        TaxiServicioClienteRegistro.Pago.costoVariable = costoTaxi.Result.Result.costo_base;
                        TaxiServicioClienteRegistro.Pago.costoAdicional = costoTaxi.Result.Result.costo_extra;
                        TaxiServicioClienteRegistro.Pago.costoEstimadoTotal = costoTaxi.Result.Result.costo_total;
                        // The full total is stored as costoEnvio too; this is the amount sent with
                        // the request.
                        TaxiServicioClienteRegistro.Pago.costoEnvio = costoTaxi.Result.Result.costo_total;
                        CostoEnvioValido = true;
                    }
                }
                else if(costoTaxi.Result.StatusCode.Equals(NotificationCode.NoExistBranchInRoute))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento no tenemos cobertura en estas direcciones.", Type.Error, false));
                    CostoEnvioValido = false;
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al calcular los costos de tu taxi, reintenta más tarde", Type.Error, false));
                    CostoEnvioValido = false;
                }

                var metodosPago = await InformacionController.GetInfoMetodosPagoServicios((int)CompanyTypes.Taxi);
                if (metodosPago.IsSuccess() && metodosPago.Result.IsSuccess())
                {
                    MetodosPago = metodosPago.Result.Result;
                    
                    // With an empty list, the payment frames keep whatever visibility the XAML
                    // gives them.
                    if (!MetodosPago.Count.Equals(0))
                    {
                        // A method is shown only when the service list has it active and the
                        // logged-in client also has that method; for example, active cash in the
                        // service list but no cash entry on the client hides frameEfectivo.
                        bool efectivoServicio = MetodosPago.Exists(x => x.id_metodo_pago == (int)TipoPago.Efectivo && x.activo == true);
                        bool tarjetaServicio = MetodosPago.Exists(x => x.id_metodo_pago == (int)TipoPago.Tarjeta && x.activo == true);
                        bool terminalServicio = MetodosPago.Exists(x => x.id_metodo_pago == (int)TipoPago.Terminal && x.activo == true);

                        bool efectivoVelnobex = AppEnvironment.LogInCliente.MetodosPago.Exists(x => x.ID == (int)TipoPago.Efectivo);
                        bool tarjetaVelnobex = AppEnvironment.LogInCliente.MetodosPago.Exists(x => x.ID == (int)TipoPago.Tarjeta);
                        bool terminalVelnobex = AppEnvironment.LogInCliente.MetodosPago.Exists(x => x.ID == (int)TipoPago.Terminal);
                        
                        frameEfectivo.IsVisible = efectivoServicio && efectivoVelnobex;
                        FrameTarjeta.IsVisible = tarjetaServicio && tarjetaVelnobex;
                        frameTerminal.IsVisible = terminalServicio && terminalVelnobex;
                    }
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ResumeTaxi", "GetCostosTaxi"));
            }
        }

        /// <summary>
        /// Opens the cash-amount popup; PagaConAction stays set until a result arrives or the popup
        /// disappears.
        /// </summary>
        private async void PagaCon(object obj)
        {
            try
            {
                if (!PagaConAction)
                {
                    PagaConAction = true;
                    // Receives the previous amount and the integer total, so the popup can relate
                    // the chosen bill to the fare.
                    var popUpEfectivo = new PopUpAddEfectivo(numeroPagaCon, TotalPagar);
                    await PopupNavigation.Instance.PushAsync(popUpEfectivo);

                    popUpEfectivo.Disappearing += PopUpEfectivo_Disappearing;
                    // On a result, closes the popup and keeps both the display text, later sent as
                    // Pago.pagaCon, and the numeric amount reused next time.
                    popUpEfectivo.efectivoResult += async (montoSelected, montoSelectedNum) =>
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

        /// <summary>
        /// Clears the guard when the popup closes without a result, so PagaCon can open it again.
        /// </summary>
        private void PopUpEfectivo_Disappearing(object sender, EventArgs e)
        {
            PagaConAction = false;
        }

        /// <summary>
        /// Cash selection highlights its frame, shows the amount-entry frame and hides the CVV
        /// frame; the other two handlers apply the matching layout for their own method.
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
        /// Without a stored card, opens the payment methods popup instead of selecting card
        /// payment, so TypePago stays as it was.
        /// </summary>
        private void CardTapped(object obj)
        {
            if(_ViewModel.CardDB == null)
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
            TypePago = (int)TipoPago.Tarjeta;
        }

        /// <summary>
        /// openCards only blocks taps while PushAsync is in progress; it is cleared once the popup
        /// is shown, not when it closes.
        /// </summary>
        private async void OpenPaymentMethods(object obj)
        {
            if (!openCards)
            {
                openCards = true;
                var popUpPaymentMethods = new PaymentMethods();

                // When the payment methods popup closes, the favorite card is reloaded so a card
                // added there becomes usable.
                popUpPaymentMethods.Disappearing += (o, e) =>
                {
                    RefreshCard();
                };

                await PopupNavigation.Instance.PushAsync(popUpPaymentMethods);
                openCards = false;
            }
        }
        /// <summary>
        /// Reads the favorite card into the view model and sets the two flags that choose between
        /// the selected-card view and the add-card prompt.
        /// </summary>
        private void RefreshCard()
        {
            try
            {
                _ViewModel.CardDB = _ViewModel.SetFavoriteCard();
                _ViewModel.CardIsSelected = _ViewModel.CardDB != null;
                _ViewModel.ShowAddCard = _ViewModel.CardDB == null;
            }
            catch (Exception x)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(x.Message, "PayFavor.xaml.cs", "RefreshCard"));
            }
        }

        /// <summary>
        /// Same selection as CardTapped but without the stored-card check.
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
        /// Shows either the main content or the offline view, depending on whether the service
        /// reports internet access.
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
        /// While still offline, only runs ShakeCommand as feedback; the view switches back when the
        /// network event fires.
        /// </summary>
        private void TryConnection_Clicked(object sender, EventArgs e)
        {
            if (NetworkService.NetworkStatus != NetworkAccess.Internet)
            {
                ShakeCommand.Execute(null);
            }
        }

        /// <summary>
        /// BackAction is never cleared because the page itself is removed, so extra taps cannot
        /// queue another removal.
        /// </summary>
        private void Back(object obj)
        {
            if (!BackAction)
            {
                BackAction = true;
                PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        /// <summary>
        /// Checks run in order: valid fare, then a chosen method, then amount limits; each failure
        /// resets ConfirmAction so the user can retry.
        /// </summary>
        private async void btnContinuar_Clicked(object sender, EventArgs e)
        {
            if (!ConfirmAction)
            {
                ConfirmAction = true;

                if (!CostoEnvioValido)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("No se pudo calcular el costo de envio, reintenta más tarde.", Type.Error, false));
                    ConfirmAction = false;
                    return;
                }

                if (TypePago.Equals((int)TipoPago.Selecciona))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona un método de pago.", Type.Error, false));
                    ConfirmAction = false;
                    return;
                }

                // ValidateMontos shows its own warning, so this only needs to stop here.
                if (!await ValidateMontos())
                {
                    ConfirmAction = false;
                    return;
                }


                TaxiServicioClienteRegistro.Pago.id_metodo_pago = TypePago;
                // pagaCon is copied from the label text for every method, not only for cash.
                TaxiServicioClienteRegistro.Pago.pagaCon = pagarasCon.Text; 
                var pageTimer = new PopUpTimerPedido("Se está enviando su solicitud de taxi", "Continuar con mi solicitud");
                await PopupNavigation.Instance.PushAsync(pageTimer);
                // The timer popup decides what happens next: closing it resets ConfirmAction and
                // its CancelPedido event may send the request.
                pageTimer.Disappearing += PageTimer_Disappearing;
                pageTimer.CancelPedido += PageTimer_CancelPedido;
            }
        }

        /// <summary>
        /// Checks TotalPagar against the limits of the selected method; a method missing from
        /// MetodosPago, or a TypePago value with no case, passes. For example, a total of 120 with
        /// a cash maximum of 100 shows the warning and returns false.
        /// </summary>
        private async Task<bool>ValidateMontos()
        {
            switch (TypePago)
            {
                case (int)TipoPago.Efectivo:
                    var efectivo = MetodosPago.Find(x => x.id_metodo_pago == (int)TipoPago.Efectivo);

                    if (efectivo != null)
                    {
                        if (TotalPagar > efectivo.montoMaximo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog($"Has excedido el monto máximo de compra para pago en efectivo. El monto máximo es de ${efectivo.montoMaximo}",Type.Warning, false));
                            return false;
                        }

                        // The maximum is checked first, so only one warning is shown even if the
                        // limits overlap.
                        if (TotalPagar < efectivo.montoMinimo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog($"El monto mínimo para compras en efectivo es de ${efectivo.montoMinimo} pesos.", Type.Warning, false));
                            return false;
                        }
                    }
                    break;
                case (int)TipoPago.Tarjeta:
                    var tarjeta = MetodosPago.Find(x => x.id_metodo_pago == (int)TipoPago.Tarjeta);
                    if (tarjeta != null)
                    {
                        if (TotalPagar > tarjeta.montoMaximo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog($"Has excedido el monto máximo de compra para pago con tarjeta. El monto máximo es de ${tarjeta.montoMaximo}", Type.Warning, false));
                            return false;
                        }

                        if (TotalPagar < tarjeta.montoMinimo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog($"El monto mínimo para compras con pago con tarjeta es de ${tarjeta.montoMinimo} pesos.", Type.Warning, false));
                            return false;
                        }
                    }
                    break;
                case (int)TipoPago.Terminal:
                    var terminal = MetodosPago.Find(x => x.id_metodo_pago == (int)TipoPago.Terminal);

                    if (terminal != null)
                    {
                        if (TotalPagar > terminal.montoMaximo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog($"Has excedido el monto máximo de compra para pago con terminal. El monto máximo es de ${terminal.montoMaximo}", Type.Warning, false));
                            return false;
                        }

                        if (TotalPagar < terminal.montoMinimo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog($"El monto mínimo para compras con pago con terminal es de ${terminal.montoMinimo} pesos.", Type.Warning, false));
                            return false;
                        }
                    }
                    break;
                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Acts only when the timer popup reports Enviar; other values do nothing.
        /// </summary>
        private async void PageTimer_CancelPedido(PopUpTimerPedido.CancelarPedido obj)
        {
            var loader = Methods.Loader();
            try
            {
                if (obj == PopUpTimerPedido.CancelarPedido.Enviar)
                {
                    await PopupNavigation.Instance.PushAsync(loader);
                    // Posts the full request with the fare and payment data filled in earlier.
                    var pedido = await CoreController.SendTaxi(TaxiServicioClienteRegistro);
                    if (pedido.IsSuccess() && pedido.Result.IsSuccess())
                    {
                        // A returned id of 0 is not treated as a created service: nothing
                        // navigates and ConfirmAction stays set.
                        if (!pedido.Result.Result.Equals(0L))
                        {
                            var servicioId = pedido.Result.Result;
                            var acceptedPage = new SearchDriver(servicioId);

                            // Navigation is posted to the main thread because it changes the
                            // navigation stack and the popup stack.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                // ToList takes a snapshot, since pages are removed from the live
                                // stack while it is enumerated; every page except the Home type is
                                // removed, so Back from the next screen leads home.
                                foreach (var currentPage in Application.Current.MainPage.Navigation.NavigationStack.ToList())
                                {
                                    if (currentPage != acceptedPage && currentPage.GetType() != typeof(Redesign.Home))
                                    {
                                        try
                                        {
                                            Application.Current.MainPage.Navigation.RemovePage(currentPage);
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    }
                                }
                                // Clears every open popup, this page included, before SearchDriver
                                // is pushed as a popup.
                                await PopupNavigation.Instance.TryPopAllAsync();
                                await PopupNavigation.Instance.PushAsync(acceptedPage);
                                // ConfirmAction is cleared only after a short delay following the
                                // push.
                                await Task.Delay(500);
                                ConfirmAction = false;
                            });

                        }
                    }
                    else
                    {
                        // Request failure: shows the alert, re-enables the confirm button and
                        // closes the loader before returning.
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al solicitar su taxi.", Type.Error, false));
                        ConfirmAction = false;
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        return;
                    }

                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ResumeTaxi.xaml.cs", "PageTimer_CancelPedido"));
                // After a logged exception the loader is still removed, but ConfirmAction is not
                // reset here.
                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }

        /// <summary>
        /// Closing the timer popup by any path allows the confirm button to be used again.
        /// </summary>
        private void PageTimer_Disappearing(object sender, EventArgs e)
        {
            ConfirmAction = false;
        }

        /// <summary>
        /// Asks for confirmation before dropping the trip; CancelAction blocks repeat taps until
        /// the dialog disappears.
        /// </summary>
        private void Cancel_Tapped(object sender, EventArgs e)
        {
            if (!CancelAction)
            {
                CancelAction = true;
                var popConfirmCancel = new Favors.ConfirmCancelFavor("Al cancelar se perderá toda la configuración de tu viaje.");
                PopupNavigation.Instance.PushAsync(popConfirmCancel);
                popConfirmCancel.ConfirmTappedEvent += Confirm_ConfirmTappedEvent;
                popConfirmCancel.Disappearing += Confirm_Disappearing;
            }
        }

        private void Confirm_Disappearing(object sender, EventArgs e)
        {
            CancelAction = false;
        }

        /// <summary>
        /// GoToHomeAction allows only one navigation home even if the confirm event fires again;
        /// CancelAction is cleared so the flags don't keep the cancel button blocked.
        /// </summary>
        private void Confirm_ConfirmTappedEvent()
        {
            if (!GoToHomeAction)
            {
                GoToHomeAction = true;
                Methods.GotoHome();
                CancelAction = false;
            }
        }
    }
}
