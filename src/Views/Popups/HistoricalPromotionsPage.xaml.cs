/*
 * Shows a popup page built from compiled XAML that removes itself from the popup stack when a
 * wired swipe gesture goes downward.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoricalPromotionsPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public HistoricalPromotionsPage()
		{
            InitializeComponent();
        }

        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // Up, left and right swipes are ignored and leave the popup open.
            if (e.Direction == SwipeDirection.Down)
            {
                // Removes this specific popup instance from the plugin's popup stack.
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
        }
    }
} 
