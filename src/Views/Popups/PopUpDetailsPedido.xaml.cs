/*
 * Builds, in code, the row template for this popup's order-detail list: each cell is a two-row
 * grid whose labels bind to a line item's Quantity, Product, Price, Complemento and Visible
 * values. Fonts and colours come from FindResource, which checks the page's resources before the
 * application's. The lookups run inside the template factory, so they repeat for every cell
 * created.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpDetailsPedido : PopupPage
    {
        /// <summary>
        /// The returned template defers all work to its factory lambda, so nothing is built until a
        /// list asks for a cell.
        /// </summary>
        private DataTemplate CreateOrderLineTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                // Fixed widths of 60, 150 and 60 give every row the same 270-unit layout whatever
                // the text length, so columns line up from row to row.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                // Row 0 holds the three item labels and row 1 the complement line; Auto sizing
                // makes each row only as tall as its content needs.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Named sizes are resolved per platform when the cell is made; the bound
                // complement value uses the smaller Micro size, below its Caption title.
                double captionSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
                double microSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));

                var quantityLabel = new Label
                {
                    FontSize = captionSize,
                    Margin = new Thickness(0, 0, 30, 0),
                    Style = FindResource<Style>("Label-Palanquin-Regular"),
                    TextColor = FindResource<Color>("BlackVelnobex"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                // Binding paths are relative to the cell's BindingContext, the item assigned to
                // this cell; a misspelled path fails silently and leaves the label empty.
                quantityLabel.SetBinding(Label.TextProperty, "Quantity");
                Grid.SetColumn(quantityLabel, 0);
                grid.Children.Add(quantityLabel);

                var productLabel = new Label
                {
                    FontSize = captionSize,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Style = FindResource<Style>("Label-Palanquin-Regular"),
                    TextColor = FindResource<Color>("BlackVelnobex"),
                    HorizontalOptions = LayoutOptions.Center
                };
                productLabel.SetBinding(Label.TextProperty, "Product");
                Grid.SetColumn(productLabel, 1);
                grid.Children.Add(productLabel);

                var priceLabel = new Label
                {
                    FontSize = captionSize,
                    Style = FindResource<Style>("Label-Palanquin-Regular"),
                    TextColor = FindResource<Color>("BlackVelnobex"),
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                priceLabel.SetBinding(Label.TextProperty, "Price");
                Grid.SetColumn(priceLabel, 2);
                grid.Children.Add(priceLabel);

                // The title text is fixed and only the second span is bound, so the label reads
                // the title followed by the item's Complemento value.
                var complementTitle = new Span
                {
                    Text = "Complemento: ",
                    FontSize = captionSize,
                    Style = FindResource<Style>("Label-Palanquin-Bold"),
                    TextColor = FindResource<Color>("GrayLightVelnobex"),
                    FontAttributes = FontAttributes.Bold
                };

                var complementValue = new Span
                {
                    FontSize = microSize,
                    Style = FindResource<Style>("Label-Palanquin-Bold"),
                    TextColor = FindResource<Color>("GrayLightVelnobex")
                };
                complementValue.SetBinding(Span.TextProperty, "Complemento");

                var formattedComplement = new FormattedString();
                formattedComplement.Spans.Add(complementTitle);
                formattedComplement.Spans.Add(complementValue);

                var complementLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FormattedText = formattedComplement
                };
                // The whole complement line, title included, is shown or hidden by the item's
                // Visible value.
                complementLabel.SetBinding(VisualElement.IsVisibleProperty, "Visible");
                // Spanning all three columns lets the complement text use the full 270-unit width.
                Grid.SetColumnSpan(complementLabel, 3);
                Grid.SetRow(complementLabel, 1);
                grid.Children.Add(complementLabel);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// A key found in both dictionaries resolves to the page's entry.
        /// </summary>
        private T FindResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            // The indexer throws if the application dictionary lacks the key too, and the cast
            // throws if the stored value is not a T.
            return (T)Application.Current.Resources[key];
        }
    }
}
