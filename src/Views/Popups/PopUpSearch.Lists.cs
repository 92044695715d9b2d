/*
 * Handles list and tab events on the search popup. Selecting a product row starts the add-to-cart
 * flow, selecting a branch row opens that branch's detail, and tapping a tab label switches which
 * result section is visible. Both selection handlers clear SelectedItem after dispatching, so the
 * same row can be selected again.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    public partial class PopUpSearch : PopupPage
    {
        /// <summary>
        /// Clearing SelectedItem raises ItemSelected again with null, which the null check ignores.
        /// AddProduct catches its own errors, so this catch covers the cast and the selection
        /// reset.
        /// </summary>
        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (((ListView)sender).SelectedItem != null)
                {
                    AddProduct(e.SelectedItem);
                    ((ListView)sender).SelectedItem = null;
                }
            }
            catch (Exception x)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(x.Message, "PopUpSearch.xaml.cs", "ListView_ItemSelected"));
                return;
            }

        }

        /// <summary>
        /// Releases the App.isPageOpen guard when the page it is attached to disappears.
        /// </summary>
        void PageDetail_Disappearing(System.Object sender, System.EventArgs e)
        {
            App.isPageOpen = false;
        }

        private void listSucursales_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (((ListView)sender).SelectedItem != null)
            {
                ViewDetail(e.SelectedItem);
                ((ListView)sender).SelectedItem = null;
            }
        }

        /// <summary>
        /// Picks the tab by the tapped label's AutomationId. "Sucursales" or "Productos" makes that
        /// label green and underlined, dims the other label and shows the matching section; any
        /// other ID changes nothing.
        /// </summary>
        private void SwitchList_Tapped(object sender, EventArgs e)
        {
            switch ((sender as Label).AutomationId)
            {
                case "Sucursales":
                    lblSucursales.TextColor = (Color)Application.Current.Resources["GreenVelnobex"];
                    lblSucursales.TextDecorations = TextDecorations.Underline;
                    lblProductos.TextColor = (Color)Application.Current.Resources["GrayOxfordVelnobex"];
                    lblProductos.TextDecorations = TextDecorations.None;
                    stlSucursales.IsVisible = true;
                    stlProductos.IsVisible = false;
                    break;
                case "Productos":
                    lblSucursales.TextColor = (Color)Application.Current.Resources["GrayOxfordVelnobex"];
                    lblSucursales.TextDecorations = TextDecorations.None;
                    lblProductos.TextColor = (Color)Application.Current.Resources["GreenVelnobex"];
                    lblProductos.TextDecorations = TextDecorations.Underline;
                    stlSucursales.IsVisible = false;
                    stlProductos.IsVisible = true;
                    break;
                default:
                    break;
            }
        }
    }
}
