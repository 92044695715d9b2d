/*
 * Shows the user's saved payment cards in a popup and lets them choose the default card, add a
 * card or delete one. A tap on a card changes the IsFavorite flags in the view model's Tarjetas
 * list first, then calls ConektaController.SetDefaultCard, and puts the flags back if the call
 * fails. Adding a card opens AddNewCard, whose event reloads the cards through the view model.
 * Deleting asks for confirmation and removes the card locally only after the server confirms.
 * Swipes or a tap close the popup.
 */
using System;
using System.Windows.Input;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.ViewModels.Conekta;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velnobex.Effects;
using Xamarin.Forms.Shapes;

using System.Linq;
using Xamarin.Forms.Internals;
using FFImageLoading.Svg.Forms;

namespace Velnobex.Views.Popups.Conekta
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentMethods : PopupPage
    {
        /// <summary>
        /// Backing field for DeleteCommand, whose setter raises a property change only when a
        /// different command is assigned.
        /// </summary>
        ICommand deleteCommand;

        public ICommand DeleteCommand
        {
            get => deleteCommand;
            set
            {
                if (Equals(deleteCommand, value))
                {
                    return;
                }

                deleteCommand = value;

                OnPropertyChanged("DeleteCommand");
            }
        }

        PaymentMethodsViewModel vm;
        /// <summary>
        /// Blocks repeated button clicks while the AddNewCard popup is still being pushed.
        /// </summary>
        bool openDialog;

        public PaymentMethods()
        {
            InitializeComponent();
            
            // The handlers below use vm without a null check, so the XAML must set a
            // PaymentMethodsViewModel as BindingContext.
            vm = BindingContext as PaymentMethodsViewModel;          
        }

        async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            switch (e.Direction)
            {
                case SwipeDirection.Right:

                    // A right swipe closes the popup only on iOS, while a down swipe closes it on
                    // every platform.
                    if(Device.RuntimePlatform == "iOS")
                        await PopupNavigation.Instance.RemovePageAsync(this);

                    break;

                case SwipeDirection.Down:

                    await PopupNavigation.Instance.RemovePageAsync(this);

                    break;
            }
        }

        async void listCards_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stops a second selection from starting another default-card change while one is
            // still running.
            if (IsBusy)
                return;

            IsBusy = true;

            UsuarioTarjetas previousDefault = null;
            bool defaultChanged = false;

            var loader = Methods.Loader();
            await PopupNavigation.Instance.PushAsync(loader);

            try
            {
                if ((sender as CollectionView).SelectedItem == null)
                    return;

                // Clearing SelectedItem below raises SelectionChanged again, and that call returns
                // at once because IsBusy is still true.
                var tarjeta = (sender as CollectionView).SelectedItem as UsuarioTarjetas;

                (sender as CollectionView).SelectedItem = null;

                // The current default is kept so the catch block can restore it if the server call
                // fails.
                previousDefault = vm.Tarjetas.FirstOrDefault(c => c.IsFavorite);

                UnselectedDefaultCard();

                SelectedDeafultCard(tarjeta);

                // Marks that the flags have already changed locally, so the catch block undoes
                // them only in that case.
                defaultChanged = true;

                var response = await ConektaController.SetDefaultCard((AppEnvironment.MiUsuario.id_customer_conekta, tarjeta.id, AppEnvironment.IdSuc));
                // Both the outer response and its inner Result must succeed, otherwise the
                // exception sends control to the rollback.
                if (!response.IsSuccess() || !response.Result.IsSuccess())
                    throw new Exception(response.Log);
            }
            catch (Exception)
            {
                // For example, if card A was the default and card B was tapped but the server
                // failed, B's flag is cleared and A's is set again.
                if (defaultChanged)
                {
                    UnselectedDefaultCard();

                    if (previousDefault != null)
                        SelectedDeafultCard(previousDefault);
                }

                UserDialogs.Instance.Toast("No se pudo cambiar la tarjeta predeterminada");
            }

            await PopupNavigation.Instance.RemovePageAsync(loader);

            IsBusy = false;
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            if (openDialog)
            {
                return;
            }

            openDialog = true;

            AddNewCard addCard = new AddNewCard();

            // When AddNewCard raises this event, the card list is reloaded through the view model.
            addCard.GetMyCardsEvent += AddCard_GetMyCardsEvent;

            await PopupNavigation.Instance.PushAsync(addCard);

            openDialog = false;
        }

        async void AddCard_GetMyCardsEvent()
        {
            await vm.ExistsClientConekta();
        }

        async void OnDelete_Invoked(object sender, EventArgs e)
        {
            var loader = Methods.Loader();

            try
            {
                // The swipe item carries the card to delete in its CommandParameter.
                var cardSelected = (sender as SwipeItemView).CommandParameter as UsuarioTarjetas;

                if (cardSelected == null)
                    return;

                ConfirmDialog confirm = new ConfirmDialog("¿Está seguro de eliminar la tarjeta *****" + cardSelected.last4 + "?");
                // This runs once the user answers, and the confirm popup is closed whether the
                // answer is yes or no.
                confirm.Confirm += async (evento) =>
                {
                    await PopupNavigation.Instance.RemovePageAsync(confirm);

                    if (evento == Evento.Si)
                    {
                        await PopupNavigation.Instance.PushAsync(loader);

                        var responseClient = await ConektaController.DeleteCard(AppEnvironment.MiUsuario.id_customer_conekta, cardSelected.id);

                        // The card leaves the local list only when both results succeed and a
                        // payload is returned; otherwise the list stays as it was.
                        if (responseClient.IsSuccess() &&
                            responseClient.Result.IsSuccess() &&
                            responseClient.Result.Result != null)
                        {
                            var card = vm.Tarjetas.FirstOrDefault(c => c.id.Equals(cardSelected.id));

                            if (card != null)
                            {
                                vm.Tarjetas.Remove(card);

                                // Copies the updated list to the global user object so other
                                // screens see the removal.
                                AppEnvironment.MiUsuario.Tarjetas = vm.Tarjetas.ToList();
                            }
                        }                     

                        await PopupNavigation.Instance.RemovePageAsync(loader);
                    }
                };

                await PopupNavigation.Instance.PushAsync(confirm);
            }
            catch (Exception) { }
        }


        private void UnselectedDefaultCard()
        {
            try
            {
                // Only the first card marked as favorite is cleared, which assumes at most one
                // card is the default.
                var cardDefault = vm.Tarjetas.FirstOrDefault(c => c.IsFavorite);

                if (cardDefault != null)
                    cardDefault.IsFavorite = false;
            }
            catch (Exception) {}
        }

        private void SelectedDeafultCard(UsuarioTarjetas tarjeta)
        {
            try
            {
                // The card is looked up by id, so a different instance with the same id, such as
                // previousDefault, still finds the list entry.
                var cardDefault = vm.Tarjetas.FirstOrDefault(c => c.id.Equals(tarjeta.id));

                if (cardDefault != null)
                    cardDefault.IsFavorite = true;
            }
            catch (Exception) { }
        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
