/*
 * Builds, in code, one row template for a list: a ViewCell whose grid holds a bordered product
 * card (text, price, add button, stock label and photo) and a small favorite badge that overlaps
 * the card's top-right corner. Every binding without a source resolves against the row's item,
 * while the add and favorite commands and the swipe handler come from the page held in root.
 * Colors and styles are looked up through FindResource, which checks the page's dictionary before
 * the application's. root must be set before LoadDataTemplate runs, since both methods read it.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace Velnobex.Views {
    public partial class BusinessDetailPage2 : ContentPage {
        
        private sealed partial class oz {
            /// <summary>
            /// Page that supplies commands, the swipe handler and the first resource dictionary; if
            /// it is null, LoadDataTemplate throws.
            /// </summary>
            internal BusinessDetailPage2 root;
            
            /// <summary>
            /// Each call builds a fresh control tree, so every cell gets its own controls and
            /// bindings rather than shared instances.
            /// </summary>
            internal object LoadDataTemplate() {
                var cell = new ViewCell();

                // Negative row spacing pulls row 1 up into row 0: row 0 is 45 high, so row 1
                // starts at 45 - 25 = 20, and the card slides under the badge's lower half.
                var rowGrid = new Grid {
                    Margin = new Thickness(5, 1, 5, 1),
                    RowSpacing = -25
                };
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Fixed 45-wide column that holds the badge; the card spans both columns so the
                // badge sits over its right edge.
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });
                rowGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
                rowGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
                // Right swipes anywhere on the row go to the page's handler, which receives this
                // row's grid as sender.
                swipe.Swiped += root.SwipeGestureRecognizer_Swiped;
                rowGrid.GestureRecognizers.Add(swipe);

                // The casts throw if a key resolves to a resource of another type.
                var cardFrame = new Frame {
                    CornerRadius = 5,
                    Margin = new Thickness(2),
                    Padding = new Thickness(5),
                    HasShadow = false,
                    BorderColor = (Color)FindResource("GrayVelnobex")
                };
                Grid.SetColumn(cardFrame, 0);
                Grid.SetColumnSpan(cardFrame, 2);
                Grid.SetRow(cardFrame, 1);

                // Column 1 is a fixed 100 wide to match the 100x100 photo; the text stack and the
                // photo each span all three rows.
                var cardGrid = new Grid {
                    RowSpacing = 0,
                    Margin = new Thickness(10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

                var infoStack = new StackLayout {
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(infoStack, 0);
                Grid.SetRowSpan(infoStack, 3);
                Grid.SetColumn(infoStack, 0);

                // Negative top margin lifts the single truncated line closer to the card's top
                // edge.
                var nameLabel = new Label {
                    MaxLines = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0, -7, 0, 0),
                    FontSize = 13,
                    TextColor = (Color)FindResource("NavyBlueVelnobex"),
                    Style = (Style)FindResource("Label-Palanquin-Bold"),
                    VerticalTextAlignment = TextAlignment.Start
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("nombre", BindingMode.TwoWay));
                infoStack.Children.Add(nameLabel);

                var descriptionLabel = new Label {
                    FontSize = 11,
                    MaxLines = 3,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = TextAlignment.Center,
                    Opacity = 0.5,
                    TextColor = (Color)FindResource("NavyBlueVelnobex"),
                    Style = (Style)FindResource("Label-Palanquin-Regular")
                };
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("descripcion", BindingMode.TwoWay));
                infoStack.Children.Add(descriptionLabel);

                var priceLabel = new Label {
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 16,
                    TextColor = (Color)FindResource("NavyBlueVelnobex"),
                    Style = (Style)FindResource("Label-Palanquin-Bold")
                };
                // "{0:C}" formats the bound value as currency in the current culture, so 12.5
                // shows as "$12.50" under en-US.
                priceLabel.SetBinding(Label.TextProperty, new Binding("precio", BindingMode.TwoWay, stringFormat: "{0:C}"));
                infoStack.Children.Add(priceLabel);

                // Corner radius and height differ per platform: 13 and 25 on iOS, 18 and 30 on
                // Android, and 0 for both anywhere else.
                var addButton = new Button {
                    Text = "Agregar",
                    Margin = new Thickness(0, 4, 0, 0),
                    WidthRequest = 80,
                    Padding = new Thickness(0),
                    FontSize = 11,
                    Style = (Style)FindResource("Label-Palanquin-Bold"),
                    TextColor = Color.White,
                    BackgroundColor = (Color)FindResource("GreenVelnobex"),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    CornerRadius = Device.RuntimePlatform == Device.iOS ? 13 : Device.RuntimePlatform == Device.Android ? 18 : 0,
                    HeightRequest = Device.RuntimePlatform == Device.iOS ? 25 : Device.RuntimePlatform == Device.Android ? 30 : 0
                };
                Grid.SetRow(addButton, 1);
                // The button appears only when the item's "action" value is true, and its opacity
                // follows "ColorAvailable".
                addButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("action"));
                addButton.SetBinding(VisualElement.OpacityProperty, new Binding("ColorAvailable"));
                // The command comes from the page, not the item, because the source is root; the
                // "." binding passes the whole row item as the parameter.
                addButton.SetBinding(Button.CommandProperty, new Binding("AddProductCommand", source: root));
                addButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                infoStack.Children.Add(addButton);

                var stockLabel = new Label {
                    VerticalTextAlignment = TextAlignment.End,
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    TextColor = (Color)FindResource("SkyBlueVelnobex"),
                    Style = (Style)FindResource("Label-Palanquin-Bold")
                };
                stockLabel.SetBinding(Label.TextProperty, new Binding("textLabel"));
                // The stock text shows only when the item's "sinExistencias" value is true.
                stockLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("sinExistencias"));
                infoStack.Children.Add(stockLabel);

                cardGrid.Children.Add(infoStack);

                // With clipping on, the 10-unit corner radius rounds the photo's corners, since
                // the frame has no padding.
                var photoFrame = new Frame {
                    Padding = new Thickness(0, 0, 0, 0),
                    CornerRadius = 10,
                    HasShadow = false,
                    IsClippedToBounds = true
                };
                Grid.SetColumn(photoFrame, 1);
                Grid.SetRow(photoFrame, 0);
                Grid.SetRowSpan(photoFrame, 3);

                var photoImage = new Image {
                    HeightRequest = 100,
                    WidthRequest = 100,
                    Aspect = Aspect.AspectFill,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                photoImage.SetBinding(Image.SourceProperty, new Binding("foto", BindingMode.TwoWay));
                photoFrame.Content = photoImage;
                cardGrid.Children.Add(photoFrame);

                cardFrame.Content = cardGrid;
                rowGrid.Children.Add(cardFrame);

                // Scaled to 80% and nudged right by the 6/-6 margins; it shares row 0 and column 1
                // with the card's top overlap, and draws above the card because it is added later.
                var favoriteFrame = new Frame {
                    ScaleX = 0.8,
                    ScaleY = 0.8,
                    Margin = new Thickness(6, 0, -6, 0),
                    Padding = new Thickness(5),
                    CornerRadius = 23,
                    IsClippedToBounds = true,
                    WidthRequest = 30,
                    BorderColor = (Color)FindResource("GrayVelnobex"),
                    HasShadow = Device.RuntimePlatform == Device.Android
                };
                // Shown and hidden together with the add button, since both bind to "action".
                favoriteFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("action"));
                Grid.SetColumn(favoriteFrame, 1);
                Grid.SetRow(favoriteFrame, 0);

                var favoriteIcon = new SvgCachedImage {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 5, 0, 0)
                };
                // Uses the SVG-capable image so the item's "iconFavorito" source can be an SVG.
                favoriteIcon.SetBinding(CachedImage.SourceProperty, new Binding("iconFavorito", BindingMode.TwoWay));

                var favoriteTap = new TapGestureRecognizer();
                // The tap sits on the icon, not the frame, so only the icon area triggers the
                // page's FavoriteCommand, with the row item as its parameter.
                favoriteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("FavoriteCommand", source: root));
                favoriteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                favoriteIcon.GestureRecognizers.Add(favoriteTap);

                favoriteFrame.Content = favoriteIcon;
                rowGrid.Children.Add(favoriteFrame);

                cell.View = rowGrid;
                return cell;
            }

            /// <summary>
            /// Checks only root's own dictionary before the application's; if the key is in
            /// neither, the application dictionary's indexer throws.
            /// </summary>
            private object FindResource(string key) {
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }
        }
    }
}
