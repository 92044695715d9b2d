/*
 * Popup page whose background taps don't close it and whose back-button handling inverts the base
 * result.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Loader : PopupPage
    {
        public Loader()
        {
            InitializeComponent();
            this.CloseWhenBackgroundIsClicked = false;
        }

        protected override bool OnBackButtonPressed()
        {
            // In Xamarin.Forms, returning true marks the back press as handled, so this flips
            // whatever the base reports.
            return !base.OnBackButtonPressed();
        }
    }
}
