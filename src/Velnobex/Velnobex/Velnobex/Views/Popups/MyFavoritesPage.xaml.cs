/*
 * Popup page that dismisses itself when a swipe or tap gesture fires, removing the top popup from
 * the popup navigation stack.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyFavoritesPage : PopupPage
    {
        public MyFavoritesPage()
        {
            InitializeComponent();
        }


        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // The task is discarded, so the handler returns before the popup finishes closing.
            _ = Navigation.PopPopupAsync();
        }

        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e) => _ = Navigation.PopPopupAsync();

        private void btnTryConnection_Clicked(object sender, EventArgs e)
        {
        }
    }
}
