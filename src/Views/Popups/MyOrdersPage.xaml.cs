/*
 * Code-behind for a popup that retries loading orders. A retry press loads through vm when any
 * network access exists and shows the list, or otherwise shows the no-internet panel behind a
 * briefly pushed loader popup; a tap closes the popup.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velnobex.ViewModels;
using Velnobex.Clases;
using Rg.Plugins.Popup.Services;

namespace Velnobex.Views.Popups
{
    public partial class MyOrdersPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        private async void btnTryConnection_Clicked(object sender, EventArgs e)
        {
            // The flag blocks overlapping retries from repeated presses, since it is set before
            // the first await and cleared only after both branches finish.
            if (!ActionTryConnect)
            {
                ActionTryConnect = true;
                if (Connectivity.NetworkAccess != NetworkAccess.None)
                {
                    vm.GetPedidos(Indicator);
                    stackMainList.IsVisible = true;
                    stackNoInternet.IsVisible = false;
                }
                else
                {
                    var loader = Methods.Loader();
                    await PopupNavigation.Instance.PushAsync(loader, true);
                    stackMainList.IsVisible = false;
                    stackNoInternet.IsVisible = true;
                    // Removal is not awaited, so the flag resets without waiting for the loader to
                    // close.
                    _ = PopupNavigation.Instance.RemovePageAsync(loader, true);
                }
                ActionTryConnect = false;
            }

        }
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }
    }
}
