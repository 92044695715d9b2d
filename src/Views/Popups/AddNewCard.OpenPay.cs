/*
 * Collects a cardholder name, card number, expiry and CVV in a popup, either typed or filled from
 * a card scanner via MessagingCenter, then validates them and adds a new card or edits an existing
 * one. The constructor binds an AddCardViewModel, shows or hides the no-internet panel, subscribes
 * to scanner results and chains the entries. Save_Clicked checks connectivity, a shipping address,
 * the fields, the expiry and the CVV length, then hands off to EditCard or SaveCard. SaveCard's
 * confirm handler may create a customer, tokenizes the card through OpenPayController, registers
 * the token through CoreController and appends the result to
 * AppEnvironment.LogInCliente.MisTarjetas. Flags on the page debounce taps and keep one confirm
 * dialog open at a time, and the CVV and card-number lengths are set from the shown card image
 * before validation reads them.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using System.Threading.Tasks;
using Velnobex.ViewModels;
using Velnobex.Models;
using static Velnobex.Models.CreditCard;
using Velnobex.Singleton;
using Velnobex.OpenPay.Clases;
using Velnobex.OpenPay;
using Velnobex.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velnobex.Controller;
using Velnobex.DAO;
using Xamarin.Essentials;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddNewCard : PopupPage
    {
        /// <summary>
        /// Set when EditCard, SaveCard or Back pushes a confirm dialog, and cleared by that
        /// dialog's outcome or by OnAppearing, so a second dialog cannot stack on the first.
        /// </summary>
        bool isPageOpen = false;
        /// <summary>
        /// Set and cleared within the same synchronous ScanCard call, so it only blocks re-entry
        /// during that call.
        /// </summary>
        bool isScanOpen = false;
        AddCardViewModel _AddCardViewModel;
        /// <summary>
        /// Re-entry guard for btnTryConnection_Clicked.
        /// </summary>
        private bool ActionTryConnect;

        bool _edit;

        /// <summary>
        /// Card being edited; null in add mode, and read by EditCardOP for its CardId.
        /// </summary>
        InfoCard _info;

        /// <summary>
        /// Debounce for Save_Clicked; each exit path that starts a save attempt sets it back to
        /// true.
        /// </summary>
        bool saveCardButtonEnabled = true;
        /// <summary>
        /// Keeps SaveCard's Confirm handler from running again while a save is still in progress.
        /// </summary>
        bool confirmSaveCardBtnEnabled = true;

        OpenPayMethods payMethods = new OpenPayMethods();
        Methods methods = new Methods();

        /// <summary>
        /// Expected CVV length (3 or 4). It stays 0 until EnhancedEntry_Focused or
        /// SetDataFromScanner sets it, and Save_Clicked compares the CVV length against it.
        /// </summary>
        int maxLenght;
        /// <summary>
        /// Digit count SaveCard requires. Only the 4-digit-CVV branch changes it, to 15; the
        /// 3-digit branch leaves it as it is.
        /// </summary>
        int maxLenghtCardNumber = 16;

        /// <summary>
        /// Set by Save_Clicked through ExistsDefaultAddress; AddClient reads its city, postal code,
        /// colonia and state.
        /// </summary>
        private DireccionCliente Direccion;

        #region comando
        private System.Windows.Input.ICommand kit;
        public System.Windows.Input.ICommand ScanCardCommand
        {
            get { return kit; }
            set
            {
                // Skips the change notification when the same command is assigned again.
                if (object.Equals(kit, value))
                    return;
                kit = value;
                OnPropertyChanged("ScanCardCommand");
            }
        }
        #endregion

        /// <summary>
        /// When edit is true, creditCard must be non-null because its name, number and expiry are
        /// read right away.
        /// </summary>
        public AddNewCard(bool edit, InfoCard creditCard = null)
        {
            InitializeComponent();
            // Tapping outside does not close the popup, so leaving goes through Back and its
            // confirm dialog.
            CloseWhenBackgroundIsClicked = false;
            ScanCardCommand = new Command(ScanCard);
            _edit = edit;
            _info = creditCard;
            _AddCardViewModel = new AddCardViewModel();
            BindingContext = _AddCardViewModel;

            // Connectivity is checked only once here; btnTryConnection_Clicked and Save_Clicked
            // check it again later.
            if (Connectivity.NetworkAccess != NetworkAccess.None)
            {
                stackMain.IsVisible = true;
                stackNoInternet.IsVisible = false;
            }
            else
            {
                stackMain.IsVisible = false;
                stackNoInternet.IsVisible = true;
            }
            if (edit)
            {
                lblTitle.Text = "Editar tarjeta";
                btnSave.Text = "Guardar Cambios";

                // In edit mode the number and holder name are locked; the expiry is prefilled and
                // the CVV must be typed again.
                entryCard.IsEnabled = false;
                entryName.IsEnabled = false;

                _AddCardViewModel.NameClient = creditCard.Name;
                _AddCardViewModel.CardNumber = creditCard.NumberCard;
                _AddCardViewModel.Expiration = creditCard.ExpiredDate;
            }
            ListenerScanner();
            SetKeyBoardAction();
            entryCard.TextChanged += EntryCard_TextChanged;
        }

        /// <summary>
        /// Shows the card image while the number entry has text, and the placeholder animation when
        /// it is empty.
        /// </summary>
        private void EntryCard_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                ImgCard.IsVisible = false;
                anim2.IsVisible = true;
            }
            else
            {
                ImgCard.IsVisible = true;
                anim2.IsVisible = false;
            }
        }

        void ListenerScanner()
        {
            // The subscription lasts until OnDisappearing removes it; each ScanFinished message
            // carries the scanned CardInfoScanner.
            MessagingCenter.Subscribe<CardInfoScanner>(this, "ScanFinished", (card) =>
            {
                SetDataFromScanner(card);
            });
        }

        void SetDataFromScanner(CardInfoScanner card)
        {
            // Sets the CVV limits from the displayed card image, using the same rule as
            // EnhancedEntry_Focused, before the scanned values are copied in.
            if (ImgCard.Source.ToString().Equals("File: americanE.png"))
            {
                entryCvv.MaxLength = 4;
                maxLenght = 4;
                maxLenghtCardNumber = 15;
                entryCvv.Placeholder = "Ej. 1234";
            }
            else
            {
                entryCvv.MaxLength = 3;
                maxLenght = 3;
                entryCvv.Placeholder = "Ej. 123";
            }


            _AddCardViewModel.NameClient = card.CardholderName;

            _AddCardViewModel.CardNumber = GetFormatNumberCard(card.CardNumber);

            _AddCardViewModel.Cvc = card.Cvv;
            // Scanner month and year are numbers; GetFormatDate turns them into the MM/YY text
            // that validation and CreateCard split on '/'.
            _AddCardViewModel.Expiration = GetFormatDate(card.ExpiryMonth.ToString(), card.ExpiryYear.ToString());
            ImgCard.IsVisible = true;
            anim2.IsVisible = false;
        }


        /// <summary>
        /// Groups digits as 4-4-4-4, or 4-4-4-3 for 15 digits: "378282246310005" becomes "3782 8224
        /// 6310 005". Input shorter than 15 characters, or null, makes Substring throw, and the
        /// catch returns the input as it came. Digits beyond the sixteenth are dropped.
        /// </summary>
        string GetFormatNumberCard(string numberCard)
        {
            string cardNumberFormat = "";
            int digitCount = 4;
            try
            {
                string part1 = numberCard.Substring(0, digitCount);
                string part2 = numberCard.Substring(4, digitCount);
                string part3 = numberCard.Substring(8, digitCount);

                if (numberCard.Length == 15)
                {
                    digitCount = 3;
                }
                string part4 = numberCard.Substring(12, digitCount);

                cardNumberFormat = part1 + " " + part2 + " " + part3 + " " + part4;
            }
            catch (Exception)
            {
                cardNumberFormat = numberCard;
                return cardNumberFormat;
            }
            return cardNumberFormat;
        }

        /// <summary>
        /// Pads a one-digit month and keeps the last two digits of a four-digit year: "3" and
        /// "2027" give "03/27". A year of any other length is kept as it is.
        /// </summary>
        string GetFormatDate(string month, string year)
        {
            if (month.Length == 1)
            {
                month = "0" + month;
            }
            if (year.Length == 4)
            {
                year = year.Substring(2, 2);
            }
            return month + "/" + year;
        }

        /// <summary>
        /// Starts capture on the platform ICardService. The returned values are not used here; the
        /// fields are filled when a ScanFinished message reaches ListenerScanner.
        /// </summary>
        void ScanCard(object obj)
        {
            if (!isScanOpen)
            {
                isScanOpen = true;
                DependencyService.Get<ICardService>().StartCapture();                
                DependencyService.Get<ICardService>().GetCardNumber();
                DependencyService.Get<ICardService>().GetCardHolderName();

                isScanOpen = false;
            }
        }

        void SetKeyBoardAction()
        {
            // Chains the custom entries so the keyboard's Next key moves name → card → date → CVV;
            // the CVV entry keeps its default return key.
            entryName.NextEntry = entryCard;
            entryCard.NextEntry = entryDate;
            entryDate.NextEntry = entryCvv;
            entryName.ReturnType = ReturnType.Next;
            entryCard.ReturnType = ReturnType.Next;
            entryDate.ReturnType = ReturnType.Next;
        }

        /// <summary>
        /// Checks run in this order: connectivity, shipping address, the debounce flag, non-empty
        /// fields, expiry, CVV length, then edit or add.
        /// </summary>
        async void Save_Clicked(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                stackMain.IsVisible = false;
                stackNoInternet.IsVisible = true;
            }
            else
            {
                // An address is required in both modes, because AddClient needs it when a payment
                // customer has to be created.
                Direccion = ExistsDefaultAddress();
                if (Direccion == null)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Sin direcciones de envío registradas", Type.Warning, true));
                    await Task.Delay(300);
                    saveCardButtonEnabled = true;
                    return;
                }

                if (saveCardButtonEnabled)
                {
                    saveCardButtonEnabled = false;
                    if (string.IsNullOrWhiteSpace(_AddCardViewModel.NameClient) || string.IsNullOrWhiteSpace(_AddCardViewModel.CardNumber) ||
                    string.IsNullOrWhiteSpace(_AddCardViewModel.Cvc) || string.IsNullOrWhiteSpace(_AddCardViewModel.Expiration))
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Debes llenar todos los campos", Type.Warning, false));
                        await Task.Delay(300);
                        saveCardButtonEnabled = true;
                    }
                    else
                    {
                        // Expiry is parsed as "MM/YY". Month 13 or more is rejected. The year is
                        // compared with the current two-digit year, so in 2025 "05/24" is rejected
                        // and "01/25" passes, because the month is not compared against the
                        // current month.
                        string[] vs = _AddCardViewModel.Expiration.Split("/".ToCharArray());
                        int month = Convert.ToInt32(vs[0]);
                        // Current year text minus its first two characters: 2025 gives "25", then
                        // 25.
                        int year = Convert.ToInt32(DateTime.Now.Year.ToString().Substring(2) ?? "");
                        if (month > 12)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Verifica que tus datos sean correctos.\nLa fecha debe ser una fecha valida", Type.Warning, false));
                            saveCardButtonEnabled = true;
                        }
                        else if (Convert.ToInt32(vs[1]) < year)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Verifica que tus datos sean correctos.\nLa fecha debe ser una fecha valida", Type.Warning, false));
                            saveCardButtonEnabled = true;
                        }
                        else
                        if (!_AddCardViewModel.Cvc.Length.Equals(maxLenght))
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Verifica que tus datos sean correctos\nEl Código es incorrecto", Type.Warning, false));
                            saveCardButtonEnabled = true;
                        }
                        else
                        {
                            // EditCard and SaveCard are async void and are not awaited, so the
                            // delay and flag reset below run while their dialogs are still open.
                            if (_edit)
                            {
                                EditCard();
                            }
                            else
                            {
                                SaveCard();
                            }
                            await Task.Delay(300);
                            saveCardButtonEnabled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then sends the edit through EditCardOP. On success it closes both
        /// popups and broadcasts RefreshCardList. On failure an error alert is pushed over the
        /// still-open confirm dialog.
        /// </summary>
        async void EditCard()
        {
            if (!isPageOpen)
            {
                isPageOpen = true;
                ConfirmDialog page = new ConfirmDialog("¿Estás seguro de editar la tarjeta \n" + _AddCardViewModel.CardNumber + " + ?");

                await Navigation.PushPopupAsync(page);

                // The handler is attached after the dialog has been pushed; it runs on each
                // Confirm event the dialog raises.
                page.Confirm += async (ev) =>
                {
                    if (ev == Evento.Si)
                    {
                        if (await EditCardOP())
                        {

                            await page.Navigation.PopPopupAsync();
                            await Navigation.PopPopupAsync();
                            // Subscribers of RefreshCardList reload the card list; the payload is
                            // a new, empty PaymentMethodsViewModel.
                            MessagingCenter.Send<PaymentMethodsViewModel>(new PaymentMethodsViewModel(), "RefreshCardList");
                            isPageOpen = false;
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Error al guardar la tarjeta, reintente más tarde", Type.Error, false));
                        }

                    }
                    else
                    {
                        // "No" closes the confirm dialog and this popup without awaiting either.
                        page.Navigation.PopPopupAsync();
                        Navigation.PopPopupAsync();
                        isPageOpen = false;
                    }
                };
            }
        }
        /// <summary>
        /// Validates the digit count, shows a masked confirmation, and on "Yes" tokenizes and
        /// registers the card, then updates the cached card list.
        /// </summary>
        async void SaveCard()
        {
            
            // With spaces removed, the number must have maxLenghtCardNumber digits: 16 normally,
            // or 15 once a 4-digit-CVV card was detected.
            if (!_AddCardViewModel.CardNumber.Replace(" ", "").Length.Equals(maxLenghtCardNumber))
            {

                await PopupNavigation.Instance.PushAsync(new AlertDialog("Verifica que tus datos sean correctos\nEl número de la tarjeta tiene un formato incorrecto.", Type.Error, false));
                await Task.Delay(300);
                saveCardButtonEnabled = true;
            }
            else
            {
                if (!isPageOpen)
                {
                    isPageOpen = true;

                    // The confirmation shows the digits from position 12 on: "3782 8224 6310 005"
                    // gives "****** 005", and 16 digits show the last four.
                    int dig = 4;
                    if (_AddCardViewModel.CardNumber.Replace(" ", "").Length == 15)
                    {
                        dig = 3;
                    }
                    ConfirmDialog page = new ConfirmDialog("¿Estás seguro de guardar la tarjeta \n****** " + _AddCardViewModel.CardNumber.Replace(" ", "").Substring(12,dig) + "?");

                    await Navigation.PushPopupAsync(page);
                    await Task.Delay(300);
                    // Both flags are reset once the dialog is up, so further taps are then guarded
                    // by isPageOpen and the Confirm handler's own flag.
                    confirmSaveCardBtnEnabled = true;
                    saveCardButtonEnabled = true;
                    // The loader is created up front, pushed only on "Yes", and removed at the end
                    // of the handler on both branches.
                    Rg.Plugins.Popup.Pages.PopupPage loader = Methods.Loader();

                    page.Confirm += async (ev) =>
                    {
                        if (!confirmSaveCardBtnEnabled)
                            return;

                        confirmSaveCardBtnEnabled = false;

                        if (ev == Evento.Si)
                        {
                            await PopupNavigation.Instance.PushAsync(loader, true);
                            Navigation.RemovePopupPageAsync(page);
                            // A payment customer is created only when neither the singleton nor
                            // the user has an id; the bool AddClient returns is not checked.
                            if (SingletonClass.getInstance.id_OpenPay == null && AppEnvironment.MiUsuario.openpayId == null)
                                await AddClient();

                            try
                            {
                                var request = await OpenPayController.CreateInstance();
                                // The raw card data goes only into the token request;
                                // CoreController receives the returned token.
                                var response = await request.CreateToken(CreateCard());
                                
                                if (response != null)
                                {
                                    // Sets the token's Favorite flag before registration; the same
                                    // flag is stored on the cached card below.
                                    SetNewCardAsFavorite(response, checkMetodo.IsChecked);
                                    // Prefers the singleton's id and falls back to the user's
                                    // openpayId.
                                    var transaction = await CoreController.AddCardFromToken(SingletonClass.getInstance.id_OpenPay == null ? AppEnvironment.MiUsuario.openpayId : SingletonClass.getInstance.id_OpenPay, response);
                                    
                                    if (transaction.IsSuccess())
                                    {
                                        // Success needs both IsSuccess and a non-null
                                        // Result.Result. Otherwise the Log text, or a fallback
                                        // message, is shown.
                                        if (transaction?.Result?.Result != null)
                                        {
                                            PaymentMethodsViewModel paymentMethodsViewModel = new PaymentMethodsViewModel();
                                            
                                            Navigation.RemovePopupPageAsync(this);
                                            PopupNavigation.Instance.PushAsync(new AlertDialog("Tarjeta agregada correctamente", Type.Success, false));                                            
                                            // The cached list is created on demand, then the new
                                            // card is appended so callers see it without a reload.
                                            if (AppEnvironment.LogInCliente.MisTarjetas == null)
                                                AppEnvironment.LogInCliente.MisTarjetas = new System.Collections.Generic.List<OpenPayTarjetas>();
                                            
                                            var card = transaction.Result.Result;
                                            AppEnvironment.LogInCliente.MisTarjetas.Add(new OpenPayTarjetas
                                            {
                                                id_tarjeta = card.Id,
                                                tipo = card.Type,
                                                id_cliente = AppEnvironment.LogInCliente.MiUsuario.id_usuario.ToString(),
                                                favorita = response.Favorite,
                                                numero = card.CardNumber
                                            }) ;
                                        }
                                        else
                                        {
                                            await PopupNavigation.Instance.PushAsync(new AlertDialog(transaction?.Result?.Log ?? "Por el momento el pago con tarjeta no está disponible", Type.Error, false));
                                        }
                                    }
                                    else
                                    {
                                        await PopupNavigation.Instance.PushAsync(new AlertDialog(transaction?.Result?.Log ?? "Por el momento el pago con tarjeta no está disponible", Type.Error, false));
                                    }
                                    
                                }                                
                            }
                            catch (OpenpayException ex)
                            {
                                // Maps the gateway exception to its Causa text, with a generic
                                // message when none is found.
                                var err = OpenPayController.GetError(ex);
                                await PopupNavigation.Instance.PushAsync(new AlertDialog(err?.Causa ?? "Ocurrió un problema al agregar la tarjeta, intentelo más tarde", Type.Error, false));
                            }
                            catch (Exception)
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema al agregar la tarjeta, intentelo más tarde", Type.Error, false));
                            }

                            // Cleared on "Yes" whatever the outcome, so another save can be
                            // confirmed after an error.
                            isPageOpen = false;
                        }
                        else
                        {
                            Navigation.RemovePopupPageAsync(page);
                            isPageOpen = false;
                        }
                        // On the "No" branch the loader was never pushed, so removing it may
                        // throw; the exception is swallowed.
                        try
                        {
                            PopupNavigation.Instance.RemovePageAsync(loader);
                        }
                        catch
                        {

                        }
                        confirmSaveCardBtnEnabled = true;
                    };
                }
            }
        }

        /// <summary>
        /// When checked, clears favorita on the first other favorite found in the cached list. When
        /// unchecked and the cached list exists but is empty, the new card is made favorite anyway.
        /// A null list with the box unchecked leaves it false.
        /// </summary>
        private void SetNewCardAsFavorite(Token addCardOP, bool isFavorite)
        {
            if (isFavorite)
            {
                var otherCard = AppEnvironment.LogInCliente.MisTarjetas?.Find(x => x.favorita && x.id_tarjeta != addCardOP.Id);
                if (otherCard != null)
                {
                    otherCard.favorita = false;
                }
            }
            else
            {
                if (AppEnvironment.LogInCliente.MisTarjetas != null && AppEnvironment.LogInCliente.MisTarjetas.Count == 0)
                {
                    addCardOP.Favorite = true;
                    return;
                }
            }

            addCardOP.Favorite = isFavorite;
        }


        /// <summary>
        /// Builds the tokenization request from the fields: spaces are stripped from the number,
        /// and "03/27" gives month "03" and year "27".
        /// </summary>
        private OPCard CreateCard()
        {
            OPCard card = new OPCard();

            card.CardNumber = _AddCardViewModel.CardNumber.Replace(" ", string.Empty);
            card.HolderName = _AddCardViewModel.NameClient;
            card.Cvv2 = _AddCardViewModel.Cvc;
            card.ExpirationMonth = _AddCardViewModel.Expiration.Split('/')[0];
            card.ExpirationYear = _AddCardViewModel.Expiration.Split('/')[1];

            return card;
        }

        /// <summary>
        /// Builds the customer from the logged-in user and Direccion, which Save_Clicked must have
        /// set. Last name is a single space, Line1 holds the colonia, and the country code is fixed
        /// to "MX".
        /// </summary>
        async Task<bool> AddClient()
        {
            CustomerOP model = new CustomerOP();
            model.name = AppEnvironment.LogInCliente.MiUsuario.Usuario.nombre;
            model.last_name = " ";
            model.phone_number = AppEnvironment.LogInCliente.MiUsuario.Usuario.celular;
            model.email = AppEnvironment.LogInCliente.MiUsuario.Usuario.correo;
            Models.Address address = new Models.Address();
            address.City = Direccion.ciudad;
            address.PostalCode = Direccion.CP;
            address.Line1 = Direccion.colonia;
            address.State = Direccion.estado;
            address.CountryCode = "MX";
            model.address = address;
            return await payMethods.CreateClient(model);
        }

        async Task<bool> EditCardOP()
        {
            AddCardOP c = new AddCardOP();            
            // The number is sent as shown in the entry, spaces included; the client id comes only
            // from the singleton.
            c.card_number = _AddCardViewModel.CardNumber;
            c.idCliente = SingletonClass.getInstance.id_OpenPay;
            c.holder_name = _AddCardViewModel.NameClient;
            c.cvv2 = _AddCardViewModel.Cvc;
            string[] vs = _AddCardViewModel.Expiration.Split("/".ToCharArray());
            c.expiration_month = vs[0];
            c.expiration_year = vs[1];
            c.idCard = _info.CardId;
            return await payMethods.EditCard(c);
        }

        /// <summary>
        /// Joins the first four space-separated groups into the number, so the number must already
        /// be formatted with four groups, as GetFormatNumberCard produces.
        /// </summary>
        async Task<bool> AddCard()
        {
            AddCardOP c = new AddCardOP();
            string[] v = _AddCardViewModel.CardNumber.Split(" ".ToCharArray());
            string card = v[0] + v[1] + v[2] + v[3] ;
            c.card_number = card;

            // Same id preference as SaveCard: singleton id first, then the user's openpayId.
            c.idCliente = SingletonClass.getInstance.id_OpenPay == null ? AppEnvironment.MiUsuario.openpayId : SingletonClass.getInstance.id_OpenPay;
            c.holder_name = _AddCardViewModel.NameClient;
            c.cvv2 = _AddCardViewModel.Cvc;
            string[] vs = _AddCardViewModel.Expiration.Split("/".ToCharArray());
            c.expiration_month = vs[0];
            c.expiration_year = vs[1];
            bool fav = checkMetodo.IsChecked ? true : false;
            return await payMethods.CreateCreditCard(c, fav);
        }

        void CancelTap_Tapped(object sender, EventArgs e)
        {
            Back();
        }

        /// <summary>
        /// Asks before leaving; the message differs by mode. "Yes" pops every popup, this one
        /// included, and "No" closes only the confirm dialog.
        /// </summary>
        void Back()
        {
            string message = "";
            if (_edit)
            {
                message = "Se cancelará el registro de la tarjeta.\n¿Deseas salir?";
            }
            else
            {
                message = "Se cancelará el registro de tu nueva tarjeta.\n¿Deseas salir?";
            }
            if (!isPageOpen)
            {
                isPageOpen = true;
                ConfirmDialog page = new ConfirmDialog(message);

                // The push is not awaited; the Confirm handler is attached right after.
                Navigation.PushPopupAsync(page);
                page.Confirm += (ev) =>
                {
                    if (ev == Evento.Si)
                    {
                        Navigation.PopAllPopupAsync();
                        isPageOpen = false;
                    }
                    else
                    {
                        page.Navigation.PopPopupAsync();
                        isPageOpen = false;
                    }
                };
            }
        }

        /// <summary>
        /// Returns the user's favorite address from the in-memory list. If there is none, it
        /// returns the first address stored in the local database for this user, favorite or not,
        /// and null when there is none there either.
        /// </summary>
        private DireccionCliente ExistsDefaultAddress()
        {
            //Si ya existe la dirección como favorita, regresar y no hacer más pruebas.
            DireccionCliente dir = AppEnvironment.MiUsuario.Direcciones?.Find(x => x.id_cliente == AppEnvironment.MiUsuario.id_usuario && x.favorita);
            if (dir != null)
            {
                return dir;
            }
            else
            {
                //Si aún no existe, buscar en la DB.
                dir = DireccionClienteDAO.Instance.Collection.FindOne(x => x.id_cliente == AppEnvironment.MiUsuario.id_usuario);
                if (dir != null)
                {
                    return dir;                    
                }
                else
                {
                    return null;                    
                }
            }
            
        }

        protected override void OnAppearing()
        {
            // Resets the dialog guard each time the popup reappears, so Back and Save can open
            // their dialogs again.
            isPageOpen = false;
            base.OnAppearing();
        }

        /// <summary>
        /// Sets the CVV length, placeholder and, for a 4-digit-CVV card, the 15-digit number rule
        /// from the currently displayed card image.
        /// </summary>
        private void EnhancedEntry_Focused(object sender, FocusEventArgs e)
        {
            if (ImgCard.Source.ToString().Equals("File: americanE.png"))
            {
                entryCvv.MaxLength = 4;
                maxLenght = 4;
                maxLenghtCardNumber = 15;
                entryCvv.Placeholder = "Ej. 1234";
            }
            else
            {
                entryCvv.MaxLength = 3;
                maxLenght = 3;
                entryCvv.Placeholder = "Ej. 123";
            }

        }

        /// <summary>
        /// Focus moves to the next entry on Completed, matching the NextEntry chain set up in
        /// SetKeyBoardAction.
        /// </summary>
        private void entryName_Completed(object sender, EventArgs e)
        {
            entryCard.Focus();
        }

        private void entryCard_Completed(object sender, EventArgs e)
        {
            entryDate.Focus();
        }

        private void entryDate_Completed(object sender, EventArgs e)
        {
            entryCvv.Focus();
        }

        /// <summary>
        /// Re-checks connectivity and switches between the form and the no-internet panel.
        /// </summary>
        private void btnTryConnection_Clicked(object sender, EventArgs e)
        {
            if (!ActionTryConnect)
            {
                ActionTryConnect = true;
                if (Connectivity.NetworkAccess != NetworkAccess.None)
                {
                    stackMain.IsVisible = true;
                    stackNoInternet.IsVisible = false;
                }
                else
                {
                    stackMain.IsVisible = false;
                    stackNoInternet.IsVisible = true;
                }
                ActionTryConnect = false;
            }
        }

        protected override void OnDisappearing()
        {
            // Matches the subscription made in ListenerScanner, so scans finishing after the popup
            // closes do not update it.
            MessagingCenter.Unsubscribe<CardInfoScanner>(this, "ScanFinished");
            base.OnDisappearing();
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // A right swipe on iOS runs the same cancel flow as the Cancel tap.
            if (e.Direction == SwipeDirection.Right && Device.RuntimePlatform == "iOS")
            {
                Back();
            }
        }
    }
}
