/*
 * When the network reports internet access, this shows guest users a guest popup and everyone else
 * a product search popup over a 75% black backdrop, refreshing totals when that popup disappears;
 * the OpenSearch flag keeps a second search popup from opening while one is being pushed.
 */
using System;
using Velnobex.Services;
using Rg.Plugins.Popup.Services;
using Velnobex.Views.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Velnobex.Models;
using Newtonsoft.Json;
using Xamarin.Forms.GoogleMaps;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Velnobex.Clases;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading;
using Xamarin.Essentials;

namespace Velnobex.Views.Redesign
{
    public partial class NegocioPage : ContentPage
    {
        public delegate void UpdateTotals();
        private async void Onshow()
        {
            if (NetworkService.NetworkStatus == NetworkAccess.Internet)
            {
                if (AppEnvironment.UserInvitado)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado());
                    OpenSearch = true;
                }
                else
                {
                    if (OpenSearch)
                    {
                        // The flag is cleared before awaiting so that a repeated call during the
                        // push skips this branch.
                        OpenSearch = false;
                        var searchPage = new Popups.SearchPage(vm.AllProductos, null, null, null);
                        searchPage.BackgroundColor = Color.FromRgba(0, 0, 0, 0.75);
                        // On close, the event's subscribers (if any) and this page's own listener
                        // recompute totals.
                        searchPage.Disappearing += (sender, e) =>
                        {
                            UpdateTotalsEvent?.Invoke();
                            Listener_UpdateTotalsEvent();
                        };
                        await PopupNavigation.Instance.PushAsync(searchPage);
                        OpenSearch = true;
                    }

                }
            }
            else
            {
                // Offline, nothing is shown.
                return;
            }
        }
    }
}
