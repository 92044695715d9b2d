/*
 * Builds, in code, the item template for a product list in a popup page. Each item becomes a
 * bordered card: on the left, name, description, price, an "Agregar" button and an availability
 * label; on the right, a rounded product image and a hint icon. The card sits inside a SwipeView
 * whose single swipe item calls OnDelete for that item. Tapping the card or pressing the button
 * runs the page's own AddProductCommand with the item as parameter, while the other bindings read
 * properties of the item itself. Colors and styles are looked up in the application resources each
 * time a card is built.
 */
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlFilePath("Views/Popups/MyFavoritesPage.xaml")]
    public partial class MyFavoritesPage : PopupPage
    {
        /// <summary>
        /// The template's factory runs once for each displayed item, so every control, binding and
        /// event subscription below is created fresh for each card. The binding context of the
        /// returned SwipeView is the list item.
        /// </summary>
        private DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                // The text column is star-sized and takes the remaining width, while the image and
                // icon columns take their natural width. Rows 0 and 1 split the height left after
                // the fixed 50-unit bottom row.
                var mainGrid = new Grid
                {
                    RowSpacing = 0,
                    Margin = 10,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition {Width = GridLength.Auto},
                        new ColumnDefinition {Width = GridLength.Auto}
                    },
                    RowDefinitions =
                    {
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition {Height = new GridLength(50, GridUnitType.Absolute)}
                    }
                };

                #region Image product
                // IsClippedToBounds together with CornerRadius 10 crops the square image to
                // rounded corners; without clipping the image would draw over the corners.
                var inmFrameImage = new Frame
                {
                    Padding = 0,
                    CornerRadius = 10,
                    HasShadow = false,
                    IsClippedToBounds = true
                };
                // Spanning all three rows centers the image against the whole card height, in the
                // column between the text and the hint icon.
                Grid.SetColumn(inmFrameImage, 1);
                Grid.SetRow(inmFrameImage, 0);
                Grid.SetRowSpan(inmFrameImage, 3);


                var inmProductImage = new Image
                {
                    HeightRequest = 100,
                    WidthRequest = 100,
                    Aspect = Aspect.AspectFill,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // The image source comes from the item's "foto" property.
                inmProductImage.SetBinding(Image.SourceProperty, new Binding("foto", BindingMode.TwoWay));

                inmFrameImage.Content = inmProductImage;
                #endregion

                #region Cart Logo
                // A fixed image, not bound to the item, placed in the last column on the middle
                // row beside the product image.
                var inmAddIcon = new Image
                {
                    Source = ImageSource.FromFile("swippe.png"),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(inmAddIcon, 2);
                Grid.SetRow(inmAddIcon, 1);
                #endregion

                #region Content
                // The background colour of the delete action comes from the "RedVelnobex"
                // resource; the padding gives 20 units on each side and 5 on top.
                var inmContentFrame = new Frame
                {
                    BackgroundColor = (Color)Application.Current.Resources["RedVelnobex"],
                    Padding = new Thickness(20, 5, 20, 0),
                    WidthRequest = 50,
                };


                #region Eliminar
                var inmDelText = new Label
                {
                    Text = "Eliminar",
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    Style = (Style)Application.Current.Resources["Label-Palanquin-Bold"],
                    HorizontalTextAlignment = TextAlignment.Center
                };
                #endregion

                #region Icon delete img
                var stkDelImg = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // FFImageLoading's converter turns the "deleteW" string into an ImageSource, the
                // same way a XAML attribute value would be converted.
                var inmtDelIcon = new CachedImage
                {
                    Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("deleteW"),
                    HeightRequest = 30,
                    WidthRequest = 30
                };
                #endregion
                // Added first, so the icon sits above the "Eliminar" text in the vertical stack.
                stkDelImg.Children.Add(inmtDelIcon);
                stkDelImg.Children.Add(inmDelText);


                var swipeDel = new SwipeItemView
                {
                    Content = inmContentFrame
                };
                // The handler is subscribed on each card's own SwipeItemView, with that view as
                // sender; its CommandParameter holds the bound item because "." binds to the whole
                // binding context.
                swipeDel.Invoked += OnDelete;
                swipeDel.SetBinding(SwipeItemView.CommandParameterProperty, new Binding("."));
                // SwipeMode.Execute runs the item as soon as the swipe completes, instead of
                // leaving the action revealed for a second tap. This collection is assigned to
                // RightItems below.
                var swipeItemsLeft = new SwipeItems
                {
                    Mode = SwipeMode.Execute
                };
                swipeItemsLeft.Add(swipeDel);
                inmContentFrame.Content = stkDelImg;

                // The top margin of 10 separates consecutive cards.
                var swipeGroup = new SwipeView
                {
                    Margin = new Thickness(0, 10, 0, 0),
                    RightItems = swipeItemsLeft
                };
                #endregion

                #region Info product

                var inmTapGesture = new TapGestureRecognizer();
                // source: this resolves the command on this page rather than on the item, because
                // inside the template the binding context is the item; the "." parameter then
                // passes the item to the command.
                inmTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("AddProductCommand", source: this));
                inmTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var inmGridContent = new Frame
                {
                    GestureRecognizers =
                    {
                        inmTapGesture
                    },
                    CornerRadius = 5,
                    Padding = 5,
                    BorderColor = (Color)Application.Current.Resources["GrayVelnobex"],
                    HasShadow = false
                };



                // The name stays on a single line with a trailing ellipsis. The negative top
                // margin of 7 pulls it up toward the top of the card.
                var inmTittleLabel = new Label
                {
                    MaxLines = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 13,
                    Style = (Style)Application.Current.Resources["Label-Palanquin-Bold"],
                    Margin = new Thickness(0, -7, 0, 0),
                    VerticalTextAlignment = TextAlignment.Start,
                    TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"]
                };
                inmTittleLabel.SetBinding(Label.TextProperty, new Binding("nombre", BindingMode.TwoWay));


                // The description shows at most two lines at half opacity, and the LineHeight
                // multiplier of 0.7 packs the lines closer together.
                var inmDescriptionLabel = new Label
                {
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 11,
                    LineHeight = 0.7,
                    Opacity = 0.5,
                    TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"],
                    //Visual Customizing
                    Style = (Style)Application.Current.Resources["Label-Palanquin-Regular"]
                };
                inmDescriptionLabel.SetBinding(Label.TextProperty, new Binding("descripcion", BindingMode.TwoWay));

                var inmPriceLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 16,
                    //Visual Customizing
                    TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"],
                    Style = (Style)Application.Current.Resources["Label-Palanquin-Bold"]
                };
                // "{0:C}" formats the price as currency in the current culture; for example, 12.5
                // becomes "$12.50" under en-US.
                inmPriceLabel.SetBinding(Label.TextProperty, new Binding("precio", BindingMode.TwoWay, stringFormat: "{0:C}"));

                var stkLabel = new StackLayout
                {
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children =
                    {
                        inmTittleLabel,inmDescriptionLabel,inmPriceLabel
                    }
                };
                Grid.SetRow(stkLabel, 0);
                Grid.SetRowSpan(stkLabel, 3);
                Grid.SetColumn(stkLabel, 0);
                #endregion
                #region Add an itemmenu

                // Sizes depend on the platform: iOS gets height 25 and radius 13, Android gets
                // height 30 and radius 18, and any other platform gets 0 for both.
                var inmAddMenu = new Button
                {
                    Text = "Agregar",
                    Margin = new Thickness(0, 14, 0, 0),
                    WidthRequest = 80,
                    FontSize = 11,
                    Padding=0,
                    CornerRadius = Device.RuntimePlatform == Device.iOS ? 13 : Device.RuntimePlatform == Device.Android ? 18 : 0,
                    HeightRequest = Device.RuntimePlatform == Device.iOS ? 25 : Device.RuntimePlatform == Device.Android ? 30 : 0,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Style = (Style)Application.Current.Resources["Label-Palanquin-Bold"],
                    BackgroundColor = (Color)Application.Current.Resources["GreenVelnobex"],
                    TextColor = Color.White
                };
                Grid.SetRow(inmAddMenu, 1);
                // The button uses the same command and parameter as the card tap, so both ways of
                // adding pass the same item to AddProductCommand.
                inmAddMenu.SetBinding(Button.CommandProperty, new Binding("AddProductCommand", source: this));
                inmAddMenu.SetBinding(Button.CommandParameterProperty, new Binding("."));
                // The button is visible according to the item's "action" property, and its opacity
                // follows the item's "ColorAvailable" property.
                inmAddMenu.SetBinding(VisualElement.IsVisibleProperty,
                                        new Binding("action"));
                inmAddMenu.SetBinding(VisualElement.OpacityProperty, new Binding("ColorAvailable"));
                #endregion

                var inmAvaliableLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.End,
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    Style = (Style)Application.Current.Resources["Label-Palanquin-Bold"],
                    TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"],

                };
                // Both text and visibility come from the item, through the "textLabel" and
                // "sinExistencias" properties.
                inmAvaliableLabel.SetBinding(Label.TextProperty, "textLabel");
                inmAvaliableLabel.SetBinding(IsVisibleProperty, "sinExistencias");

                // These are appended after the price, so the stack reads name, description, price,
                // button, then availability label.
                stkLabel.Children.Add(inmAddMenu);
                stkLabel.Children.Add(inmAvaliableLabel);

                // Each grid child takes its row and column from the attached values set earlier.
                // The order of adding only decides which child draws on top where cells overlap.
                mainGrid.Children.Add(stkLabel);
                mainGrid.Children.Add(inmFrameImage);
                mainGrid.Children.Add(inmAddIcon);

                // The nesting from the outside in is SwipeView, then the bordered Frame carrying
                // the tap gesture, then the Grid. The SwipeView is what the template returns for
                // each item.
                inmGridContent.Content = mainGrid;
                swipeGroup.Content = inmGridContent;

                return swipeGroup;
            });
        }
    }
}
