/*
 * Shows a popup with SPEI transfer details (holder, CLABE, bank) for a zone, loaded asynchronously
 * into a SpeiViewModel bound to the page. Tapping the close gesture or the button notifies every
 * Confirm subscriber with No or Si, then removes the popup. Another tap copies the displayed CLABE
 * to the clipboard and shows a platform-specific toast.
 */
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velnobex.ViewModels;
using System.Collections.Generic;
using System.Timers;
using Xamarin.Essentials;
using Velnobex.Controller;
using Velnobex.Clases;
using Velnobex.Interfaces;
using Acr.UserDialogs;
using Velnobex.Models;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentSPEI : PopupPage
    {
        public enum Evento { No, Si, }
        private SpeiViewModel vm;
        /// <summary>
        /// Backs the Confirm event, so subscribers are called in the order they were added.
        /// </summary>
        private List<Action<Evento>> actions;
        public event Action<Evento> Confirm
        {
            add { actions.Add(value); }
            remove { actions.Remove(value); }
        }

        public PaymentSPEI(int id_zona)
        {
            actions = new List<Action<Evento>>();
            InitializeComponent();
            this.BindingContext = vm = new SpeiViewModel();
            // Not awaited, so the popup opens at once and the fields fill in later.
            getDatosSPEI(id_zona);
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Subscribers are notified before the popup is removed, so they run while it is still
            // on the navigation stack.
            actions.ForEach(x => x?.Invoke(Evento.No));
            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        private async void getDatosSPEI(int idZona)
        {
            var result = await InformacionController.GetSpeiData(idZona);
            // On failure the fields keep their view-model defaults, and no error is shown.
            if (result.IsSuccess())
            {
                vm.Nombre = result.Result.Result.titular;
                vm.Clabe = result.Result.Result.clabe;
                vm.Banco = result.Result.Result.banco;
            }
            
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            actions.ForEach(x => x?.Invoke(Evento.Si));
            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            setClipBoardAsync();
        }
        public async void setClipBoardAsync()
        {
            // Copies the text of the clabe element on the page, not vm.Clabe.
            await Clipboard.SetTextAsync(clabe.Text);
            var text = await Clipboard.GetTextAsync();

            // Android uses the Toast service registered with DependencyService. Other platforms
            // use the UserDialogs toast, shown for eight seconds.
            if (Xamarin.Forms.Device.RuntimePlatform == Device.Android)
            {
                DependencyService.Get<Toast>().Show("CLABE copiada con éxito");
            }
            else
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("Código copiado al portapapeles", TimeSpan.FromSeconds(8));
            }
        }
    }
}
