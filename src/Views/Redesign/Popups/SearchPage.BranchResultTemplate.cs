/*
 * Builds the card layout used for each item of a result list in this popup page, in code rather
 * than markup. Each item becomes a bordered frame holding a rounded photo, an overlay image whose
 * opacity the item controls, the name, an open-state link, the address, a preparation time, five
 * star images with a rating text, a distance and a "Ver" button. Colours, styles and converters
 * are looked up by key through FindResource, which tries the page dictionary first and then the
 * application one. Most bindings read properties of the bound item, while the schedule tap, the
 * address tap and the button bind to commands on the page itself and pass the whole item as their
 * parameter.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Velnobex.Controls;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Services;
using XamEffects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Redesign.Popups
{
    public partial class SearchPage : PopupPage
    {
        public SearchPage()
        {
            // Loads the page's markup, which also fills its Resources, so FindResource can only
            // see page-level entries once this has run.
            InitializeComponent();
        }

        /// <summary>
        /// Looks a key up in the page dictionary first and falls back to the application
        /// dictionary, so a page entry overrides an application entry with the same key.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // When neither dictionary holds the key, the outcome rests on the application
            // dictionary's indexer, and the casts at the call sites then get whatever it yields.
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// The factory lambda runs once per realised cell, so every resource lookup and binding
        /// below is repeated for each item rather than done once when this method is called.
        /// </summary>
        private DataTemplate CreateSucursalTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { RowSpacing = 2 };
                // Column 0 has a fixed width of 115 for the 100-wide photo, column 1 takes the
                // remaining width for the text, and column 2 sizes to the schedule link in row 0.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(115) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // Five auto-height rows are created because the photo column spans rows 0 to 4 and
                // each text line sits in its own row.
                for (int row = 0; row < 5; row++)
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var photo = new CircleImage
                {
                    HeightRequest = 100,
                    WidthRequest = 100,
                    Aspect = Aspect.AspectFill,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // The image source comes from the item's "foto" property; the frame around it
                // clips the circle image to rounded corners of radius 12.
                photo.SetBinding(Image.SourceProperty, "foto", BindingMode.TwoWay);
                var photoFrame = new Frame
                {
                    Padding = new Thickness(0),
                    CornerRadius = 12,
                    HasShadow = false,
                    IsClippedToBounds = true,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Content = photo
                };
                Grid.SetColumn(photoFrame, 0);
                Grid.SetRow(photoFrame, 0);
                Grid.SetRowSpan(photoFrame, 5);
                grid.Children.Add(photoFrame);

                // This image fills the same grid cell as the photo, and because it is added to the
                // grid later it is drawn on top of the photo.
                var closedImage = new Image
                {
                    Source = "close",
                    HeightRequest = 100,
                    WidthRequest = 100,
                    Aspect = Aspect.AspectFill,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                var closedFrame = new Frame
                {
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    CornerRadius = 12,
                    BackgroundColor = Color.Transparent,
                    HasShadow = false,
                    IsClippedToBounds = true,
                    Content = closedImage
                };
                // The item's "OpacityImage" value controls how visible the overlay is: at 0 only
                // the photo shows, at 1 the overlay fully covers it.
                closedFrame.SetBinding(VisualElement.OpacityProperty, "OpacityImage");
                Grid.SetColumn(closedFrame, 0);
                Grid.SetRow(closedFrame, 0);
                Grid.SetRowSpan(closedFrame, 5);
                grid.Children.Add(closedFrame);

                var nameLabel = new Label
                {
                    HeightRequest = 12,
                    WidthRequest = 220,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 15,
                    TextColor = (Color)FindResource("NavyBlueVelnobex"),
                    Style = (Style)FindResource("Label-Palanquin-Bold"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The name shares row 0 with the schedule link in column 2, and tail truncation
                // keeps a long name on one line.
                nameLabel.SetBinding(Label.TextProperty, "sucursal", BindingMode.TwoWay);
                Grid.SetColumn(nameLabel, 1);
                Grid.SetRow(nameLabel, 0);
                grid.Children.Add(nameLabel);

                var scheduleLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 5,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetColumn(scheduleLayout, 2);
                Grid.SetRow(scheduleLayout, 0);
                // The touch effect gives the schedule link a white press feedback, and the tap
                // command is bound on the same layout.
                scheduleLayout.SetValue(TouchEffect.ColorProperty, Color.White);
                // The binding source is the page, so the command is read from the page's
                // properties and not from the item.
                scheduleLayout.SetBinding(Commands.TapProperty, new Binding("ShowScheduleCommand", source: this));
                // The "." path passes the cell's whole bound item to the command as its parameter.
                scheduleLayout.SetBinding(Commands.TapParameterProperty, ".");

                var calendarIcon = new Label
                {
                    FontFamily = "fontellotogly",
                    Text = (string)FindResource("Calendar"),
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The icon glyph comes from the "Calendar" resource drawn in the "fontellotogly"
                // font, and its colour follows the item's "abierta" value through the colour
                // converter.
                calendarIcon.SetBinding(Label.TextColorProperty, new Binding("abierta", converter: (IValueConverter)FindResource("BoolToColorConverter")));
                scheduleLayout.Children.Add(calendarIcon);

                var openLabel = new Label
                {
                    Style = (Style)FindResource("Label-Palanquin-Bold"),
                    TextDecorations = TextDecorations.Underline,
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The text and the colour of the link are both derived from the same "abierta"
                // value, each through its own converter, so they change together.
                openLabel.SetBinding(Label.TextProperty, new Binding("abierta", converter: (IValueConverter)FindResource("BoolToStringConverter")));
                openLabel.SetBinding(Label.TextColorProperty, new Binding("abierta", converter: (IValueConverter)FindResource("BoolToColorConverter")));
                scheduleLayout.Children.Add(openLabel);
                grid.Children.Add(scheduleLayout);

                var addressLabel = new Label
                {
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 11,
                    Opacity = 0.5,
                    TextDecorations = TextDecorations.Underline,
                    TextColor = (Color)FindResource("NavyBlueVelnobex"),
                    Style = (Style)FindResource("Label-Palanquin-Regular"),
                    VerticalTextAlignment = TextAlignment.Start
                };
                addressLabel.SetBinding(Label.TextProperty, "direccion", BindingMode.TwoWay);
                Grid.SetColumn(addressLabel, 1);
                Grid.SetRow(addressLabel, 1);
                // The address spans columns 1 and 2, using the width that the schedule link takes
                // up in row 0.
                Grid.SetColumnSpan(addressLabel, 2);
                var mapsTap = new TapGestureRecognizer();
                // Tapping the address runs the page's maps command with the item as parameter, in
                // the same way as the schedule link.
                mapsTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("OpenGoogleMapsCommand", source: this));
                mapsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                addressLabel.GestureRecognizers.Add(mapsTap);
                grid.Children.Add(addressLabel);

                var preparationLabel = new Label
                {
                    FontSize = 11,
                    Margin = new Thickness(0, -5, 0, 0),
                    Opacity = 0.5,
                    TextColor = (Color)FindResource("NavyBlueVelnobex"),
                    Style = (Style)FindResource("Label-Palanquin-Regular")
                };
                preparationLabel.SetBinding(Label.TextProperty, "TiempoPreparacionUI", BindingMode.TwoWay);
                Grid.SetColumn(preparationLabel, 1);
                Grid.SetRow(preparationLabel, 2);
                Grid.SetColumnSpan(preparationLabel, 2);
                grid.Children.Add(preparationLabel);

                var ratingLayout = new StackLayout
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, -2, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 1
                };
                Grid.SetColumn(ratingLayout, 1);
                Grid.SetColumnSpan(ratingLayout, 2);
                Grid.SetRow(ratingLayout, 3);
                // The loop binds star images to the item properties "star1" to "star5" in turn, so
                // the item supplies one image source per star.
                for (int star = 1; star <= 5; star++)
                {
                    var starImage = new Image
                    {
                        HeightRequest = 15,
                        WidthRequest = 15,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                    starImage.SetBinding(Image.SourceProperty, "star" + star, BindingMode.TwoWay);
                    ratingLayout.Children.Add(starImage);
                }
                var ratingLabel = new Label
                {
                    FontSize = 11,
                    TextColor = (Color)FindResource("NavyBlueVelnobex"),
                    Style = (Style)FindResource("Label-Palanquin-Regular"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The rating text follows the fifth star inside the same horizontal layout, 1 unit
                // apart.
                ratingLabel.SetBinding(Label.TextProperty, "calificacionText", BindingMode.TwoWay);
                ratingLayout.Children.Add(ratingLabel);
                grid.Children.Add(ratingLayout);

                var bottomLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetColumn(bottomLayout, 1);
                Grid.SetColumnSpan(bottomLayout, 2);
                Grid.SetRow(bottomLayout, 4);

                var distanceLabel = new Label
                {
                    FontSize = 11,
                    Opacity = 0.5,
                    VerticalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(0, -5, 0, 0),
                    TextColor = (Color)FindResource("NavyBlueVelnobex"),
                    Style = (Style)FindResource("Label-Palanquin-Regular")
                };
                // The string format wraps the item's "distancia" value, so a value of 2.5 is shown
                // as "Distancia 2.5 km".
                distanceLabel.SetBinding(Label.TextProperty, new Binding("distancia", BindingMode.TwoWay, stringFormat: "Distancia {0} km"));
                bottomLayout.Children.Add(distanceLabel);

                var viewButton = new Button
                {
                    Text = "Ver",
                    Padding = new Thickness(-1),
                    FontSize = 11,
                    WidthRequest = 80,
                    HeightRequest = 28,
                    TextColor = Color.White,
                    BackgroundColor = (Color)FindResource("GreenVelnobex"),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    CornerRadius = Device.RuntimePlatform == Device.Android ? 18 : Device.RuntimePlatform == Device.iOS ? 15 : 0
                };
                // Pressing the button runs the page's view command and passes the whole item as
                // its parameter.
                viewButton.SetBinding(Button.CommandProperty, new Binding("ViewSucursalCommand", source: this));
                viewButton.SetBinding(Button.CommandParameterProperty, ".");
                bottomLayout.Children.Add(viewButton);
                grid.Children.Add(bottomLayout);

                // The grid is wrapped in an outer frame that supplies the gray border, an inner
                // padding of 8 and the 10 by 5 margins between cards.
                return new Frame
                {
                    Padding = new Thickness(8),
                    Margin = new Thickness(10, 5, 10, 5),
                    HasShadow = false,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    CornerRadius = 5,
                    BorderColor = (Color)FindResource("GrayVelnobex"),
                    IsClippedToBounds = true,
                    Content = grid
                };
            });
        }
    }
}
