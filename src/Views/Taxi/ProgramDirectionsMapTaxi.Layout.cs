/*
 * Builds the taxi route popup's view tree in code: a back header, a hidden no-connection panel
 * with a reconnect button, then date, origin and destination cards, a route-tracing link, a Google
 * map reporting pin drags to map_PinDragEnd, and continue and cancel actions. Fields keep the
 * controls that handlers update.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Runtime.Serialization.Formatters.Binary;
using MonkeyCache.FileStore;
using Velnobex.Models;
using Xamarin.Forms.Xaml;
using Velnobex.ViewModels;
using System.Web;
using Velnobex.Services;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using System.Text.Json;
using Xamarin.Forms.GoogleMaps;
using XamEffects;
using System.Net.Http;
using Velnobex.Interfaces;
using Xamarin.Essentials;
using System.Net.Http.Headers;
using Rg.Plugins.Popup.Pages;

namespace Velnobex.Views.Taxi
{
    public partial class ProgramDirectionsMapTaxi : PopupPage
    {
        private static object GetResource(string key)
        {
            // Callers cast the result directly, so each key must exist with the expected type.
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Shared card look: shadow only on Android, gray border only on iOS.
        /// </summary>
        private static Frame CreateCardFrame()
        {
            return new Frame
            {
                CornerRadius = 10f,
                Padding = new Thickness(10, 0, 10, 0),
                HeightRequest = 40,
                HasShadow = Device.RuntimePlatform == Device.Android,
                BorderColor = Device.RuntimePlatform == Device.iOS ? Color.Gray : Color.Default
            };
        }

        private ProgramDirectionsMapTaxi direction;
        private StackLayout NoInternet;
        private Button TryConnection;
        private StackLayout ContentMain;
        private Label lblFecha;
        private Label lblDirectionOrigin;
        private Label lblDirectionDestino;
        private Label btnReCalulate;
        private Xamarin.Forms.GoogleMaps.Map map;
        private Lottie.Forms.AnimationView anim;
        private Button btnContinuar;

        /// <summary>
        /// The CalculateRouteCommand binding is set before the context, and resolves once the
        /// GoogleApiViewModel is assigned.
        /// </summary>
        private void InitializeComponent()
        {
            bool isIOS = Device.RuntimePlatform == Device.iOS;
            bool isAndroid = Device.RuntimePlatform == Device.Android;

            direction = this;
            NavigationPage.SetHasNavigationBar(this, false);
            SetBinding(CalculateCommandProperty, new Binding("CalculateRouteCommand"));
            Padding = isIOS ? new Thickness(0, -45, 0, 0) : new Thickness(0);
            BindingContext = new GoogleApiViewModel();

            var root = new StackLayout
            {
                BackgroundColor = (Color)GetResource("BackgroundGrayVelnobex")
            };

            // Header with back arrow
            var header = new StackLayout
            {
                Margin = isIOS ? new Thickness(0, 20, 0, 0) : new Thickness(0)
            };
            header.SetValue(TouchEffect.ColorProperty, Color.White);
            header.SetBinding(XamEffects.Commands.TapProperty, new Binding("BackCommand", source: this));
            header.Children.Add(new Label
            {
                Text = (string)GetResource("arrowLine"),
                FontFamily = "fontelloFavores",
                Margin = new Thickness(10, 15, 0, 0),
                TextColor = Color.Gray,
                FontSize = 20,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            });
            root.Children.Add(header);

            // No connection view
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
            var shakeBehavior = new Velnobex.Behaviors.ButtonShakeBehavior();
            shakeBehavior.SetBinding(Velnobex.Behaviors.ButtonShakeBehavior.ShakeProperty, new Binding("ShakeCommand", source: this));
            TryConnection.Behaviors.Add(shakeBehavior);
            NoInternet.Children.Add(TryConnection);
            root.Children.Add(NoInternet);

            // Main content
            ContentMain = new StackLayout
            {
                Padding = new Thickness(20, 0, 20, 0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            ContentMain.Children.Add(new Label
            {
                Text = "Fecha y hora del viaje",
                TextColor = Color.Black,
                Style = (Style)GetResource("Label-Palanquin-Bold")
            });

            var dateFrame = CreateCardFrame();
            var dateLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            dateLayout.Children.Add(new FFImageLoading.Svg.Forms.SvgCachedImage
            {
                Source = "resource://Velnobex.Svg.calendar.svg",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 20,
                WidthRequest = 20
            });
            lblFecha = new Label
            {
                MaxLines = 1,
                FontSize = 15,
                TextColor = Color.Black,
                Style = (Style)GetResource("Label-Palanquin-Regular"),
                Text = "Jue,24 de Dic a las 9"
            };
            dateLayout.Children.Add(lblFecha);
            dateFrame.Content = dateLayout;
            ContentMain.Children.Add(dateFrame);

            ContentMain.Children.Add(new Label
            {
                Text = "Dirección de origen",
                TextColor = Color.Black,
                Style = (Style)GetResource("Label-Palanquin-Bold")
            });

            var originFrame = CreateCardFrame();
            var originGrid = new Grid { VerticalOptions = LayoutOptions.Center };
            originGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            originGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            originGrid.Children.Add(new Label
            {
                FontFamily = (string)GetResource("Fontello"),
                Text = (string)GetResource("PinLocation"),
                FontSize = 25,
                TextColor = (Color)GetResource("GreenVelnobex"),
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            lblDirectionOrigin = new Label
            {
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 15,
                TextColor = Color.Black,
                Style = (Style)GetResource("Label-Palanquin-Regular"),
                Text = "Calle Ejemplo #100, Col. Demo"
            };
            Grid.SetColumn(lblDirectionOrigin, 1);
            originGrid.Children.Add(lblDirectionOrigin);
            originFrame.Content = originGrid;
            ContentMain.Children.Add(originFrame);

            ContentMain.Children.Add(new Label
            {
                Text = "Dirección de destino",
                TextColor = Color.Black,
                Style = (Style)GetResource("Label-Palanquin-Bold")
            });

            var destinationFrame = CreateCardFrame();
            var destinationGrid = new Grid { VerticalOptions = LayoutOptions.Center };
            destinationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            destinationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            destinationGrid.Children.Add(new Label
            {
                FontFamily = (string)GetResource("Fontello"),
                Text = (string)GetResource("PinLocation"),
                FontSize = 25,
                TextColor = (Color)GetResource("NavyBlueVelnobex"),
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            lblDirectionDestino = new Label
            {
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 15,
                TextColor = Color.Black,
                Style = (Style)GetResource("Label-Palanquin-Regular"),
                Text = "Calle Ejemplo #100, Col. Demo"
            };
            Grid.SetColumn(lblDirectionDestino, 1);
            destinationGrid.Children.Add(lblDirectionDestino);
            destinationFrame.Content = destinationGrid;
            ContentMain.Children.Add(destinationFrame);

            // Hint and route tracing link
            var hintGrid = new Grid();
            hintGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            hintGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            hintGrid.Children.Add(new Label
            {
                LineHeight = 0.6,
                Text = "Manten presionado y mueve el pin para cambiar la dirección.",
                Margin = new Thickness(0, 5, 0, 0),
                TextColor = Color.Gray,
                Style = (Style)GetResource("Label-Palanquin-Regular")
            });
            btnReCalulate = new Label
            {
                Text = "Trazar ruta",
                TextDecorations = TextDecorations.Underline,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 5, 0, 0),
                TextColor = (Color)GetResource("GreenVelnobex"),
                Style = (Style)GetResource("Label-Palanquin-Regular")
            };
            Grid.SetColumn(btnReCalulate, 1);
            var reCalculateTap = new TapGestureRecognizer();
            reCalculateTap.Tapped += ReCalculateRoute_Tapped;
            btnReCalulate.GestureRecognizers.Add(reCalculateTap);
            hintGrid.Children.Add(btnReCalulate);
            ContentMain.Children.Add(hintGrid);

            // Map with current location shortcut
            var mapGrid = new Grid
            {
                RowSpacing = -60,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            mapGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mapGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            map = new Xamarin.Forms.GoogleMaps.Map
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, -5),
                MyLocationEnabled = true
            };
            map.PinDragEnd += map_PinDragEnd;
            mapGrid.Children.Add(map);

            var locationLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = isIOS ? new Thickness(0, 0, 2, 0) : isAndroid ? new Thickness(0, 0, 40, 0) : new Thickness(0)
            };
            Grid.SetRow(locationLayout, 1);
            locationLayout.SetBinding(XamEffects.Commands.TapProperty, new Binding("GoToCurrentPositionCommand", source: this));
            anim = new Lottie.Forms.AnimationView
            {
                HeightRequest = 60,
                WidthRequest = 60
            };
            anim.SetValue(Lottie.Forms.AnimationView.AnimationProperty, "current_location.json");
            anim.SetValue(Lottie.Forms.AnimationView.AutoPlayProperty, true);
            anim.SetValue(Lottie.Forms.AnimationView.LoopProperty, false);
            anim.SetValue(Lottie.Forms.AnimationView.SpeedProperty, 1f);
            locationLayout.Children.Add(anim);
            mapGrid.Children.Add(locationLayout);
            ContentMain.Children.Add(mapGrid);

            // Continue and cancel actions
            var actionsLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = isIOS ? new Thickness(0, 0, 0, 15) : isAndroid ? new Thickness(0, 10, 0, 10) : new Thickness(0)
            };
            btnContinuar = new Button
            {
                Text = "Continuar",
                WidthRequest = 120,
                TextTransform = TextTransform.None,
                BackgroundColor = Color.FromHex("#00916E"),
                HeightRequest = 35,
                Padding = new Thickness(0),
                TextColor = Color.White,
                CornerRadius = isIOS ? 15 : isAndroid ? 40 : 0
            };
            btnContinuar.Clicked += btnContinuar_Clicked;
            actionsLayout.Children.Add(btnContinuar);

            var cancelLabel = new Label
            {
                Text = "Cancelar",
                HorizontalTextAlignment = TextAlignment.Center,
                TextDecorations = TextDecorations.Underline
            };
            var cancelTap = new TapGestureRecognizer();
            cancelTap.Tapped += Cancel_Tapped;
            cancelLabel.GestureRecognizers.Add(cancelTap);
            actionsLayout.Children.Add(cancelLabel);
            ContentMain.Children.Add(actionsLayout);

            root.Children.Add(ContentMain);
            Content = root;
        }
    }
}
