/*
 * Popup that binds to the view model held on App.Current and closes itself, animated, when swiped.
 */
using System;
using Velnobex.ViewModels.Redesign;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamEffects;
using Lottie.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;

namespace Velnobex.Views.Redesign.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : PopupPage
    {
        public SearchPage()
        {
            InitializeComponent();
            // Uses the existing shared bpvm instance rather than creating a new one.
            BindingContext = App.Current.bpvm;
        }
        void SwipeGestureRecognizer_Swiped(object sender, EventArgs e)
        {
            // Passing true animates the popup's removal.
            Navigation.PopPopupAsync(true);
        }
    }
}
