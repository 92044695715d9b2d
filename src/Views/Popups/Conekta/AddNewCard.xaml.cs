/*
 * A popup form that collects a cardholder name, card number, expiry date and CVV, typed by hand or
 * filled from a card scanner, turns them into a Conekta token and registers that token for the
 * current customer. The constructor binds the scan command, chains the keyboard between the
 * entries and subscribes to the "ScanFinished" message, whose card data SetDataFromScanner formats
 * into the entries. Saving runs InfoIsNullOrEmpty, shows a loader popup, creates the token and
 * sends it with the branch id to ConektaController. On success it closes itself and raises
 * GetMyCardsEvent. IsBusy keeps a second tap from starting another scan or save while one is
 * running.
 */
using ConektaSDK;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Controls;
using Velnobex.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups.Conekta
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddNewCard : PopUpRender
    {
        #region "Action Button Scan Card"
            ICommand nho;
            /// <summary>
            /// The setter does nothing when the same command is assigned again. Otherwise it raises
            /// a change notification so that a XAML binding picks up the new command.
            /// </summary>
            public ICommand ScanCardCommand 
            {
                get
                {
                    return nho;
                } 
                set {
                    if(Equals(nho, value))
                    {
                        return;
                    }
                    nho = value;
                    OnPropertyChanged("ScanCardCommand");
                } 
            }
            void ScanCard(object obj)
            {
                // IsBusy is cleared as soon as the three service calls return, so it only blocks
                // overlapping taps during those calls. No value from these calls is used here: the
                // entries are filled later by SetDataFromScanner, when a "ScanFinished" message
                // arrives.
                if (!IsBusy)
                {
                    IsBusy = true;
                    DependencyService.Get<ICardService>().StartCapture();
                    DependencyService.Get<ICardService>().GetCardNumber();
                    DependencyService.Get<ICardService>().GetCardHolderName();
                    IsBusy = false;
                }
            }
            private void UnfocusedEntry(object sender, FocusEventArgs e)
            {
            }
            void ListenerScanner()
            {
                // The subscription is registered once, from the constructor, with this page as the
                // subscriber. Each scan result published under "ScanFinished" goes through
                // SetDataFromScanner.
                MessagingCenter.Subscribe<Models.CardInfoScanner>(this, "ScanFinished", (card) =>
                {
                    SetDataFromScanner(card);
                });
            }

            private void SetDataFromScanner(Models.CardInfoScanner card)
            {
                // An exception in any assignment is swallowed. Entries set before it stay filled,
                // and the card image and animation are left as they were.
                try
                {
                    entryName.Text = card.CardholderName;
                    entryCard.Text = GetFormatNumberCard(card.CardNumber);
                    entryCvv.Text = card.Cvv;
                    entryDate.Text = GetFormatDate(card.ExpiryMonth.ToString(), card.ExpiryYear.ToString());

                    // The card image is shown and the animation hidden only after all four entries
                    // were set without error.
                    ImgCard.IsVisible = true;
                    anim2.IsVisible = false;
                }catch(Exception ex)
                {
                }
            }

            /// <summary>
            /// Splits the number into blocks of four separated by spaces. "4242424242424242"
            /// becomes "4242 4242 4242 4242". A 15-digit number gets a three-digit last block, so
            /// "378282246310005" becomes "3782 8224 6310 005". Input shorter than 16 that is not 15
            /// digits makes Substring throw, and the raw input is returned. Digits past the
            /// sixteenth are dropped.
            /// </summary>
            private string GetFormatNumberCard(string numberCard)
            {
                string textSend = "";
                int take = 4;

                try
                {
                    string x = numberCard.Substring(0, take);
                    string x2 = numberCard.Substring(4, take);
                    string x3 = numberCard.Substring(8, take);
                    if(numberCard.Length == 15)
                    {
                        take = 3;
                    }
                    string x4 = numberCard.Substring(12, take);

                    textSend = x + " " + x2 + " " + x3 + " " + x4;
                }
                catch (Exception ex)
                {
                    textSend = numberCard;
                    return textSend;
                }

                return textSend;
            }

            /// <summary>
            /// Pads a one-digit month and cuts a four-digit year to its last two digits: "3" and
            /// "2027" give "03/27". Years of any other length are kept as given.
            /// </summary>
            private string GetFormatDate(string month, string year)
            {
                if (month.Length == 1)
                {
                    month = "0" + month;
                }

                if (year.Length == 4)
                {
                    year = year.Substring(2, 2);
                }

                return (month + "/" + year);
            }

            //Apenas se presiona algo en el entry, ocurre un cambio
            private void EntryCard_TextChanged(object sender, TextChangedEventArgs e)
            {
            }
        #endregion

        public event GetMyCards GetMyCardsEvent;
        //Variable interna
        private int maxLenght;
        private int maxLenghtCardNumber = 16;    

        //Constructor
        public AddNewCard()
        {
            InitializeComponent();
            ScanCardCommand = new Command(ScanCard);
            entryCard.TextChanged += EntryCard_TextChanged;
            SetKeyBoardAction();
            ListenerScanner();
        }

        //Evento Completed del entry name
        private void entryName_Completed(object sender, EventArgs e)
        {
            entryCard.Focus();
        }
        //Evento Completed del entry card
        private void entryCard_Completed(object sender, EventArgs e)
        {
            entryDate.Focus();
        }
        //Evento Completed del entry Date
        private void entryDate_Completed(object sender, EventArgs e)
        {
            entryCvv.Focus();
        }
        //Evento Tap del Icono de Cancelar
        private async void CancelTap_Tapped(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
        }
        //Evento de Focused en los entrys
        private void EnhancedEntry_Focused(object sender, FocusEventArgs e)
        {
        }
        //Evento de click en el boton guardar
        async void btnSave_Clicked(object sender,EventArgs e)
        {
            // Ignores taps while a save is already in progress.
            if (IsBusy) return;
            IsBusy = true;
            #region "Peticion"
            var loader = Methods.Loader();
            JObject response = null;
            try
            {
                //Validaciones basicas para nulls y vacios
                if (await InfoIsNullOrEmpty())
                {
                    // A warning alert has already been shown and focus moved to the field. The
                    // loader was not pushed yet, so there is nothing to remove.
                    IsBusy = false;
                    return;
                }
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader);
                // The expiry entry is split on '/': the first part is the month, and the second
                // part gets "20" prepended, so "03/27" gives "03" and "2027". Text without '/'
                // throws here while response is still null, so CatchError shows no alert.
                Card card = new Card(entryName.Text.Trim(), entryCard.Text.Trim(), entryCvv.Text.Trim(), entryDate.Text.Split('/')[0], "20" + entryDate.Text.Split('/')[1]);
                // Every platform other than Android is reported as "iOS".
                response = await new Token().Create(card, Device.RuntimePlatform == Device.Android ? "Android" : "iOS");
                var reponseJson = JsonConvert.SerializeObject(response);
                // If the response has no "id", the indexer gives null and ToString throws. The
                // catch then passes this response to CatchError, which shows its error message.
                if (!String.IsNullOrEmpty(response["id"].ToString()))
                {
                    var body = new
                    {
                        token = response["id"].ToString(),
                        type = "card",
                        id_sucursal = AppEnvironment.IdSuc
                    };
                    var respon = await ConektaController.AddCardClient(AppEnvironment.MiUsuario.id_customer_conekta, body);
                    // The card is accepted only when the outer call, the inner result and its
                    // payload all indicate success.
                    if (respon.IsSuccess() && respon.Result.IsSuccess() && respon.Result.Result != null)
                    {
                        var result = JsonConvert.SerializeObject(respon.Result.Result);
                        // The form is closed first, and then any GetMyCardsEvent subscribers are
                        // notified.
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
                        GetMyCardsEvent?.Invoke();
                    }
                }
            }
            catch (Exception ex)
            {
                CatchError(response);
            }
            #endregion
            finally
            {
                IsBusy = false;
            }
            // Reached after success, a failed add or a caught exception. It is not reached after
            // the early validation return, because that path never pushed the loader.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader);
        }

        /// <summary>
        /// Reads the error fields of a Conekta response, but only message_to_purchaser is shown, in
        /// an error alert. If any of the four fields is missing, the exception is swallowed and no
        /// alert appears.
        /// </summary>
        private async void CatchError(JObject response)
        {
            try
            {
                if (response == null) return;
                var type = response["type"].ToString();
                var param = response["param"].ToString();
                var code = response["code"].ToString();
                var message = response["message_to_purchaser"].ToString();
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog(message, Type.Error));
            }
            catch (Exception ex)
            {

            }
        }

        //Vaciones basicas
        private async Task<bool> InfoIsNullOrEmpty()
        {
            #region "Peticion"
            try
            {
                // Checks name, card, date and CVV in that order. The first blank field gets a
                // warning alert and focus, and the method returns true, which stops the save. An
                // exception also returns true, so the save is blocked.
                if (string.IsNullOrWhiteSpace(entryName.Text))
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog("Ingresa un nombre", Type.Warning));
                    entryName.Focus();
                    return true;
                }
                if (string.IsNullOrWhiteSpace(entryCard.Text))
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog("Ingresa número de tarjeta", Type.Warning));
                    entryCard.Focus();
                    return true;
                }
                if (string.IsNullOrWhiteSpace(entryDate.Text))
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog("Ingresa fecha de vencimiento de la tarjeta", Type.Warning));
                    entryDate.Focus();
                    return true;
                }
                if (string.IsNullOrWhiteSpace(entryCvv.Text))
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog("Ingresa el CVV de la tarjeta", Type.Warning));
                    entryCvv.Focus();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                return true;
            }            
        #endregion
        }
     
        async internal void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            #region "Swipped Down"
            // Only a downward swipe closes the popup. Other directions are ignored.
            if (e.Direction == SwipeDirection.Down)
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
            #endregion
        }

        private void SetKeyBoardAction()
        {
            #region "Action Keybord"
            // Chains the Next key from name to card to date to CVV. The CVV entry keeps its
            // default return key because it is the last field.
            entryName.NextEntry = entryCard;
            entryCard.NextEntry = entryDate;
            entryDate.NextEntry = entryCvv;

            entryName.ReturnType = ReturnType.Next;
            entryCard.ReturnType = ReturnType.Next;
            entryDate.ReturnType = ReturnType.Next;
            #endregion

        }
    }
}
