/*
 * Shows a popup listing the signed-in user's saved cards and lets the user delete a card or make
 * one the favorite. The constructor creates the view model through SetStaticData. A background
 * task then loads the cards, stores them in credits and in the view model, and switches between
 * the empty-state panel and the list panel. The edit and select buttons each read an InfoCard from
 * the pressed button and replace any open popups with a confirmation dialog. On success, that
 * dialog's callback calls PaymentMethodsService and updates credits, the view model and the cached
 * AppEnvironment.LogInCliente.MisTarjetas list.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Models;
using Velnobex.Models.CreditCard;
using Velnobex.Services;
using Velnobex.Singleton;
using Velnobex.ViewModels.PaymentMethods;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentMethods : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region Instance Fields
        /// <summary>
        /// Invoked with the pressed card once the server accepts it as the new favorite.
        /// </summary>
        public Action<InfoCard> PaymentMethodSelectedEvent;
        public static Action<EWError<int>> PaymentMethodsClosedEvent;

        PaymentMethodsViewModel _payMethodsVM;
        /// <summary>
        /// List shared with the view model and searched by SelectedCardPressed. It stays null until
        /// the background load finishes, so it has to be filled before a card is selected.
        /// </summary>
        public List<InfoCard> credits;
        /// <summary>
        /// Service used for both the delete and the favorite calls.
        /// </summary>
        readonly PaymentMethodsService payMethods = new PaymentMethodsService();
        /// <summary>
        /// Reset to false whenever a delete or favorite dialog flow ends, whatever its outcome.
        /// </summary>
        public bool isPageOpen;
        #endregion

        #region Constructors
        public PaymentMethods()
        {
            InitializeComponent();
            // Has to run before the task below, because the task uses _payMethodsVM. SetStaticData
            // contains no await, so it finishes creating the view model before it returns.
            SetStaticData();

            //Obtiene información de tarjetas mediante su api
            _ = Task.Run(async () =>
            {
                // Runs off the UI thread. GetCards fetches the cards, and SetInfoCards then builds
                // the InfoCard list from that fetched data.
                await _payMethodsVM.GetCards();

                credits = _payMethodsVM.SetInfoCards();

                _payMethodsVM.CreditCards = credits;

                // Visibility changes go through the main thread. With zero cards only the empty
                // panel shows; otherwise the list and the add-card label show and the empty panel
                // hides.
                Device.BeginInvokeOnMainThread(() => {
                if (_payMethodsVM.CreditCards.Count.Equals(0))
                {
                    stackEmptyCards.IsVisible = true;
                    stackCardList.IsVisible = false;
                    lblAddNewCard.IsVisible = false;
                }

                else
                {
                    stackEmptyCards.IsVisible = false;
                    stackCardList.IsVisible = true;
                    lblAddNewCard.IsVisible = true;
                }
                });
            });

        }
        #endregion

        #region Instance Methods
        async void SetStaticData()
        {
            _payMethodsVM = new PaymentMethodsViewModel();

            // On iOS only, keeps the popup content inside the safe area.
            if (Device.RuntimePlatform == Device.iOS)
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }

        async void BtnEditPressed(object sender, EventArgs e)
        {
            try
            {
                // The sender has to be a Button whose CommandParameter is an InfoCard. Otherwise
                // the cast throws and the outer catch swallows it.
                var bttn = (Button)sender;

                var cred = (InfoCard)bttn.CommandParameter;

                PushPeriodDialog page = new PushPeriodDialog(
                    title: "Tarjet@ de crédito",
                    body: $"{cred.cardNumber}",
                    supportingTxt: "¿Desea editar ó eliminar la tutela?",
                    leftBtn: "Editar",
                    rightBtn: "Eliminar");

                page.OnOptionSelected = React;
                // Any popups already showing are removed first, so the dialog is the only popup on
                // the stack.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                    await PopupNavigation.Instance.PopAllAsync();
                await PopupNavigation.Instance.PushAsync(page);

                // Callback for the edit dialog. The Si option pushes the same dialog again, and
                // any other option starts the deletion confirmation.
                async void React(Evento option)
                {
                    if (option == Evento.Si)
                    {
                        await PopupNavigation.Instance.PushAsync(page);
                    }
                    else
                    {
                        // Eliminar
                        var loader = new LoaderPopup("Eliminando tarjeta...");
                        // The loader is created here so that React1 can show it during the API
                        // call and remove it afterwards.
                        ConfirmDeleteCard pageDelete = new ConfirmDeleteCard(cred);

                        pageDelete.OnOptionSelected = React1;
                        if (PopupNavigation.Instance.PopupStack.Count > 0)
                            await PopupNavigation.Instance.PopAllAsync();
                        await PopupNavigation.Instance.PushAsync(pageDelete);

                        async void React1(Evento ev)
                        {
                            if (ev == Evento.Si)
                            {
                                // Shows the loader and removes the confirmation dialog before
                                // calling the delete API.
                                await PopupNavigation.Instance.PushAsync(loader, true);

                                this.Navigation.RemovePopupPageAsync(pageDelete, true);

                                // CALLS API TO DELETE CARD
                                if (await payMethods.DeleteCard(cred.CardId))
                                {
                                    // After a successful delete, the card is also removed from the
                                    // cached login card list, matched on id_tarjeta. Other code
                                    // that reads that list then no longer sees it.
                                    var favCardInfo = Clases.AppEnvironment.LogInCliente.MisTarjetas.Find(x => x.id_tarjeta == cred.CardId);
                                    if (favCardInfo != null)
                                        Clases.AppEnvironment.LogInCliente.MisTarjetas.Remove(favCardInfo);

                                    // Reloads the cards from the API and rebuilds both credits and
                                    // the view model list. The same empty-versus-list visibility
                                    // rule as in the constructor is then applied again.
                                    await _payMethodsVM.GetCards();

                                    _payMethodsVM.CreditCards = credits = _payMethodsVM.SetInfoCards();

                                    if (_payMethodsVM.CreditCards.Count.Equals(0))
                                    {
                                        stackEmptyCards.IsVisible = true;
                                        stackCardList.IsVisible = false;
                                        lblAddNewCard.IsVisible = false;
                                    }

                                    else
                                    {
                                        stackEmptyCards.IsVisible = false;
                                        stackCardList.IsVisible = true;
                                        lblAddNewCard.IsVisible = true;
                                    }

                                    isPageOpen = false;
                                }
                                else
                                {
                                    // When the delete fails, shows an error alert and closes the
                                    // confirmation dialog, leaving the list unchanged.
                                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al eliminar la tarjeta, reintenta más tarde.", Type.Error, false), true);
                                    await pageDelete.Navigation.PopPopupAsync(true);
                                    isPageOpen = false;
                                }
                            }
                            else
                            {
                                // The user declined the deletion, so only the dialog is closed and
                                // no API call is made.
                                await pageDelete.Navigation.PopPopupAsync(true);
                                isPageOpen = false;
                            }

                            // Any exception from removing the loader is ignored. This includes the
                            // decline path, where the loader was never pushed.
                            try { PopupNavigation.Instance.RemovePageAsync(loader, true); } catch { }
                        }
                    }
                }

            }
            catch (Exception ex) { string s = ex.Message; }
        }

        /* OpenModalAddCard button -> Envía al login y éste a su vez abre un modal para agregar tarjeta */
        private async void Handle_Tapped(object sender, EventArgs e)
        {
            // Removes this page from the navigation stack, then shows LoginPage inside a
            // NavigationPage as a modal.
            this.Navigation.PopAsync();
            await Navigation.PushModalAsync(new NavigationPage(new LoginPage(origen: "MarketPlace")), true);
        }

        private async void SelectedCardPressed(object sender, EventArgs e)
        {
            try
            {
                var bttn = (Button)sender;

                var cred = (InfoCard)bttn.CommandParameter;

                // Finds the matching entry in credits, comparing CardId as a string. Flag changes
                // therefore apply to the same list instance that the view model holds.
                var c = credits.Find(x => x.CardId == cred.CardId.ToString());

                ConfirmDialog page = new ConfirmDialog(
                    title: "Tarjeta predeterminada",
                    body: cred.cardNumber,
                    supportingTxt: "Al seleccionarla ésta será tu tarjeta favorita. ¿Deseas continuar?",
                    leftBtn: "Si, seleccionar",
                    rightBtn: "No, cancelar");

                page.OnOptionSelected = React;
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                    await PopupNavigation.Instance.PopAllAsync();
                await PopupNavigation.Instance.PushAsync(page);

                async void React(Evento ev)
                {
                    if (ev == Evento.Si)
                    {
                        // Asks the server to mark this card as the favorite. Local state changes
                        // only if the call returns true.
                        if (await payMethods.EditFavorite(c.CardId, true))
                        {
                            // Clears Selected on every card and then sets it on c, so exactly one
                            // entry in credits is selected.
                            foreach (var item in credits)
                            {
                                item.Selected = false;
                            }

                            c.Selected = true;

                            // Assigning null and then the same list makes two distinct
                            // assignments. The property therefore changes value even though the
                            // list instance is the one it already held.
                            _payMethodsVM.CreditCards = null;

                            _payMethodsVM.CreditCards = credits;

                            page.Navigation.PopPopupAsync(true);

                            isPageOpen = false;

                            // Stores the chosen card id in the singleton so that code outside this
                            // popup can read the current choice.
                            SingletonClass.getInstance.IdCardSelected = c.CardId;

                            PaymentMethodSelectedEvent?.Invoke(cred);

                            // Gets  user favorite card and sets it as UIDefault
                            var favCardOld = Clases.AppEnvironment.LogInCliente.MisTarjetas.Find(x => x.favorita);
                            // In the cached login list, the first card flagged favorita is cleared
                            // and then the card with the new id is flagged. Each step is skipped
                            // when no match is found.
                            if (favCardOld != null)
                                favCardOld.favorita = false;

                            var favCardNew = Clases.AppEnvironment.LogInCliente.MisTarjetas.Find(x => x.id_tarjeta == c.CardId);
                            if (favCardNew != null)
                                favCardNew.favorita = true;
                        }
                        else
                        {
                            // When the favorite change fails, shows an error alert, closes the
                            // dialog and leaves the selection flags unchanged.
                            PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al marcar como favorita la tarjeta, reintenta más tarde.", Type.Error, false), true);
                            await page.Navigation.PopPopupAsync(true);
                            isPageOpen = false;
                        }
                    }
                    else
                    {
                        // The user cancelled, so the dialog is closed with no server call and no
                        // change to the list.
                        isPageOpen = false;
                        page.Navigation.PopPopupAsync(true);
                    }
                }
            }
            catch (Exception ex) { string s = ex.Message; }

        }

        #endregion

        #region Instance Events
        #endregion

        #region Static Methods
        #endregion

        #region Static Events
        #endregion
    }
}
