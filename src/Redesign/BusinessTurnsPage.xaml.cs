/*
 * Builds a page that shows a list of business turns from a BusinessTurnsViewModel and can build a
 * card view for one turn in code. The constructor sets the view model as the binding context and
 * registers its Details property with the XAML list. Swiping a card right passes that card's turn
 * to the view model's ViewScheduleCommand. CreateTurnView lays out the card: photo, closed
 * overlay, name, open state, preparation time, stars and distance. It binds almost every field to
 * the card's inherited item, and binds the schedule and "Ver" commands to an element looked up by
 * name. GetResource looks in page resources before application resources.
 */
using Acr.UserDialogs;
using ImageCircle.Forms.Plugin.Abstractions;
using LiteDB;
using MonkeyCache.FileStore;
using Velnobex.Controls;
using Velnobex.Services;
using Velnobex.Settings;
using Velnobex.ViewModels;
using Velnobex.ViewModels.Redesign;
using Velnobex.Views.Curotier;
using XamEffects;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Redesign
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusinessTurnsPage : ContentPage
    {
        public BusinessTurnsPage(BusinessTurnsViewModel context)
        {
            // InitializeComponent runs first so that the elements and resources declared in XAML
            // exist before the binding context and the Details registration use them.
            InitializeComponent();
            BindingContext = context;
            ListView.AddListPropertyChanged(nameof(BusinessTurnsViewModel.Details));
        }

        /// <summary>
        /// The handler acts only when the swiped element's binding context is a BusinessTurn, so
        /// swipes on anything else are ignored. The null-conditional makes it do nothing when the
        /// page's context is not a BusinessTurnsViewModel.
        /// </summary>
        public void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            if (sender is Element element && element.BindingContext is BusinessTurn turn)
            {
                (BindingContext as BusinessTurnsViewModel)?.ViewScheduleCommand.Execute(turn);
            }
        }

        /// <summary>
        /// Page-level resources take priority over application-wide ones with the same key. The
        /// cast throws if the stored value is not a T, and the application dictionary's indexer
        /// throws KeyNotFoundException when neither dictionary has the key.
        /// </summary>
        private T GetResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (T)value;
            }
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Bindings created here without an explicit source resolve against the binding context the
        /// card inherits. The card only fills in once it is given an item exposing foto, sucursal,
        /// negAbierto, TiempoPreparacionUI, star1 to star5, calificacion, distancia and
        /// OpacityImage.
        /// </summary>
        private Frame CreateTurnView()
        {
            // The looked-up element is the explicit source for the schedule tap command and the
            // "Ver" button command, so those commands come from it rather than from the card's
            // item.
            var categoriesPage = FindByName("categotiesPage");

            var card = new Frame
            {
                Padding = new Thickness(8),
                Margin = new Thickness(5),
                HasShadow = false,
                CornerRadius = 5,
                BorderColor = GetResource<Color>("GrayVelnobex"),
                IsClippedToBounds = true
            };
            // A right swipe on the card calls SwipeGestureRecognizer_Swiped with the card as
            // sender. The card's inherited binding context is therefore the turn that handler
            // checks for.
            var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            swipe.Swiped += SwipeGestureRecognizer_Swiped;
            card.GestureRecognizers.Add(swipe);

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowSpacing = 2
            };
            // Column 0 has a fixed width of 115 to hold the 100-unit photo, column 1 takes the
            // remaining width, and column 2 sizes to the state link and button. The first three
            // rows size to content, and the last row is fixed at 30.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(115) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });

            // Branch photo
            var photo = new CircleImage
            {
                HeightRequest = 100,
                WidthRequest = 100,
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            photo.SetBinding(Image.SourceProperty, new Binding("foto", BindingMode.TwoWay));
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
            // Spanning all four rows keeps the photo beside every text row, filling the card's
            // full height.
            Grid.SetRowSpan(photoFrame, 4);
            grid.Children.Add(photoFrame);

            // Closed overlay
            var closedImage = new Image
            {
                Source = ImageSource.FromFile("close"),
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
            // The overlay shares the photo's cell and is added after it, so it draws on top. Its
            // opacity, bound to OpacityImage, decides how much of the close image covers the
            // photo.
            closedFrame.SetBinding(VisualElement.OpacityProperty, new Binding("OpacityImage"));
            Grid.SetColumn(closedFrame, 0);
            Grid.SetRow(closedFrame, 0);
            Grid.SetRowSpan(closedFrame, 4);
            grid.Children.Add(closedFrame);

            // Branch name
            var nameLabel = new Label
            {
                WidthRequest = 220,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 15,
                TextColor = GetResource<Color>("NavyBlueVelnobex"),
                Style = GetResource<Style>("Label-Palanquin-Bold"),
                VerticalTextAlignment = TextAlignment.Center
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("sucursal", BindingMode.TwoWay));
            Grid.SetColumn(nameLabel, 1);
            Grid.SetRow(nameLabel, 0);
            grid.Children.Add(nameLabel);

            // Open / closed state
            var scheduleLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetColumn(scheduleLayout, 2);
            Grid.SetRow(scheduleLayout, 0);
            // The tap highlight comes from XamEffects' TouchEffect. The tap parameter binding "."
            // hands the card's own item to ShowScheduleCommand.
            scheduleLayout.SetValue(TouchEffect.ColorProperty, Color.White);
            scheduleLayout.SetBinding(Commands.TapProperty, new Binding("ShowScheduleCommand", source: categoriesPage));
            scheduleLayout.SetBinding(Commands.TapParameterProperty, new Binding("."));

            var calendarLabel = new Label
            {
                FontFamily = "Iconcalendar",
                Text = GetResource<string>("Calendar"),
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center
            };
            // The icon and the state text both run negAbierto through BoolToColorConverter, so
            // they always share the same color. The words themselves come from
            // BoolToStringConverter.
            calendarLabel.SetBinding(Label.TextColorProperty, new Binding("negAbierto", converter: GetResource<IValueConverter>("BoolToColorConverter")));
            scheduleLayout.Children.Add(calendarLabel);

            var stateLabel = new Label
            {
                Style = GetResource<Style>("Label-Palanquin-Bold"),
                TextDecorations = TextDecorations.Underline,
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center
            };
            stateLabel.SetBinding(Label.TextProperty, new Binding("negAbierto", converter: GetResource<IValueConverter>("BoolToStringConverter")));
            stateLabel.SetBinding(Label.TextColorProperty, new Binding("negAbierto", converter: GetResource<IValueConverter>("BoolToColorConverter")));
            scheduleLayout.Children.Add(stateLabel);
            // The state layout goes into the grid only after both labels are in it. Its cell was
            // already set at column 2, row 0.
            grid.Children.Add(scheduleLayout);

            // Preparation time
            var preparationLabel = new Label
            {
                FontSize = 11,
                Opacity = 0.5,
                MaxLines = 1,
                TextColor = GetResource<Color>("NavyBlueVelnobex"),
                Style = GetResource<Style>("Label-Palanquin-Regular")
            };
            preparationLabel.SetBinding(Label.TextProperty, new Binding("TiempoPreparacionUI", BindingMode.TwoWay));
            Grid.SetColumn(preparationLabel, 1);
            // Spanning columns 1 and 2 lets the preparation text use the width beside the photo,
            // since row 1 has nothing in column 2.
            Grid.SetColumnSpan(preparationLabel, 2);
            Grid.SetRow(preparationLabel, 1);
            grid.Children.Add(preparationLabel);

            // Rating
            var ratingLayout = new StackLayout
            {
                Padding = new Thickness(0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 1
            };
            Grid.SetColumn(ratingLayout, 1);
            Grid.SetRow(ratingLayout, 2);
            Grid.SetColumnSpan(ratingLayout, 2);
            // Five labels are created and bound to star1 through star5 in order. Each label shows
            // whatever text the item supplies for that star, drawn in the icon font from the
            // FontelloMarcaBlanca resource.
            for (var star = 1; star <= 5; star++)
            {
                var starLabel = new Label
                {
                    FontFamily = GetResource<string>("FontelloMarcaBlanca"),
                    TextColor = GetResource<Color>("GreenVelnobex"),
                    HeightRequest = 15,
                    WidthRequest = 15,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                starLabel.SetBinding(Label.TextProperty, new Binding($"star{star}", BindingMode.TwoWay));
                ratingLayout.Children.Add(starLabel);
            }
            var scoreLabel = new Label
            {
                FontSize = 11,
                Margin = new Thickness(1, 0, 0, 0),
                TextColor = GetResource<Color>("NavyBlueVelnobex"),
                Style = GetResource<Style>("Label-Palanquin-Regular"),
                VerticalTextAlignment = TextAlignment.Center
            };
            // The score is wrapped in parentheses, for example calificacion 4.5 is shown as
            // "(4.5)".
            scoreLabel.SetBinding(Label.TextProperty, new Binding("calificacion", BindingMode.TwoWay, stringFormat: "({0})"));
            ratingLayout.Children.Add(scoreLabel);
            grid.Children.Add(ratingLayout);

            // Distance
            var distanceLabel = new Label
            {
                FontSize = 11,
                Opacity = 0.5,
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = GetResource<Color>("NavyBlueVelnobex"),
                Style = GetResource<Style>("Label-Palanquin-Regular")
            };
            // The format puts the bound value inside fixed text, for example distancia 2.3 is
            // shown as "Distancia 2.3 km".
            distanceLabel.SetBinding(Label.TextProperty, new Binding("distancia", BindingMode.TwoWay, stringFormat: "Distancia {0} km"));
            Grid.SetColumn(distanceLabel, 1);
            Grid.SetRow(distanceLabel, 3);
            grid.Children.Add(distanceLabel);

            // View branch
            var viewButton = new Button
            {
                Text = "Ver",
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(-1),
                FontSize = 11,
                WidthRequest = 80,
                HeightRequest = 28,
                TextColor = Color.White,
                BackgroundColor = GetResource<Color>("GreenVelnobex"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                CornerRadius = Device.RuntimePlatform == Device.Android ? 18
                    : Device.RuntimePlatform == Device.iOS ? 15 : 0
            };
            // The command comes from the named element and receives the card's item as its
            // parameter, the same pairing the schedule tap uses.
            viewButton.SetBinding(Button.CommandProperty, new Binding("ViewSucursalCommand", source: categoriesPage));
            viewButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            Grid.SetColumn(viewButton, 2);
            Grid.SetRow(viewButton, 2);
            // Column 2, rows 2 and 3 are free because the rating only spans columns 1 and 2 in row
            // 2, and the distance stays in column 1. The button therefore sits to the right of the
            // rating and distance, on the same side as the state link above.
            Grid.SetRowSpan(viewButton, 2);
            grid.Children.Add(viewButton);

            // The grid becomes the frame's only content, and the frame is returned without a
            // binding context; the caller must supply one for the bindings to fill in.
            card.Content = grid;
            return card;
        }
    }
}
