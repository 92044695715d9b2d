/*
 * A popup page that lets the customer choose how to pay for a favor (typeService 0) or a delivery
 * (typeService 1), shows the estimated total and submits the order. The constructor loads the
 * matching record into a PayFavorViewModel. The cash, card and terminal tap handlers set TypePago
 * and highlight the chosen option, and some of them also recompute TotalEstimado from the
 * commission list. The confirm button runs its checks, copies the payment choice into the record
 * and opens a countdown popup whose CancelPedido event posts the order through CoreController.
 * Boolean flags block repeated taps, and Disappearing handlers or failure paths reset them.
 */
using LeoJHarris.FormsPlugin.Abstractions;
using LiteDB;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Net;
using System.Net.Http;
using System.Windows.Input;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using static Velnobex.Models.Comisiones;
using Velnobex.Services;
using Velnobex.ViewModels;
using Velnobex.Views.Popups;
using Velnobex.Views.Popups.Phone;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Type = Velnobex.Views.Popups.Type;

namespace Velnobex.Views.Favors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayFavor : PopupPage
    {
        /// <summary>
        /// Backing fields for the bindable command properties at the end of the class; the setters
        /// only raise change notification when the value differs.
        /// </summary>
        ICommand backCommand;
        ICommand cardCommand;
        ICommand pagaConCommand;
        ICommand shakeCommand;
        PayFavorViewModel _ViewModel;
        /// <summary>
        /// Guard so that repeated taps do not push several PaymentMethods popups while one push is
        /// still in progress.
        /// </summary>
        bool openCards = false;
        bool acceptedPage = false;
        bool detailPage = false;
        bool CancelAction;
        bool GoToHomeAction;
        /// <summary>
        /// Set once Back runs and never cleared in this class, so any later back request on the
        /// same instance is ignored.
        /// </summary>
        bool BackAction;
        /// <summary>
        /// Re-entry guard for the cash-amount popup. It is cleared when that popup reports a result
        /// or disappears, or when opening it throws.
        /// </summary>
        bool PagaConAction;
        /// <summary>
        /// Re-entry guard for the confirm flow. It is reset when a validation fails, when the phone
        /// or timer popup disappears, when a send fails, and after navigating away.
        /// </summary>
        bool ConfirmAction = false;
        /// <summary>
        /// Per-kind guards so that a delivery or favor is posted at most once at a time. Each is
        /// cleared only on a failed or throwing send.
        /// </summary>
        bool SendEnvio = false, SendFavor = false;
        int TotalPagar;
        /// <summary>
        /// Last numeric amount chosen in the cash popup. It is passed back into the popup so the
        /// popup opens with the previous choice.
        /// </summary>
        int numeroPagaCon;
        /// <summary>
        /// tipo de pago solicitado
        /// -1=ninguno
        /// 0=Efectivo
        /// 1=Tarjeta de credito/debito
        /// 4=Terminal
        /// </summary>
        int TypePago = -1;

        int TypeService;//0=favor 1=mandado
        /// <summary>
        /// Only the record that matches TypeService is expected to be non-null. Button_Clicked and
        /// the send handlers dereference that record without a null check.
        /// </summary>
        FavorClienteRegistro FavorClienteRegistro;
        EnvioClienteRegistro EnvioClienteRegistro;
        NetworkService NetworkService;

        /// <summary>
        /// Both records are optional parameters, but the caller must pass the one that matches
        /// typeService. The view model loads that record, and the others are left null.
        /// </summary>
        public PayFavor(int typeService, FavorClienteRegistro favorClienteRegistro = null, EnvioClienteRegistro envioClienteRegistro = null)
        {
            InitializeComponent();
            FavorClienteRegistro = favorClienteRegistro;
            EnvioClienteRegistro = envioClienteRegistro;
            TypeService = typeService;
            // The page binds to the same view model instance that the handlers read and write, so
            // changes to totals and card state reach the UI through its bindings.
            BindingContext = _ViewModel = new PayFavorViewModel();
            BackCommand = new Command(Back);
            CardCommand = new Command(CardTapped);
            PagaConCommand = new Command(PagaCon);

            // A delivery has no product list, so the product title, product total and notice label
            // are hidden before the delivery data is loaded.
            if (typeService.Equals(1))//Es envio
            {
                titleProductos.IsVisible = false;
                totalProductos.IsVisible = false;
                lblAnuncio.IsVisible = false;
                //Carga información
                _ViewModel.LoadDataEnvio(envioClienteRegistro);
            }
            else//Es favor
            {
                _ViewModel.LoadDataFavor(favorClienteRegistro);
            }

            // Subscribes at construction. OnAppearing and OnDisappearing then keep the
            // subscription tied to the page's visible lifetime.
            NetworkService = NetworkService.Instance;
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removes the handler before adding it again, so it stays attached once even though
            // the constructor already subscribed and the page may appear more than once.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaches while the page is hidden so the singleton service does not keep calling
            // into this page.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
        }

        /// <summary>
        /// Runs on each network change reported by the service. Any status other than full Internet
        /// access, including constrained access, swaps the main content for the no-internet view.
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
        /// Opens the cash-amount picker with the previous amount and the estimated total cast to
        /// int, which truncates any fraction. PagaConAction blocks a second picker until this one
        /// closes or returns a value.
        /// </summary>
        private async void PagaCon(object obj)
        {
            try
            {
                if (!PagaConAction)
                {
                    PagaConAction = true;
                    var popUpEfectivo = new PopUpAddEfectivo(numeroPagaCon, (int)_ViewModel.TotalEstimado);
                    await PopupNavigation.Instance.PushAsync(popUpEfectivo);
                    // Clears the guard when the popup closes without a selection, so the user can
                    // open the picker again.
                    popUpEfectivo.Disappearing += PopUpEfectivo_Disappearing;

                    // The picker returns display text and its numeric value. The text is what
                    // later goes into Pago.pagaCon, and the number is kept only to reopen the
                    // picker with it.
                    popUpEfectivo.efectivoResult += async (montoSelected,montoSelectedNum) =>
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
        /// Marks cash as the chosen method: highlights its frame, shows the pay-with amount frame,
        /// hides the CVV frame and recalculates the total with the cash commission.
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

                // Looks up the commission configured for method 0. If the list has no such entry,
                // reading valor throws, the catch below logs it, and TotalEstimado keeps its
                // previous value.
                _ViewModel.ComisionVelnobex = _ViewModel.Comisiones.Find(c => c.id_metodo_pago == 0).valor;
                // Total is products plus the service fee plus the method commission. For example,
                // products 200, ComisionFavor 35 and a cash commission of 10 give 245.
                _ViewModel.TotalEstimado = _ViewModel.TotalEstimadoPrductos + _ViewModel.ComisionFavor + _ViewModel.ComisionVelnobex;
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PayFavor.xaml.cs", "Efectivo_Tapped"));
            }
        }

        /// <summary>
        /// Bound through CardCommand. With no stored card it opens the payment-methods popup
        /// instead of selecting. With a card it highlights the card option and applies the method-1
        /// commission, but it leaves TypePago unchanged.
        /// </summary>
        private void CardTapped(object obj)
        {
            if (_ViewModel.CardDB == null)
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

            _ViewModel.ComisionVelnobex = _ViewModel.Comisiones.Find(c => c.id_metodo_pago == 1).valor;
            _ViewModel.TotalEstimado = _ViewModel.TotalEstimadoPrductos + _ViewModel.ComisionFavor + _ViewModel.ComisionVelnobex;
        }

        /// <summary>
        /// The guard is cleared as soon as PushAsync completes, not when the popup closes, so it
        /// only blocks taps that arrive during the push itself.
        /// </summary>
        private async void OpenPaymentMethods(object obj)
        {
            if (!openCards)
            {
                openCards = true;
                var PaymentMethods = new PaymentMethods();
                // When the payment-methods popup closes, the favorite card is reloaded, so a card
                // added there becomes selectable on this page.
                PaymentMethods.Disappearing += (o, e)=>{
                    RefreshCard();
                };
                await PopupNavigation.Instance.PushAsync(PaymentMethods);
                openCards = false;
            }
        }

        /// <summary>
        /// Reloads the favorite card from the view model. CardIsSelected and ShowAddCard are always
        /// set as opposites, so the UI shows either the card or the add-card prompt.
        /// </summary>
        private void RefreshCard()
        {
            try
            {
                _ViewModel.CardDB = _ViewModel.SetFavoriteCard();
                _ViewModel.CardIsSelected = _ViewModel.CardDB != null;
                _ViewModel.ShowAddCard = _ViewModel.CardDB == null;
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PayFavor.xaml.cs", "RefreshCard"));
            }
        }

        /// <summary>
        /// Sets TypePago to card and updates the highlight and the CVV frame. Unlike CardTapped, it
        /// does not recompute the commission or the total.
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

        /// <summary>
        /// The terminal option needs neither a pay-with amount nor a CVV, so both frames are hidden
        /// before the method-4 commission is applied.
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

                _ViewModel.ComisionVelnobex = _ViewModel.Comisiones.Find(c => c.id_metodo_pago == 4).valor;
                _ViewModel.TotalEstimado = _ViewModel.TotalEstimadoPrductos + _ViewModel.ComisionFavor + _ViewModel.ComisionVelnobex;
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PayFavor.xaml.cs", "Terminal_Tapped"));
            }
        }

        /// <summary>
        /// Starts removing this popup without awaiting it. BackAction stays set afterwards, so
        /// later calls do nothing.
        /// </summary>
        private void Back(object obj)
        {
            try
            {
                if (!BackAction)
                {
                    BackAction = true;
                    PopupNavigation.Instance.RemovePageAsync(this);
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PayFavor.xaml.cs", "Back"));
            }
        }

        /// <summary>
        /// Confirm flow. It checks that cost and commission loaded, that the user has a phone
        /// number, that a payment method was chosen and that the total fits that method's limits.
        /// Then it fills the payment data and shows the countdown popup.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ConfirmAction)
                {
                    ConfirmAction = true;


                    // These flags come from the view model's cost and commission loading. If
                    // either failed, the order is not sent and the guard is released right away.
                    if (!_ViewModel.CostoValid || !_ViewModel.ComisionValid)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al calcular el costo de envio, reintenta más tarde.", Type.Error));
                        ConfirmAction = false;
                        return;
                    }

                    
                    // Without a phone number the flow stops here and ConfirmAction stays set until
                    // the phone popup disappears. The valid callback re-enters this method to run
                    // the checks again.
                    if(string.IsNullOrEmpty(AppEnvironment.MiUsuario.Usuario.celular))
                    {
                        var popTel = new RequestPhoneV2();
                        popTel.valid += () =>
                        {
                            Button_Clicked(null, null);
                        };
                        popTel.Disappearing += RequestPhone_Disappearing;

                        await PopupNavigation.Instance.PushAsync(popTel);

                        return;
                    }

                    // ValidationsAsync may also fill TypePago from the view model default, and
                    // MontosValid checks the limits against whichever method results.
                    if (await ValidationsAsync())
                    {
                        if (!await MontosValid())
                        {
                            ConfirmAction = false;
                            return;
                        }

                        // Copies the chosen method, totals, pay-with text, distance and ETA into
                        // the favor record. Only after this does the countdown popup decide
                        // whether the record is sent.
                        if (TypeService.Equals(0))//Es favor
                        {
                            FavorClienteRegistro.Pago.id_metodo_pago = TypePago;
                            FavorClienteRegistro.Pago.costoEstimadoTotal = _ViewModel.TotalEstimado;
                            FavorClienteRegistro.Pago.costoEnvio = _ViewModel.ComisionFavor;
                            FavorClienteRegistro.Pago.pagaCon = pagarasCon.Text;
                            FavorClienteRegistro.distanciaEnvio = _ViewModel.DistanciaEnvio;
                            FavorClienteRegistro.eta = _ViewModel.ETA;

                            var pageTimer = new PopUpTimerPedido("Su favor se está enviando...", "Continuar con mi favor");
                            await PopupNavigation.Instance.PushAsync(pageTimer);
                            // The handlers are attached after the popup is pushed. Closing the
                            // popup releases ConfirmAction, and its CancelPedido event carries the
                            // decision to PageTimer_SendFavor.
                            pageTimer.Disappearing += PageTimer_Disappearing;
                            pageTimer.CancelPedido += PageTimer_SendFavor;
                        }
                        else//Es envio
                        {
                            // The delivery record stores the total in costoTotal, while the favor
                            // record uses costoEstimadoTotal.
                            EnvioClienteRegistro.Pago.id_metodo_pago = TypePago;
                            EnvioClienteRegistro.Pago.costoEnvio = _ViewModel.ComisionFavor;
                            EnvioClienteRegistro.Pago.costoTotal = _ViewModel.TotalEstimado;
                            EnvioClienteRegistro.Pago.pagaCon = pagarasCon.Text;
                            EnvioClienteRegistro.eta = _ViewModel.ETA;
                            EnvioClienteRegistro.distanciaEnvio = _ViewModel.DistanciaEnvio;

                            var pageTimer = new PopUpTimerPedido("Su favor se está enviando...", "Continuar con mi envio");
                            await PopupNavigation.Instance.PushAsync(pageTimer);
                            pageTimer.Disappearing += PageTimer_Disappearing;
                            pageTimer.CancelPedido += PageTimer_SendEnvio;
                        }

                        
                    }
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PayFavor.xaml.cs", "Button_Clicked"));
            }
        }

        private void RequestPhone_Disappearing(object sender, EventArgs e)
        {
            ConfirmAction = false;
        }

        /// <summary>
        /// Compares TotalEstimado with the minimum and maximum configured for the chosen method.
        /// Both bounds are inclusive, so a total equal to the maximum passes. A method with no
        /// configured entry, or any other TypePago value, also passes. For example, with a maximum
        /// of 2000, a total of 2150 shows a warning and returns false.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> MontosValid()
        {
            switch (TypePago)
            {
                case 0://Efectivo
                    var efectivo = _ViewModel.MetodosPago.Find(x => x.id_metodo_pago == 0);
                    if (efectivo != null)
                    {
                        if (_ViewModel.TotalEstimado > efectivo.montoMaximo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog($"Has excedido el monto máximo de compra para pago en efectivo. El monto máximo es de ${efectivo.montoMaximo}", Type.Warning));
                            return false;
                        }
                        if (_ViewModel.TotalEstimado < efectivo.montoMinimo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog($"El monto mínimo para compras en efectivo es de ${efectivo.montoMinimo} pesos.", Type.Warning));
                            return false;
                        }
                    }
                    break;
                case 1://Tarjeta
                    var tarjeta = _ViewModel.MetodosPago.Find(x => x.id_metodo_pago == 1);
                    if (tarjeta != null)
                    {
                        if (_ViewModel.TotalEstimado > tarjeta.montoMaximo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog($"Has excedido el monto máximo de compra para pago con tarjeta. El monto máximo es de ${tarjeta.montoMaximo}", Type.Warning));
                            return false;
                        }
                        if (_ViewModel.TotalEstimado < tarjeta.montoMinimo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog($"El monto mínimo para compras con pago con tarjeta es de ${tarjeta.montoMinimo} pesos.", Type.Warning));
                            return false;
                        }
                    }
                    break;
                case 4://Terminal
                    var terminal = _ViewModel.MetodosPago.Find(x => x.id_metodo_pago == 4);
                    if (terminal != null)
                    {
                        if (_ViewModel.TotalEstimado > terminal.montoMaximo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog($"Has excedido el monto máximo de compra para pago con terminal. El monto máximo es de ${terminal.montoMaximo}", Type.Warning));
                            return false;
                        }
                        if (_ViewModel.TotalEstimado < terminal.montoMinimo)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog($"El monto mínimo para compras con pago con terminal es de ${terminal.montoMinimo} pesos.", Type.Warning));
                            return false;
                        }
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Acts only when the countdown reports Enviar. On success, GoToHome clears every popup,
        /// including the loader. On failure, the loader is removed here, an error is shown and both
        /// guards are released so the user can retry.
        /// </summary>
        private async void PageTimer_SendEnvio(PopUpTimerPedido.CancelarPedido obj)
        {
            try
            {
                if (obj == PopUpTimerPedido.CancelarPedido.Enviar && !SendEnvio)
                {
                    SendEnvio = true;
                    //Popup de carga
                    var loader = Methods.Loader();
                    await PopupNavigation.Instance.PushAsync(loader);

                    var response = await CoreController.SendEnvio(EnvioClienteRegistro);

                    // A send counts as successful only when the call itself succeeded and the
                    // server's boolean result is true.
                    if (response.IsSuccess() && response.Result.Result)
                    {
                        GoToHome();
                    }
                    else
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al enviar el favor.", Type.Error));
                        ConfirmAction = false;
                        SendEnvio = false;
                    }
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PayFavor.xaml.cs", "PageTimer_SendEnvio"));
                ConfirmAction = false;
                SendEnvio = false;
            }
        }

        /// <summary>
        /// Pushes the accepted-order page onto the normal navigation stack on the main thread. It
        /// then pops all popups, which removes this page, the loader and any others, and finally
        /// releases ConfirmAction.
        /// </summary>
        public void GoToHome()
        {
            try
            {
                AcceptedPageFavor acceptedPage = new AcceptedPageFavor();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PushAsync(acceptedPage);
                    await PopupNavigation.Instance.TryPopAllAsync();
                    ConfirmAction = false;
                });
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PayFavor.xaml.cs", "GoToHome"));
            }
            
        }

        private void PageTimer_Disappearing(object sender, EventArgs e)
        {
            ConfirmAction = false;
        }

        /// <summary>
        /// Same flow as PageTimer_SendEnvio, except that article photos are uploaded before the
        /// favor record is posted.
        /// </summary>
        private async void PageTimer_SendFavor(PopUpTimerPedido.CancelarPedido evt)
        {
            try
            {
                if (evt == PopUpTimerPedido.CancelarPedido.Enviar && !SendFavor)
                {
                    SendFavor = true;
                    //Popup de carga
                    var loader = Methods.Loader();
                    await PopupNavigation.Instance.PushAsync(loader);
                    // Uploads run first, so each article's foto field holds the uploaded result
                    // before the record is serialized and sent.
                    await UploadPhotosArticulos();
                    var response = await CoreController.SendFavor(FavorClienteRegistro);

                    if (response.IsSuccess() && response.Result.Result)
                    {
                        GoToHome();
                    }
                    else
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al enviar el favor.", Type.Error));
                        ConfirmAction = false;
                        SendFavor = false;
                    }
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PayFavor.xaml.cs", "PageTimer_SendFavor"));
                ConfirmAction = false;
                SendFavor = false;
            }
        }

        /// <summary>
        /// Uploads the bytes of each article that has a photo, named from the article name, a
        /// timestamp and .png. A failed response leaves that article's foto unchanged. An exception
        /// stops the remaining uploads but is only logged, so the favor is still sent.
        /// </summary>
        private async System.Threading.Tasks.Task UploadPhotosArticulos()
        {
            try
            {
                foreach (var itemPhoto in FavorClienteRegistro.Articulos)
                {
                    if (itemPhoto.fotoByte != null)
                    {
                        var response = await ArchivosController.SendImageArticle(itemPhoto.nombre + DateTime.Now.ToString("ddMyyyy_HHmmss") + ".png", itemPhoto.fotoByte);
                        if (response.IsSuccess())
                        {
                            itemPhoto.foto = response.Result.Result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PayFavor.xaml.cs", "UploadPhotosArticulos"));
            }
        }

        /// <summary>
        /// Fails only when neither the page selection nor the view model's TypePagoEfectivo default
        /// is set. Otherwise an unset TypePago falls back to that default. An exception returns
        /// false without resetting ConfirmAction.
        /// </summary>
        async System.Threading.Tasks.Task<bool> ValidationsAsync()
        {
            try
            {
                if (TypePago.Equals(-1) && _ViewModel.TypePagoEfectivo.Equals(-1))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona un método de pago.", Type.Error));
                    ConfirmAction = false;
                    return false;
                }

                if (TypePago.Equals(-1)) TypePago = _ViewModel.TypePagoEfectivo;
                return true;
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PayFavor.xaml.cs", "Validations"));
                return false;
            }
        }

        /// <summary>
        /// Each command property returns early when given the value it already holds, so
        /// OnPropertyChanged fires only on an actual change.
        /// </summary>
        public ICommand BackCommand
        {
            get
            {
                return backCommand;
            }
            set
            {
                if (object.Equals(backCommand, value))
                    return;
                backCommand = value;
                OnPropertyChanged("BackCommand");
            }
        }

        public ICommand CardCommand
        {
            get { return cardCommand; }
            set
            {
                if (object.Equals(cardCommand, value))
                    return;
                cardCommand = value;
                OnPropertyChanged("CardCommand");
            }
        }

        public ICommand PagaConCommand
        {
            get { return pagaConCommand; }
            set
            {
                if (object.Equals(pagaConCommand, value))
                    return;
                pagaConCommand = value;
                OnPropertyChanged("PagaConCommand");
            }
        }

        /// <summary>
        /// Follows the same pattern as the other commands, but the constructor assigns nothing to
        /// it, so it holds null unless something else sets it.
        /// </summary>
        public ICommand ShakeCommand
        {
            get { return shakeCommand; }
            set
            {
                if (object.Equals(shakeCommand, value))
                    return;
                shakeCommand = value;
                OnPropertyChanged("ShakeCommand");
            }
        }

    }
}
