/*
 * Part of a popup page listing products: it relays total updates through UpdateTotalsEvent, opens
 * a search popup over the view model's product list, and builds the category and product cell
 * templates. Search and product cells both feed back into totals: UpdateTotalsEvent fires when the
 * search popup disappears, and each product cell's own UpdateTotalsEvent is wired to
 * Listener_UpdateTotalsEvent. SearchProducts keeps the OpenSearch flag between calls.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Views.Cells;
using Velnobex.Views.Redesign.Popups;
using Velnobex.Views.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Velnobex.Services;
using Xamarin.Essentials;

namespace Velnobex.Views.Redesign
{
    public partial class ProductsPage : PopupPage
    {
        public delegate void UpdateTotals();
        private void RefreshTotals(object sender, EventArgs e)
        {
            UpdateTotalsEvent?.Invoke();
        }

        private async void SearchProducts(object sender, EventArgs e)
        {

            // Without internet access the handler does nothing.
            if (NetworkService.NetworkStatus == NetworkAccess.Internet)
            {
                // Guests see the guest popup instead, and OpenSearch is left true so a later tap
                // can still proceed.
                if (AppEnvironment.UserInvitado)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                    OpenSearch = true;
                    return;
                }
                // OpenSearch is cleared before the awaited push and restored after it, so a second
                // tap during the push returns here instead of opening another search page.
                if (!OpenSearch) return;
                OpenSearch = false;
                SearchPage searchPage = new SearchPage(vm.AllProductos);
                searchPage.BackgroundColor = Color.FromRgba(0, 0, 0, 0.75);
                searchPage.Disappearing += (ss, ee) =>
                {
                    UpdateTotalsEvent?.Invoke();
                };

                await PopupNavigation.Instance.PushAsync(searchPage, true);
                OpenSearch = true;


            }
        }

        /// <summary>
        /// Page resources win; otherwise the application dictionary is read, whose indexer throws
        /// on a missing key instead of returning null.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }

        private DataTemplate CreateCategoriaTemplate()
        {
            return new DataTemplate(() =>
            {
                Label lblCategoria = new Label
                {
                    FontSize = 18,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(10, 0, 0, 0),
                    TextColor = (Color)FindResource("BlackVelnobex"),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Style = (Style)FindResource("Label-Palanquin-Bold")
                };
                lblCategoria.SetBinding(Label.TextProperty, "Categoria");

                StackLayout stackCategoria = new StackLayout
                {
                    StyleId = "stackCategoria",
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    IsClippedToBounds = true,
                    BackgroundColor = Color.White
                };
                stackCategoria.Children.Add(lblCategoria);

                return new ViewCell { View = stackCategoria };
            });
        }

        private DataTemplate CreateProductTemplate()
        {
            return new DataTemplate(() =>
            {
                Productos cell = new Productos();
                // Binding to "." gives each Productos cell the whole item as its BindingContext.
                cell.SetBinding(BindingContextProperty, ".");
                cell.UpdateTotalsEvent += Listener_UpdateTotalsEvent;
                return cell;
            });
        }

    }
}
