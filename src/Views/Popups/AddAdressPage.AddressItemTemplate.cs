/*
 * Builds in code the row template for the popup's address list. Each row shows a favorite icon,
 * the address and name text and a swipe hint, all inside a SwipeView whose right-side item deletes
 * the row. Styles and colors come from GetResource, which checks the page's resources before the
 * application's. Deletion runs through the OnDelete_Invoke event handler and favoriting through
 * the page's SetFavoriteCommand. Both receive the row's bound item as their parameter.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Velnobex.Views.Popups
{
    public partial class AddAdressPage : PopupPage
    {
        /// <summary>
        /// Checks the page-level dictionary first so a page can override an application-wide key. A
        /// key missing from both goes to the application indexer with no further fallback. Callers
        /// cast the result directly, so the stored value must be the Style or Color they expect.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }

        private DataTemplate CreateAddressItemTemplate()
        {
            // The factory runs once for each cell created, so every row gets its own controls and
            // its own Invoked subscription.
            return new DataTemplate(() =>
            {
                var deleteIcon = new Image
                {
                    Source = "deleteW",
                    HeightRequest = 30d,
                    WidthRequest = 30d
                };

                var deleteLabel = new Label
                {
                    Text = "Eliminar",
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    Style = (Style)GetResource("Label-Palanquin-Bold")
                };

                var deleteContent = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                deleteContent.Children.Add(deleteIcon);
                deleteContent.Children.Add(deleteLabel);

                var deleteFrame = new Frame
                {
                    CornerRadius = 1f,
                    BackgroundColor = (Color)GetResource("RedVelnobex"),
                    HasShadow = false,
                    WidthRequest = 50d,
                    Padding = new Thickness(20d, 5d, 20d, 0d),
                    Content = deleteContent
                };

                var deleteItem = new SwipeItemView
                {
                    Content = deleteFrame
                };
                // The binding to "." passes the row's whole BindingContext, the address item, as
                // the command parameter, so the handler can tell which entry was swiped.
                deleteItem.Invoked += OnDelete_Invoke;
                deleteItem.SetBinding(SwipeItemView.CommandParameterProperty, new Binding("."));

                // Execute mode runs the delete as soon as the swipe completes, rather than leaving
                // the item revealed and waiting for a tap.
                var rightItems = new SwipeItems
                {
                    Mode = SwipeMode.Execute
                };
                rightItems.Add(deleteItem);

                var separator = new BoxView
                {
                    BackgroundColor = Color.Gray,
                    Opacity = 0.2,
                    HeightRequest = 1d,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var favoriteIcon = new SvgCachedImage
                {
                    HeightRequest = 15d,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 15d
                };
                favoriteIcon.SetBinding(CachedImage.SourceProperty, new Binding("IconFavorita", BindingMode.TwoWay));

                var favoriteTap = new TapGestureRecognizer();
                // The source is set to the page because SetFavoriteCommand is defined there and
                // not on the row item. The parameter binding below still resolves against the row
                // item.
                favoriteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SetFavoriteCommand", source: this));
                favoriteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var favoriteContainer = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Fill
                };
                // The recognizer sits on the container rather than the icon, so taps anywhere in
                // that column toggle the favorite.
                favoriteContainer.GestureRecognizers.Add(favoriteTap);
                favoriteContainer.Children.Add(favoriteIcon);

                var addressLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    TextColor = (Color)GetResource("NavyBlueVelnobex"),
                    Style = (Style)GetResource("Label-Palanquin-Bold")
                };
                // Binding paths such as "direccion" and "nombre" must match the item's property
                // names exactly, including case. A mismatch leaves the label blank and raises no
                // exception.
                addressLabel.SetBinding(Label.TextProperty, new Binding("direccion", BindingMode.TwoWay));

                var nameLabel = new Label
                {
                    FontSize = 11d,
                    TextColor = (Color)GetResource("GrayOxfordVelnobex"),
                    Style = (Style)GetResource("Label-Palanquin-Regular")
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("nombre", BindingMode.TwoWay));

                var textContainer = new StackLayout();
                textContainer.Children.Add(addressLabel);
                textContainer.Children.Add(nameLabel);

                var swipeHint = new Image
                {
                    Source = "swippe.png",
                    HeightRequest = 20d,
                    WidthRequest = 20d,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };

                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(8d),
                    Spacing = 10d
                };
                row.Children.Add(favoriteContainer);
                row.Children.Add(textContainer);
                row.Children.Add(swipeHint);

                var itemContent = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The separator is added above the content, so every row, including the first,
                // starts with a faint line.
                itemContent.Children.Add(separator);
                itemContent.Children.Add(row);

                var swipeView = new SwipeView
                {
                    RightItems = rightItems,
                    Content = itemContent
                };

                // The template returns a cell wrapping the SwipeView, which is the shape a
                // cell-based list expects from its item template.
                return new ViewCell
                {
                    View = swipeView
                };
            });
        }
    }
}
