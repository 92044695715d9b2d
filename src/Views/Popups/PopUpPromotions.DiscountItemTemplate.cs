/*
 * Builds, in code, the view for one promotion card: a bordered frame holding an expander and a
 * "Usar" button. The expander header shows the bound name, branch name and code, plus a "Ver más"
 * link that reads "Ver menos" while the enclosing expander is open. Its content lists the coupon
 * descriptions using the owning popup's CreateCouponTypeView template. Resources are looked up on
 * the owning PopUpPromotions page first and then on the application. The button's command comes
 * from an element named "Promotions" on that page, so root must be set before LoadDataTemplate
 * runs.
 */
using Rg.Plugins.Popup.Pages;
using Velnobex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    public partial class PopUpPromotions : PopupPage
    {
        private sealed partial class PromotionItemTemplate
        {
            /// <summary>
            /// Owning popup, which supplies page resources, the coupon description template and the
            /// "Promotions" element. Every FindResource call and both lookups through root
            /// dereference it, so it must be assigned before LoadDataTemplate is called.
            /// </summary>
            internal PopUpPromotions root;
            /// <summary>
            /// Creates a new view tree on each call, so it can act as a DataTemplate factory. All
            /// text and visibility come from bindings on the item's BindingContext: nombre,
            /// nombreSucursal, codigo, HasDetail and CuponDescripcion.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var frame = new Frame
                {
                    BorderColor = (Color)FindResource("GreySkyVelnobex"),
                    Margin = new Thickness(0),
                    HasShadow = false,
                    Padding = new Thickness(2),
                    CornerRadius = 0,
                    IsClippedToBounds = true
                };

                var content = new StackLayout { Padding = new Thickness(10) };

                var expander = new Expander
                {
                    Margin = new Thickness(5),
                    IsExpanded = false,
                    IsClippedToBounds = true
                };

                var header = new StackLayout { Orientation = StackOrientation.Horizontal };
                // Negative spacing pulls the name, branch and code rows closer together than the
                // default spacing would.
                var titles = new StackLayout { Spacing = -10 };

                // One line with tail truncation and a 250 width request stops a long promotion
                // name from growing the title column and pushing the link in the same header row.
                var nameLabel = new Label
                {
                    TextTransform = TextTransform.Uppercase,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color)FindResource("BlackVelnobex"),
                    Style = (Style)FindResource("Label-Palanquin-Bold"),
                    FontSize = 18,
                    WidthRequest = 250
                };
                nameLabel.SetBinding(Label.TextProperty, "nombre");
                titles.Children.Add(nameLabel);

                var branchLabel = new Label
                {
                    TextColor = (Color)FindResource("BlackVelnobex"),
                    Style = (Style)FindResource("Label-Palanquin-Bold"),
                    FontSize = 16
                };
                branchLabel.SetBinding(Label.TextProperty, "nombreSucursal");
                titles.Children.Add(branchLabel);

                var codeRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 20, 0, 0)
                };

                var codeCaption = new Label
                {
                    Text = "Código:",
                    TextColor = Color.Gray,
                    FontSize = 14,
                    Style = (Style)FindResource("Label-Palanquin-Regular")
                };
                codeRow.Children.Add(codeCaption);

                var codeLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 14,
                    Style = (Style)FindResource("Label-Palanquin-Bold")
                };
                codeLabel.SetBinding(Label.TextProperty, "codigo");
                codeRow.Children.Add(codeLabel);

                titles.Children.Add(codeRow);
                header.Children.Add(titles);

                var moreLabel = new Label { Text = "Ver más" };
                // The link appears only when the bound item's HasDetail is true.
                moreLabel.SetBinding(VisualElement.IsVisibleProperty, "HasDetail");
                // Uses a dynamic resource, so the link color follows later changes to PrimaryColor
                // instead of being copied once.
                moreLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
                moreLabel.TextDecorations = TextDecorations.Underline;
                moreLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                moreLabel.Style = (Style)FindResource("Label-Palanquin-Regular");

                // Searches up the visual tree for the enclosing Expander. While its IsExpanded is
                // true, the setter replaces the text with "Ver menos"; when it becomes false, the
                // trigger reverts the text to "Ver más".
                var expandedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsExpanded", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Expander))),
                    Value = true
                };
                expandedTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = "Ver menos" });
                moreLabel.Triggers.Add(expandedTrigger);
                header.Children.Add(moreLabel);

                expander.Header = header;

                var detail = new StackLayout();
                var descriptions = new StackLayout();
                // Each element of the item's CuponDescripcion collection becomes one child view
                // built by root.CreateCouponTypeView.
                descriptions.SetBinding(BindableLayout.ItemsSourceProperty, "CuponDescripcion");
                descriptions.Margin = new Thickness(0, 12, 0, 0);

                BindableLayout.SetItemTemplate(descriptions, new DataTemplate(root.CreateCouponTypeView));

                detail.Children.Add(descriptions);
                expander.Content = detail;
                content.Children.Add(expander);

                var useButton = new Button
                {
                    Text = "Usar",
                    TextTransform = TextTransform.None,
                    Style = (Style)FindResource("Button-Palanquin-Bold"),
                    BackgroundColor = (Color)FindResource("GreenVelnobex"),
                    TextColor = Color.White,
                    CornerRadius = 15,
                    FontSize = 15,
                    Margin = new Thickness(10, 0, 10, 0),
                    Padding = new Thickness(2)
                };
                // The command is taken from the page's "Promotions" element because the card's
                // BindingContext is the promotion itself. The "." binding passes that promotion as
                // the command parameter.
                useButton.SetBinding(Button.CommandProperty, new Binding("UseDescuentoCommand", source: root.FindByName("Promotions")));
                useButton.SetBinding(Button.CommandParameterProperty, ".");
                useButton.HeightRequest = 40;
                content.Children.Add(useButton);

                frame.Content = content;
                return frame;
            }

            /// <summary>
            /// Page resources take priority over application ones. A key missing from both makes
            /// the application dictionary indexer throw, and a value of the wrong type makes the
            /// caller's cast throw.
            /// </summary>
            private object FindResource(string key)
            {
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }
        }
    }
}
