/*
 * Builds the card template for BusinessMenu's list: a bordered frame holding a two-column grid
 * with text on the left and a photo on the right. Every shown value comes from a binding on the
 * item (nombre, descripcion, Stars, calificacion, precio, foto). Colours and styles are looked up
 * through FindResource. The star strip reuses CreateStarTemplate for its items.
 */
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using Velnobex.Controls;
using Velnobex.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views
{
    public partial class BusinessMenu : Rg.Plugins.Popup.Pages.PopupPage
    {
        public BusinessMenu()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Each call to the returned template's factory creates a fresh card, so no view is shared
        /// between rows.
        /// </summary>
        private DataTemplate BusinessTemplate()
        {
            return new DataTemplate(() =>
            {
                var card = new Frame
                {
                    HasShadow = false,
                    Margin = new Thickness(10, 0, 10, 0),
                    Padding = new Thickness(8),
                    CornerRadius = 5,
                    VerticalOptions = LayoutOptions.Center,
                    IsClippedToBounds = true,
                    BorderColor = (Color)FindResource("GrayVelnobex")
                };

                var grid = new Grid();
                // Column 0 takes what remains after the fixed 105-unit photo column; a grid 300
                // units wide leaves 195 for text. Rows are header (auto), rating (fixed 30) and
                // price (auto).
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(105) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Negative spacing pulls the description up 8 units under the name.
                var header = new StackLayout { Spacing = -8 };
                Grid.SetColumn(header, 0);
                Grid.SetRow(header, 0);

                var name = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    TextColor = (Color)FindResource("GreenVelnobex"),
                    Style = (Style)FindResource("Label-Palanquin-Bold")
                };
                name.SetBinding(Label.TextProperty, "nombre");
                header.Children.Add(name);

                var description = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    TextColor = (Color)FindResource("SkyBlueVelnobex"),
                    Style = (Style)FindResource("Label-Palanquin-Regular")
                };
                description.SetBinding(Label.TextProperty, "descripcion");
                header.Children.Add(description);
                grid.Children.Add(header);

                var rating = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 2
                };
                Grid.SetRow(rating, 1);
                Grid.SetColumn(rating, 0);
                // Spanning both columns gives the rating row the card's full width; the photo
                // frame, added to the grid later, also covers this row and is drawn over it where
                // they overlap.
                Grid.SetColumnSpan(rating, 2);

                // A fixed 80-unit width bounds the horizontal star list, so the score label
                // follows right after it.
                var stars = new CollectionView
                {
                    WidthRequest = 80,
                    ItemsLayout = LinearItemsLayout.Horizontal,
                    ItemTemplate = CreateStarTemplate()
                };
                stars.SetBinding(ItemsView.ItemsSourceProperty, "Stars");
                rating.Children.Add(stars);

                var score = new Label
                {
                    FontSize = 11,
                    WidthRequest = 25,
                    TextColor = (Color)FindResource("SkyBlueVelnobex"),
                    Style = (Style)FindResource("Label-Palanquin-Regular"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                // A calificacion of 4.5 is shown as "( 4.5 )".
                score.SetBinding(Label.TextProperty, "calificacion", stringFormat: "( {0} )");
                rating.Children.Add(score);
                grid.Children.Add(rating);

                var price = new Label
                {
                    FontSize = 18,
                    TextColor = (Color)FindResource("NavyBlueVelnobex"),
                    Style = (Style)FindResource("Label-Palanquin-Bold"),
                    VerticalTextAlignment = TextAlignment.End
                };
                Grid.SetColumn(price, 0);
                Grid.SetRow(price, 2);
                // {0:C} formats the price as currency in the current culture, e.g. 120 becomes
                // $120.00 under en-US.
                price.SetBinding(Label.TextProperty, "precio", BindingMode.OneWay, stringFormat: "{0:C}");
                grid.Children.Add(price);

                var photoFrame = new Frame
                {
                    Padding = new Thickness(1),
                    HasShadow = false,
                    CornerRadius = 10,
                    IsClippedToBounds = true,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(photoFrame, 1);
                Grid.SetRow(photoFrame, 0);
                // The photo spans all three rows and is centred vertically; the frame's corner
                // radius of 10 with IsClippedToBounds rounds the image corners.
                Grid.SetRowSpan(photoFrame, 3);

                // AspectFill fills the 80×110 box and crops any overflow instead of letterboxing.
                var photo = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 80,
                    HeightRequest = 110
                };
                photo.SetBinding(CachedImage.SourceProperty, "foto");
                photoFrame.Content = photo;
                grid.Children.Add(photoFrame);

                card.Content = grid;
                return card;
            });
        }
    }
}
