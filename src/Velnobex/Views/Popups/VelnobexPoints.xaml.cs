/*
 * Shows the client's points page as a popup whose view model is loaded again each time the page
 * appears. Choosing a prize opens a redeem popup. Its callback claims the prize through the core
 * controller, closes that popup, shows a success or error alert and then reloads the view model so
 * the new balance is seen.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Models;
using Velnobex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VelnobexPoints : PopupPage
    {
        VelnobexPointsViewModel vm;

        public VelnobexPoints()
        {
            InitializeComponent();
            vm = new VelnobexPointsViewModel();
            BindingContext = vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not only the first, so the data is read again whenever the
            // page comes back into view.
            vm.GetInfo();
        }

        // Abre el premio seleccionado para canjearlo
        private async void Regalos_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below lets the same prize be picked again, but it raises this
            // handler once more with a null item, which this check returns on.
            if (!(e.SelectedItem is VelnobexPremios regalo))
                return;
            ((ListView)sender).SelectedItem = null;
            var canjear = new PopUpCanjearRegalo(regalo);
            // The redeem popup reports back through this callback, which hands the chosen prize
            // and the popup itself to Canjear so the popup can be removed there.
            canjear.actionCanjear += (isCanjeable, premio) => Canjear(canjear, premio);
            await PopupNavigation.Instance.PushAsync(canjear, true);
        }

        // Canjea el premio con los puntos del cliente y actualiza el saldo
        private async void Canjear(PopUpCanjearRegalo canjear, VelnobexPremios regalo)
        {
            var resp = await Controller.CoreController.ReclamarPremio(regalo.ID);
            // The redeem popup is taken off before the alert is pushed, so only the alert sits
            // above this page.
            await PopupNavigation.Instance.RemovePageAsync(canjear, true);
            // Success needs both the call to succeed and the inner Result flag to be true; any
            // other outcome shows an error alert.
            var ok = resp.IsSuccess() && resp.Result.Result;
            // The message is the inner result's Log, or the outer Log when there is no inner
            // result.
            await PopupNavigation.Instance.PushAsync(new AlertDialog(resp.Result?.Log ?? resp.Log, ok ? Type.Success : Type.Error), true);
            vm.GetInfo();
        }

        private async void Help_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new PopUpHelpVelnobexPoints(), true);
        }

        private async void Close_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }
    }
}
