/*
 * Popup page for one coupon. It builds a view model from the coupon id and binds to it. It copies
 * that coupon's code to the clipboard, then shows a toast, and closes when tapped.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using System;
using Velnobex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpDescCupon : Rg.Plugins.Popup.Pages.PopupPage
    {
        PopUpDescCuponViewModel _viewmodelPopUp;
        public PopUpDescCupon(string idCupon)
        {
            _viewmodelPopUp = new PopUpDescCuponViewModel(idCupon);
            // The binding context is set before InitializeComponent, so the XAML bindings resolve
            // against this view model when the page loads.
            BindingContext = _viewmodelPopUp;
            InitializeComponent();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // The click handler returns without waiting for the copy to finish.
            setClipBoardAsync();
        }
        public async System.Threading.Tasks.Task setClipBoardAsync()
        {
            await Clipboard.SetTextAsync(_viewmodelPopUp.Code);

            var text = await Clipboard.GetTextAsync();

            // The toast appears only after the clipboard write completes and stays for five
            // seconds.
            UserDialogs.Instance.Toast("Código copiado al portapapeles", TimeSpan.FromSeconds(5));
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Pops the topmost popup with animation.
            PopupNavigation.Instance.PopAsync(true);
        }
    }
}
