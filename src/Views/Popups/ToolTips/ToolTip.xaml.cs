/*
 * A popup page that sets the FirstOpenMap preference when constructed and closes itself through
 * the popup navigation service after 4.5 seconds.
 */
using MonkeyCache.FileStore;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups.ToolTips
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToolTip : PopupPage
    {
        public ToolTip()
        {
            InitializeComponent();
            Preferences.Set("FirstOpenMap", true);
            Device.StartTimer(TimeSpan.FromSeconds(4.5), () =>
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
                // Returning false stops the timer, so the removal runs only once.
                return false;
            });
        }

    }
}
