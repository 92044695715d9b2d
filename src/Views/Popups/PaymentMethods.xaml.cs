/*
 * Shows the signed-in user's saved payment cards as a popup and lets them add, edit, delete or
 * mark one as the favorite card. The constructor binds the page to a PaymentMethodsViewModel, and
 * RefreshList rebuilds its CreditCards list after every change. Deletions and favorite changes go
 * through OpenPayMethods and also update the cached MisTarjetas list on
 * AppEnvironment.LogInCliente, so both copies stay in step. Network status decides whether the
 * main view or the no-internet view is shown, and the retry button reloads the cards. Two flags,
 * the page's own isPageOpen and the app-wide App.isPageOpen, stop the same dialog from being
 * opened twice.
 */
using Openpay.Xamarin;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using static Velnobex.Models.CreditCard;
using Velnobex.Resources;
using Velnobex.Singleton;
using Velnobex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentMethods : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region Properties

        System.Windows.Input.ICommand lcc;
        /// <summary>
        /// Bound from XAML to a card row tap. The setter ignores a value equal to the current one
        /// and otherwise raises PropertyChanged with the property name. EditCommand and
        /// DeleteCommand follow the same pattern.
        /// </summary>
        public System.Windows.Input.ICommand TapCommand
        {
            get
            {
                return lcc;
            }
            set
            {
                if (object.Equals(lcc, value))
                    return;
                lcc = value;
                OnPropertyChanged("TapCommand");
            }
        }

        System.Windows.Input.ICommand lcd;
        public System.Windows.Input.ICommand EditCommand
        {
            get
            {
                return lcd;
            }
            set
            {
                if (object.Equals(lcd, value))
                    return;
                lcd = value;
                OnPropertyChanged("EditCommand");
            }
        }
        System.Windows.Input.ICommand lce;
        public System.Windows.Input.ICommand DeleteCommand
        {
            get
            {
                return lce;
            }
            set
            {
                if (object.Equals(lce, value))
                    return;
                lce = value;
                OnPropertyChanged("DeleteCommand");
            }
        }
        #endregion
        #region Fields
        PaymentMethodsViewModel _payMethodsVM;
        bool isPageOpen;
        bool ActionTryConnect;
        System.Collections.Generic.List<InfoCard> credits = new System.Collections.Generic.List<InfoCard>();
        OpenPayMethods payMethods = new OpenPayMethods();
        #endregion
        #region Constructor
        /// <summary>
        /// The commands are created before BindingContext is set to the view model. The add-card
        /// link gets a tap recognizer in code rather than a command.
        /// </summary>
        public PaymentMethods()
        {
            InitializeComponent();
            TapCommand = new Command(TapStack);
            EditCommand = new Command(TapEdit);
            DeleteCommand = new Command(TapDelete);
            _payMethodsVM = new PaymentMethodsViewModel();
            BindingContext = _payMethodsVM;
            var addTap = new TapGestureRecognizer();
            addTap.Tapped += AddTap_Tapped;
            lblAddNewCard.GestureRecognizers.Add(addTap);
        }
        #endregion
        #region Methods
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Only NetworkAccess.Internet counts as online here. Any other state, such as Local or
            // ConstrainedInternet, shows the no-internet view and skips loading.
            stackNoInternet.IsVisible = Connectivity.NetworkAccess != NetworkAccess.Internet;
            stackMain.IsVisible = Connectivity.NetworkAccess == NetworkAccess.Internet;
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                await RefreshList();
        }

        /// <summary>
        /// Fetches the cards, then rebuilds CreditCards from them with SetInfoCards. Passing
        /// through null first means the property always moves from null to the new list, never from
        /// the old list to a list that may be the same one.
        /// </summary>
        public async System.Threading.Tasks.Task RefreshList() 
        {
            await _payMethodsVM.GetCards();
            _payMethodsVM.CreditCards = null;
            _payMethodsVM.CreditCards = _payMethodsVM.SetInfoCards();
        }

        /// <summary>
        /// Unlike OnAppearing, only NetworkAccess.None counts as offline here, so limited
        /// connectivity still reaches the delete dialog.
        /// </summary>
        void TapDelete(object obj)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                stackNoInternet.IsVisible = true;
                stackMain.IsVisible = false;
            }
            else
            {
                var info = obj as InfoCard;
                if (info == null)
                    return;
                var pageDelete = new ConfirmDeleteCard(info);
                var loader = Methods.Loader();
                // The page-level flag blocks a second confirm dialog until the user answers. It is
                // cleared when the Confirm handler runs and also in OnDisappearing.
                if (!isPageOpen)
                {
                    isPageOpen = true;
                    Navigation.PushPopupAsync(pageDelete);
                    pageDelete.Confirm += async (e) =>
                    {
                        isPageOpen = false;
                        // The count is read before the refresh. For example, if one card was
                        // listed and its deletion succeeds, listCount is 1, so the empty-cards
                        // view replaces the list.
                        int listCount = _payMethodsVM.CreditCards.Count;

                        if (e == Evento.Si)
                        {
                            Navigation.PushPopupAsync(loader);
                            // DeleteCard runs synchronously with the loader popup shown around it.
                            // The card id is trimmed before it is sent.
                            string result = payMethods.DeleteCard(SingletonClass.getInstance.id_OpenPay, info.CardId.Trim());
                            Navigation.RemovePopupPageAsync(loader);
                            // A null result gets a generic error alert, and a result that
                            // VerifyMessageError flags is shown as a warning. Only a result
                            // exactly 36 characters long is treated as success. Any other string
                            // is shown in a warning, in brackets after the generic message.
                            if (result == null)
                            {
                                PopupNavigation.Instance.PushAsync(new AlertDialog(AppResources.ErrorEliminarTarjeta, Type.Error));
                                return;
                            }
                            if (Methods.VerifyMessageError(result))
                            {
                                PopupNavigation.Instance.PushAsync(new AlertDialog(result, Type.Warning));
                                return;
                            }
                            if (result.Length.Equals(36))
                            {
                                // Removes the matching entry from the cached client card list
                                // before the refresh, so later checks such as the three-card limit
                                // see the new count.
                                AppEnvironment.LogInCliente.MisTarjetas.Remove(AppEnvironment.LogInCliente.MisTarjetas.Find(x => x.id_tarjeta == info.CardId));
                                await RefreshList();
                                if (listCount.Equals(1))
                                {
                                    stackEmptyCards.IsVisible = true;
                                    stackCardList.IsVisible = false;
                                }
                            }
                            else
                                PopupNavigation.Instance.PushAsync(new AlertDialog($"{AppResources.ErrorEliminarTarjeta} [{result}]", Type.Warning));
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Opens AddNewCard with true and the tapped card. The add link passes false and null
        /// instead. The app-wide flag is cleared again by Page_Disappearing.
        /// </summary>
        void TapEdit(object obj)
        {
            var info = obj as InfoCard;
            ScaleAnimation scaleAnimation = new ScaleAnimation
            {
                PositionIn = MoveAnimationOptions.Right,
                PositionOut = MoveAnimationOptions.Left,
                DurationIn = 400,
                DurationOut = 400,
                EasingIn = Easing.SpringIn,
                EasingOut = Easing.SpringOut,
                HasBackgroundAnimation = false,
                ScaleIn = 1.2,
                ScaleOut = 1.2,
            };
            IPopupAnimation scaleIn = scaleAnimation;
            if (!App.isPageOpen)
            {
                App.isPageOpen = true;
                var page = new AddNewCard(true, info);
                page.Animation = scaleIn;

                Navigation.PushPopupAsync(page, true);
                page.Disappearing += Page_Disappearing;
            }
        }

        /// <summary>
        /// Looks up the tapped card in the view model's current list by CardId. Nothing happens if
        /// that card is already Selected.
        /// </summary>
        void TapStack(object sender)
        {
            var cred = sender as InfoCard;
            credits = _payMethodsVM.CreditCards;
            var c = credits.Find(x => x.CardId == cred.CardId);
            if (!c.Selected)
            {
                if (!isPageOpen)
                {
                    var page = new ConfirmDialog("¿Desea habilitar esta tarjeta?");
                    isPageOpen = true;
                    Navigation.PushPopupAsync(page, true);
                    page.Confirm += async (e) =>
                    {
                        isPageOpen = false;
                        // The confirm page is removed here before the answer is checked, whatever
                        // the user chose.
                        await Navigation.RemovePopupPageAsync(page);
                        // The cache is updated only when the user answers yes and EditFavorite
                        // reports success.
                        if (e == Evento.Si && await payMethods.EditFavorite(c.CardId, true))
                        {
                            // Sets favorita to true only for the chosen id and false for every
                            // other entry. For example, with cards A, B and C and B chosen, the
                            // result is A false, B true, C false.
                            AppEnvironment.LogInCliente.MisTarjetas.ForEach(x => x.favorita = x.id_tarjeta == c.CardId);
                            await RefreshList();
                        }
                    };
                }

            }
        }

        void AddTap_Tapped(object sender, System.EventArgs e)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                stackNoInternet.IsVisible = true;
                stackMain.IsVisible = false;
            }
            else
            {

                ScaleAnimation scaleAnimation = new ScaleAnimation
                {
                    PositionIn = MoveAnimationOptions.Right,
                    PositionOut = MoveAnimationOptions.Left,
                    DurationIn = 400,
                    DurationOut = 400,
                    EasingIn = Easing.SpringIn,
                    EasingOut = Easing.SpringOut,
                    HasBackgroundAnimation = false,
                    ScaleIn = 1.2,
                    ScaleOut = 1.2,
                };
                IPopupAnimation scaleIn = scaleAnimation;
                // Requests an Openpay device session id, blocking on the task result, only when
                // the plugin supports the current platform.
                if (CrossOpenpay.IsSupported)
                {
                    var id_Session = CrossOpenpay.Current.CreateDeviceSessionId().Result;
                }
                // When the cached list holds exactly three cards, a non-cancelable warning is
                // shown and no add page opens.
                if (AppEnvironment.LogInCliente.MisTarjetas.Count.Equals(3))
                {
                    PopupNavigation.Instance.PushAsync(new AlertDialog("Has llegado al limite de tarjetas guardadas, elimina una si deseas agregar una nueva", Type.Warning, false), true);
                    return;
                }

                if (!App.isPageOpen)
                {
                    App.isPageOpen = true;
                    var page = new AddNewCard(false, null);
                    page.Animation = scaleIn;
                    Navigation.PushPopupAsync(page, true);
                    page.Disappearing += Page_Disappearing;
                }
            }
        }

        /// <summary>
        /// Subscribed to both AddNewCard popups, this releases the app-wide flag so another edit or
        /// add page can open.
        /// </summary>
        private async void Page_Disappearing(object sender, System.EventArgs e)
        {
            App.isPageOpen = false;
        }

        /// <summary>
        /// Clears the page-level flag so a dialog that was left unanswered does not block dialogs
        /// after the popup reappears.
        /// </summary>
        protected override void OnDisappearing()
        {
            isPageOpen = false;
            base.OnDisappearing();
        }
        #endregion



        public event PaymentMethodSelected PaymentMethodSelectedEvent;

        /// <summary>
        /// A downward swipe closes this popup on any platform.
        /// </summary>
        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            if (e.Direction == SwipeDirection.Down)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this, true);
            }
        }

        private void listCards_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
        /// <summary>
        /// A right swipe closes the popup only on iOS.
        /// </summary>
        private void SwipeGestureRecognizer_Swiped_1(object sender, SwipedEventArgs e)
        {
            if (e.Direction == SwipeDirection.Right && Device.RuntimePlatform == Device.iOS)
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this, true);
            }
        }

        private async void btnTryConnection_Clicked(object sender, System.EventArgs e)
        {
            // The flag ignores repeated taps while a retry is still awaiting, and it is reset at
            // the end of either branch.
            if (!ActionTryConnect)
            {
                ActionTryConnect = true;
                if (Connectivity.NetworkAccess == NetworkAccess.None)
                {
                    var loader = Methods.Loader();
                    await PopupNavigation.Instance.PushAsync(loader, true);
                    stackMain.IsVisible = false;
                    stackNoInternet.IsVisible = true;
                    PopupNavigation.Instance.RemovePageAsync(loader, true);
                }
                else
                {
                    // Cards are loaded only when either stored Openpay id is non-null. Otherwise
                    // the main view is shown without reloading.
                    if (SingletonClass.getInstance.id_OpenPay != null || AppEnvironment.MiUsuario.openpayId != null)
                    {
                        await _payMethodsVM.GetCards();
                        _payMethodsVM.CreditCards = _payMethodsVM.SetInfoCards();

                        // An empty list shows the empty-cards view, and any other count shows the
                        // card list.
                        if (_payMethodsVM.CreditCards.Count.Equals(0))
                        {
                            stackEmptyCards.IsVisible = true;
                            stackCardList.IsVisible = false;
                        }
                        else
                        {
                            stackEmptyCards.IsVisible = false;
                            stackCardList.IsVisible = true;
                        }
                    }
                    // Once the device is not offline, the main view is shown whether or not cards
                    // were loaded.
                    stackMain.IsVisible = true;
                    stackNoInternet.IsVisible = false;
                }
                ActionTryConnect = false;
            }
        }
    }
}
