/*
 * Builds the search popup and, in code, a list cell template for search results. FindResource
 * supplies every colour and style the cell uses, checking the page's own resources before the
 * application's. Each cell is a rounded card: on the left, a stack with name, branch, one-line
 * description, price, and either an order button or a sold-out notice; on the right, a 100×100
 * photo. All text, visibility and the image are bound by property name to each cell's item, and
 * the order button's command is resolved on this page.
 */
using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using FFImageLoading.Forms;

using Velnobex.ViewModels;
using Velnobex.Models;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpSearch : PopupPage
    {
        public PopUpSearch()
        {
            // Loads the compiled XAML, so page-level resources exist before FindResource reads
            // them.
            InitializeComponent();
            
        }

        /// <summary>
        /// Page resources win over application resources for the same key. A key missing from both
        /// makes the application dictionary's indexer throw, and a value of the wrong type makes
        /// the caller's cast throw.
        /// </summary>
        object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Each call returns a fresh cell whose bindings resolve against the item set as its
        /// BindingContext, so the same template serves every result row.
        /// </summary>
        ViewCell CreateSearchResultCell()
        {
            var card = new Frame
            {
                Padding = new Thickness(10),
                Margin = new Thickness(5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 5f,
                BorderColor = (Color)FindResource("GrayVelnobex"),
                IsClippedToBounds = true,
                HasShadow = Device.RuntimePlatform == Device.Android
            };

            // Negative RowSpacing pulls the rows slightly together.
            var grid = new Grid
            {
                RowSpacing = -2,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The star column takes whatever width is left after the fixed 100-unit column, which
            // matches the photo's 100-unit width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            // Both the info stack and the photo span all three auto-height rows.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var info = new StackLayout
            {
                Spacing = -5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Placing the info stack in column 0 across every row keeps the text beside the photo
            // rather than above or below it.
            Grid.SetColumn(info, 0);
            Grid.SetRow(info, 0);
            Grid.SetRowSpan(info, 3);

            var header = new StackLayout { Spacing = -2 };

            var nameLabel = new Label
            {
                FontSize = 15,
                TextColor = (Color)FindResource("NavyBlueVelnobex"),
                Style = (Style)FindResource("Label-Palanquin-Bold"),
                VerticalTextAlignment = TextAlignment.Start
            };
            nameLabel.SetBinding(Label.TextProperty, "nombre");
            header.Children.Add(nameLabel);

            var branchLabel = new Label
            {
                FontSize = 12,
                Margin = new Thickness(0, -4, 0, 0),
                Opacity = 0.5,
                TextColor = (Color)FindResource("NavyBlueVelnobex"),
                Style = (Style)FindResource("Label-Palanquin-Bold")
            };
            branchLabel.SetBinding(Label.TextProperty, "sucursal");
            header.Children.Add(branchLabel);

            info.Children.Add(header);

            var descriptionLabel = new Label
            {
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 11,
                Opacity = 0.5,
                TextColor = (Color)FindResource("NavyBlueVelnobex"),
                Style = (Style)FindResource("Label-Palanquin-Regular"),
                VerticalTextAlignment = TextAlignment.Start
            };
            descriptionLabel.SetBinding(Label.TextProperty, "descripcion");
            info.Children.Add(descriptionLabel);

            var priceLabel = new Label
            {
                FontSize = 16,
                TextColor = (Color)FindResource("NavyBlueVelnobex"),
                Style = (Style)FindResource("Label-Palanquin-Bold"),
                VerticalTextAlignment = TextAlignment.Center
            };
            // The format adds a dollar sign in front of the bound value, so a precio of 25.5 shows
            // as "$25.5".
            priceLabel.SetBinding(Label.TextProperty, new Binding("precio", stringFormat: "${0}"));
            info.Children.Add(priceLabel);

            // Its corner radius is 15 on iOS and 18 on Android, roughly half its 30-unit height,
            // which gives a pill shape; other platforms get square corners.
            var orderButton = new Button
            {
                Text = "Pedir",
                Padding = new Thickness(-1),
                HeightRequest = 30,
                WidthRequest = 80,
                Margin = new Thickness(0, 14, 0, 0),
                FontSize = 11,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)FindResource("Label-Palanquin-Bold"),
                TextColor = Color.White,
                BackgroundColor = (Color)FindResource("GreenVelnobex"),
                CornerRadius = Device.RuntimePlatform == Device.iOS ? 15 : Device.RuntimePlatform == Device.Android ? 18 : 0
            };
            // The button shows only when the item's action value is true.
            orderButton.SetBinding(VisualElement.IsVisibleProperty, "action");
            // The command is looked up by name on this page, not on the item, because the cell's
            // BindingContext is the result item.
            orderButton.SetBinding(Button.CommandProperty, new Binding("AddProductCommand", source: this));
            // "." passes the whole bound item to the command, so the handler knows which product
            // was tapped.
            orderButton.SetBinding(Button.CommandParameterProperty, ".");
            info.Children.Add(orderButton);

            var soldOutLabel = new Label
            {
                Text = "Producto agotado",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.End,
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                TextColor = (Color)FindResource("SkyBlueVelnobex"),
                Style = (Style)FindResource("Label-Palanquin-Bold")
            };
            // This label's visibility is bound separately from the button's, so the item's two
            // values decide on their own whether each one shows.
            soldOutLabel.SetBinding(VisualElement.IsVisibleProperty, "sinExistencias");
            info.Children.Add(soldOutLabel);

            grid.Children.Add(info);

            // AspectFill fills the 100×100 box and crops whatever overflows.
            var photo = new CachedImage
            {
                HeightRequest = 100,
                WidthRequest = 100,
                Aspect = Aspect.AspectFill
            };
            photo.SetBinding(CachedImage.SourceProperty, "foto");

            // The zero-padding frame clips the photo to its 5-unit rounded corners, which the
            // image alone does not do.
            var photoFrame = new Frame
            {
                Padding = new Thickness(0),
                CornerRadius = 5f,
                HasShadow = false,
                IsClippedToBounds = true,
                Content = photo
            };
            Grid.SetColumn(photoFrame, 1);
            Grid.SetRow(photoFrame, 0);
            Grid.SetRowSpan(photoFrame, 3);
            grid.Children.Add(photoFrame);

            card.Content = grid;

            return new ViewCell { View = card };
        }
    }
}
