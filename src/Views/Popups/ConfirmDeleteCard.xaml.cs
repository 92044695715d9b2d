/*
 * Shows a popup that asks the user to confirm or cancel deleting a card, bound to a
 * DeleteCardViewModel built from that card. Each button sends Evento.Si or Evento.No to every
 * Confirm subscriber, then removes the popup.
 */
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using static Velnobex.Models.CreditCard;
using Velnobex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmDeleteCard : PopupPage
    {
        /// <summary>
        /// Handlers go into a list, so a handler added twice runs twice, and removing it drops one
        /// copy.
        /// </summary>
        public event Action<Evento> Confirm
        {
            add
            {
                actions.Add(value);
            }

            remove
            {
                actions.Remove(value);
            }
        }

        List<Action<Evento>> actions = new List<Action<Evento>>();

        public ConfirmDeleteCard(InfoCard infoCard)
        {
            InitializeComponent();
            // Tapping the background does not close the popup.
            CloseWhenBackgroundIsClicked = false;
            BindingContext = new DeleteCardViewModel(infoCard);
        }

        private async void Confirm_Clicked(object o, EventArgs e)
        {
            // Subscribers run before the page is removed, and null entries are skipped.
            actions.ForEach(x => x?.Invoke(Evento.Si));
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
        }


        private async void Cancel_Clicked(object o, EventArgs e)
        {
            actions.ForEach(x => x?.Invoke(Evento.No));
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
