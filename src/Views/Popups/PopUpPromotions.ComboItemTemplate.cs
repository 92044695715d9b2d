/*
 * Builds, in code, the list-cell template for one combo row of the promotions popup: a ViewCell
 * holding a bordered Frame whose horizontal layout puts bound text labels on the left and a price
 * label with a button on the right. Colors and styles are looked up by key, first in the popup's
 * own resources and then in the application's. The row's binding context is the item itself: the
 * details label calls a tap handler on the owning page, and the button takes its command from the
 * element named "Promotions" on that page, passing the item along. The root field must be set
 * before the template is loaded, because the tap handler and every resource lookup go through it.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Velnobex.Views.Popups
{
    public partial class PopUpPromotions : PopupPage
    {
        private sealed partial class axv
        {
            /// <summary>
            /// The owning popup page; every lookup below dereferences it, so a null value fails on
            /// the first resource read.
            /// </summary>
            internal PopUpPromotions root;
            /// <summary>
            /// Builds a new control tree on every call and returns the cell, so rows never share
            /// controls or handlers.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                // Gives each row its own name scope so names inside one cell cannot clash with
                // other rows or the page.
                NameScope.SetNameScope(cell, new NameScope());

                var frame = new Frame();
                // The cast throws if the resource is not a Color, and the lookup throws if neither
                // dictionary has the key.
                frame.BorderColor = (Color)FindResource("GreySkyVelnobex");
                frame.SetValue(View.MarginProperty, new Thickness(0d));
                frame.SetValue(Frame.HasShadowProperty, false);
                frame.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(2d));
                frame.SetValue(Frame.CornerRadiusProperty, 0f);

                var contentLayout = new StackLayout();
                contentLayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                contentLayout.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(15d, 0d, 15d, 0d));

                var infoLayout = new StackLayout();
                // Negative spacing pulls the four stacked labels 10 units closer than they would
                // otherwise sit.
                infoLayout.SetValue(StackLayout.SpacingProperty, -10.0);

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, "nombre");
                nameLabel.TextColor = (Color)FindResource("NavyBlueVelnobex");
                nameLabel.Style = (Style)FindResource("Label-Palanquin-Bold");
                nameLabel.SetValue(Label.FontSizeProperty, 18d);
                infoLayout.Children.Add(nameLabel);

                var branchLabel = new Label();
                branchLabel.SetBinding(Label.TextProperty, "sucursal");
                branchLabel.TextColor = (Color)FindResource("BlackVelnobex");
                branchLabel.Style = (Style)FindResource("Label-Palanquin-Bold");
                branchLabel.SetValue(Label.FontSizeProperty, 16d);
                infoLayout.Children.Add(branchLabel);

                var descriptionLabel = new Label();
                descriptionLabel.SetBinding(Label.TextProperty, "descripcion");
                descriptionLabel.SetValue(Label.TextColorProperty, Color.Gray);
                descriptionLabel.SetValue(View.MarginProperty, new Thickness(0d, 15d, 0d, 20d));
                descriptionLabel.Style = (Style)FindResource("Label-Palanquin-Regular");
                descriptionLabel.SetValue(Label.FontSizeProperty, 14d);
                infoLayout.Children.Add(descriptionLabel);

                var detailsLabel = new Label();
                detailsLabel.SetValue(Label.TextProperty, "Ver detalles");
                detailsLabel.TextColor = (Color)FindResource("NavyBlueVelnobex");
                detailsLabel.SetValue(Label.TextDecorationsProperty, TextDecorations.Underline);
                detailsLabel.SetValue(View.MarginProperty, new Thickness(0d, 0d, 0d, 10d));
                detailsLabel.Style = (Style)FindResource("Label-Palanquin-Regular");
                var detailsTap = new TapGestureRecognizer();
                detailsTap.Tapped += root.TapGestureRecognizer_Tapped_1;
                // "." binds the parameter to the whole row item, so the tap handler can tell which
                // combo was tapped.
                detailsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                detailsLabel.GestureRecognizers.Add(detailsTap);
                infoLayout.Children.Add(detailsLabel);
                contentLayout.Children.Add(infoLayout);

                var priceLayout = new StackLayout();
                priceLayout.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);

                var priceLabel = new Label();
                // The format puts a dollar sign before a two-decimal value, so 45.5 shows as
                // "$45.50" (the separator follows the current culture).
                priceLabel.SetBinding(Label.TextProperty, new Binding("precioCombo", stringFormat: "${0:F2}"));
                priceLabel.SetValue(View.MarginProperty, new Thickness(0d, 15d, 0d, 0d));
                priceLabel.SetValue(Label.TextColorProperty, Color.Black);
                priceLabel.SetValue(Label.FontSizeProperty, 16d);
                priceLabel.Style = (Style)FindResource("Label-Palanquin-Regular");
                priceLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
                priceLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.StartAndExpand);
                priceLayout.Children.Add(priceLabel);

                var useButton = new Button();
                useButton.SetValue(Button.TextProperty, "Usar");
                useButton.SetValue(Button.TextTransformProperty, TextTransform.None);
                useButton.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
                useButton.SetValue(View.VerticalOptionsProperty, LayoutOptions.EndAndExpand);
                useButton.SetValue(View.MarginProperty, new Thickness(0d, 0d, 0d, 15d));
                useButton.BackgroundColor = (Color)FindResource("GreenVelnobex");
                useButton.SetValue(Button.CornerRadiusProperty, 12);
                useButton.SetValue(VisualElement.HeightRequestProperty, 32.0);
                useButton.SetValue(VisualElement.WidthRequestProperty, 75.0);
                useButton.SetValue(Button.PaddingProperty, new Thickness(2d));
                useButton.SetValue(Button.TextColorProperty, Color.White);
                // The command comes from the named page element rather than the row, whose context
                // is the item; the lookup runs once per created row.
                useButton.SetBinding(Button.CommandProperty, new Binding("UseComboCommand", source: root.FindByName<object>("Promotions")));
                // Passing the row item lets one shared command know which combo was chosen.
                useButton.SetBinding(Button.CommandParameterProperty, ".");
                useButton.Style = (Style)FindResource("Button-Palanquin-Bold");
                priceLayout.Children.Add(useButton);
                contentLayout.Children.Add(priceLayout);

                frame.SetValue(ContentView.ContentProperty, contentLayout);
                cell.View = frame;
                return cell;
            }

            /// <summary>
            /// Page resources win over application resources; if both define a key, the page's
            /// value is returned.
            /// </summary>
            private object FindResource(string key)
            {
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                {
                    return value;
                }
                // Reached when the page has no dictionary or lacks the key; the application
                // indexer throws for a key it also lacks.
                return Application.Current.Resources[key];
            }
        }
    }
}
