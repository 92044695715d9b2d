/*
 * Builds the popup's layout in code: a rounded card with a swipe-down header, a hidden offline
 * panel, and segmented tabs above a trips list bound to TaxisList.
 */
using Rg.Plugins.Popup.Pages;
using Velnobex.Behaviors;
using Velnobex.Controls;
using Velnobex.ViewModels;
using XamEffects;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace Velnobex.Views.Taxi
{
    public partial class MyTrips : PopupPage
    {
        #region Methods

        private void InitializeComponent()
        {
            myTrips = this;
            Padding = new Thickness(0, 40, 0, 0);

            var card = new PancakeView
            {
                CornerRadius = new CornerRadius(40, 40, 0, 0),
                HeightRequest = 80,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = FindResource<Color>("GreySkyVelnobex")
            };

            var content = new StackLayout
            {
                Margin = new Thickness(12, 0, 12, 0)
            };

            // Header: drag handle, back button and title
            var header = new StackLayout();
            var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Down };
            swipe.Swiped += SwipeGestureRecognizer_Swiped;
            header.GestureRecognizers.Add(swipe);

            header.Children.Add(new BoxView
            {
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = FindResource<Color>("SkyBlueVelnobex"),
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 3,
                WidthRequest = 150,
                Margin = new Thickness(0, 10, 0, 0)
            });

            var back = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 30,
                WidthRequest = 30
            };
            back.SetValue(TouchEffect.ColorProperty, Color.White);
            back.SetBinding(Commands.TapProperty, new Binding("BackCommand", source: this));
            back.Children.Add(new Label
            {
                Text = FindResource<string>("arrowLine"),
                FontFamily = "fontelloFavores",
                TextColor = Color.Gray,
                FontSize = 20,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            });
            header.Children.Add(back);

            header.Children.Add(new Label
            {
                Text = "Mis viajes",
                FontSize = 24,
                Margin = new Thickness(0, -15, 0, 0),
                TextColor = FindResource<Color>("NavyBlueVelnobex"),
                Style = FindResource<Style>("Label-Palanquin-Bold")
            });
            content.Children.Add(header);

            // Offline view
            NoInternet = new StackLayout
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BindingContext = new BaseViewModel()
            };
            NoInternet.Children.Add(new Image
            {
                Source = "SIN_CONEXION.png",
                HeightRequest = 250,
                WidthRequest = 200,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });

            TryConnection = new Button
            {
                CornerRadius = 10,
                BackgroundColor = Color.White,
                BorderColor = Color.Black,
                BorderWidth = 1,
                Text = "Reconectar",
                Margin = new Thickness(20, 0, 20, 0)
            };
            TryConnection.Clicked += TryConnection_Clicked;
            var shake = new ButtonShakeBehavior();
            shake.SetBinding(ButtonShakeBehavior.ShakeProperty, new Binding("ShakeCommand", source: this));
            TryConnection.Behaviors.Add(shake);
            NoInternet.Children.Add(TryConnection);
            content.Children.Add(NoInternet);

            // Main content: tabs and trips list
            ContentMain = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            segment = new SegmentedControl
            {
                Margin = new Thickness(0, -15)
            };
            segment.SetBinding(SegmentedControl.ItemsSourceProperty, "TabOptions");
            segment.SetValue(SegmentedControl.SelectionIndicatorProperty, "IsSelected");
            segment.SelectedItemChanged += segment_SelectedItemChanged;
            var segmentItemTemplate = new SegmentItemTemplate { root = this };
            var segmentTemplate = new DataTemplate(segmentItemTemplate.LoadDataTemplate);
            segmentItemTemplate.parentValues = new object[] { segmentTemplate, segment, ContentMain, content, card, this };
            segment.SetValue(SegmentedControl.ItemTemplateProperty, segmentTemplate);
            ContentMain.Children.Add(segment);

            var trips = new ListView
            {
                Margin = new Thickness(10, 20, 10, 0),
                BackgroundColor = Color.Transparent,
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.None,
                SeparatorVisibility = Device.RuntimePlatform == Device.iOS
                    ? SeparatorVisibility.None
                    : SeparatorVisibility.Default
            };
            trips.SetBinding(ListView.ItemsSourceProperty, "TaxisList");
            var tripItemTemplate = new TripItemTemplate { root = this };
            var tripTemplate = new DataTemplate(tripItemTemplate.LoadDataTemplate);
            tripItemTemplate.parentValues = new object[] { tripTemplate, trips, ContentMain, content, card, this };
            trips.ItemTemplate = tripTemplate;
            ContentMain.Children.Add(trips);

            ContentMain.Children.Add(new BoxView
            {
                HeightRequest = 1,
                Opacity = 0.5,
                BackgroundColor = Color.Gray,
                HorizontalOptions = LayoutOptions.FillAndExpand
            });
            content.Children.Add(ContentMain);

            card.Content = content;
            Content = card;
        }

        private static T FindResource<T>(string key)
        {
            // Casts the application-wide resource to T, so a stored value of another type throws
            // InvalidCastException.
            return (T)Application.Current.Resources[key];
        }

        #endregion
    }
}
