/*
 * Part of a popup search page: on appearing it focuses one of two entries after a short delay, and
 * picking a category closes the popup, then hands the chosen text to SwitchCategorie.
 */
using Velnobex.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace Velnobex.Views.Redesign.Popups
{
    public partial class SearchPage : PopupPage
    {
        protected override void OnAppearing()
        {
            // Focus waits 0.6 seconds, and returning false makes the timer fire once.
            Device.StartTimer(TimeSpan.FromSeconds(0.6), () =>
            {
                if (Productos == null)
                {
                    entrySucursal.Focus();
                }
                else
                {
                    entryProduct.Focus();
                }
                return false;
            });
            base.OnAppearing();
        }
        async void ListCategorias_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

            try
            {
                // Clearing SelectedItem below raises this handler again with null, which this
                // check stops.
                if (((ListView)sender).SelectedItem == null)
                {
                    return;
                }

                string categorieSelected = ((ListView)sender).SelectedItem as string;
                ((ListView)sender).SelectedItem = null;

                // The popup is removed before the callback runs, and any exception is swallowed.
                await PopupNavigation.Instance.RemovePageAsync(this, true);

                SwitchCategorie?.Invoke(categorieSelected);

            }
            catch (Exception)
            {
            }
        }
    }
}
