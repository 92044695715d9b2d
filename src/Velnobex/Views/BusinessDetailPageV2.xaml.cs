/*
 * Builds the business detail page's controls in code and binds them to view-model property names.
 */
using FFImageLoading.Forms;
using Velnobex;
using Velnobex.Controls;
using Velnobex.ViewModels;
using XamEffects;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views
{
    public partial class BusinessDetailPage2 : ContentPage
    {
        /// <summary>
        /// The retry screen starts visible and stackMain starts hidden.
        /// </summary>
        private void InitializeComponent()
        {
            @this = this;
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            var resources = Xamarin.Forms.Application.Current.Resources;
            var lightText = Color.FromHex("#A6B4C8");

            // No connection screen
            var noInternetImage = new Image { Source = "SIN_CONEXION.png" };
            btnTryConnection = new Button
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, -70, 0, 0),
                Text = "Volver a intentar",
                TextColor = Color.Black,
                BackgroundColor = (Color)resources["BackgroundGrayVelnobex"],
                BorderColor = Color.Black,
                BorderWidth = 2,
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                CornerRadius = 15,
                Padding = new Thickness(1)
            };
            Grid.SetRow(btnTryConnection, 0);
            btnTryConnection.Clicked += btnTryConnection_Clicked;

            var noInternetGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                Children = { noInternetImage, btnTryConnection }
            };

            stackNoInternet = new StackLayout
            {
                IsVisible = true,
                Children = { noInternetGrid }
            };

            // Header: business photo
            imgNegocio = new Image { Aspect = Aspect.AspectFill };
            imgNegocio.SetBinding(Image.SourceProperty, "Foto");

            var photoView = new ContentView
            {
                HeightRequest = 180,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = imgNegocio
            };
            Grid.SetRow(photoView, 0);

            // Back arrow
            var backTap = new TapGestureRecognizer();
            backTap.Tapped += TapGestureRecognizer_Tapped;
            var backImage = new CachedImage
            {
                Source = "ic_left",
                Margin = new Thickness(15, 0, 0, 0),
                HeightRequest = 25,
                WidthRequest = 25,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            backImage.GestureRecognizers.Add(backTap);

            var backStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 15, 0, 0),
                Children = { backImage }
            };

            // Branch name
            imgSucursal = new CachedImage { HeightRequest = 20, WidthRequest = 20 };
            imgSucursal.SetBinding(CachedImage.SourceProperty, "Foto");

            lblSucursal = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = (Color)resources["NavyBlueVelnobex"],
                Style = (Style)resources["Label-Palanquin-Bold"],
                VerticalTextAlignment = TextAlignment.Center
            };
            lblSucursal.SetBinding(Label.TextProperty, "NombreSucursal");

            var branchStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { imgSucursal, lblSucursal }
            };

            var separator = new BoxView
            {
                HeightRequest = 1,
                Opacity = 0.2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#909090")
            };

            // Rating
            star1 = new CachedImage { HeightRequest = 15, WidthRequest = 15 };
            star1.SetBinding(CachedImage.SourceProperty, "Star1");
            star2 = new CachedImage { HeightRequest = 15, WidthRequest = 15 };
            star2.SetBinding(CachedImage.SourceProperty, "Star2");
            star3 = new CachedImage { HeightRequest = 15, WidthRequest = 15 };
            star3.SetBinding(CachedImage.SourceProperty, "Star3");
            star4 = new CachedImage { HeightRequest = 15, WidthRequest = 15 };
            star4.SetBinding(CachedImage.SourceProperty, "Star4");
            star5 = new CachedImage { HeightRequest = 15, WidthRequest = 15 };
            star5.SetBinding(CachedImage.SourceProperty, "Star5");

            lblCalificacion = new Label
            {
                FontSize = 11,
                TextColor = (Color)resources["NavyBlueVelnobex"],
                Style = (Style)resources["Label-Palanquin-Regular"]
            };
            lblCalificacion.SetBinding(Label.TextProperty, "Calificacion", stringFormat: "( {0} )");

            var ratingStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 10, 0, 0),
                Spacing = 2,
                Children = { star1, star2, star3, star4, star5, lblCalificacion }
            };

            // More details expander
            var moreDetailsLabel = new Label
            {
                Text = "Mas detalles",
                TextColor = lightText,
                Opacity = 0.5,
                Style = (Style)resources["Label-Palanquin-Regular"]
            };

            var arrowImage = new Image
            {
                Source = "ic_down",
                HeightRequest = 20,
                WidthRequest = 20
            };
            var expandedTrigger = new DataTrigger(typeof(Image))
            {
                Binding = new Binding("IsExpanded", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Expander))),
                Value = "True"
            };
            expandedTrigger.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("ic_up") });
            arrowImage.Triggers.Add(expandedTrigger);

            var detailsHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { moreDetailsLabel, arrowImage }
            };

            lbldireccion = new Label
            {
                TextColor = lightText,
                FontSize = 13,
                Style = (Style)resources["Label-Palanquin-Regular"]
            };
            lbldireccion.SetBinding(Label.TextProperty, "Direccion");

            var addressStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                Children = { new Image { Source = "ic_loc" }, lbldireccion }
            };

            lblHorario = new Label
            {
                TextColor = lightText,
                FontSize = 13,
                Style = (Style)resources["Label-Palanquin-Regular"]
            };
            lblHorario.SetBinding(Label.TextProperty, "Horario");

            var scheduleStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { new Image { Source = "ic_market" }, lblHorario }
            };
            scheduleStack.SetBinding(VisualElement.IsVisibleProperty, "IsLoggin");

            var detailsExpander = new Expander
            {
                IsExpanded = true,
                Header = detailsHeader,
                Content = new StackLayout
                {
                    Children = { addressStack, scheduleStack }
                }
            };

            var detailsStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { detailsExpander }
            };

            var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            swipe.Swiped += SwipeGestureRecognizer_Swiped;

            var infoStack = new StackLayout
            {
                Margin = new Thickness(25, 5, 25, 5),
                Spacing = 0,
                Children = { branchStack, separator, ratingStack, detailsStack }
            };
            infoStack.GestureRecognizers.Add(swipe);

            // Combos
            collection = new CollectionView
            {
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal) { ItemSpacing = 15 },
                ItemTemplate = CreateComboImageTemplate()
            };
            collection.SetBinding(ItemsView.ItemsSourceProperty, "Combos");

            stackCombos = new StackLayout
            {
                HeightRequest = 70,
                Padding = new Thickness(5),
                Margin = new Thickness(10, 5, 10, 5),
                Children = { collection }
            };
            stackCombos.SetBinding(VisualElement.IsVisibleProperty, "ShowCombos");

            // Group tabs
            segment = new SegmentedControl
            {
                BackgroundColor = (Color)resources["GreySkyVelnobex"]
            };
            segment.SelectedItemChanged += segment_SelectedItemChangedInfoBar;
            segment.SetBinding(SegmentedControl.ItemsSourceProperty, "Groups");
            segment.SetValue(SegmentedControl.SelectionIndicatorProperty, "IsSelected");
            segment.SetValue(SegmentedControl.ItemTemplateProperty, CreateCategoryItemTemplate());

            var segmentStack = new StackLayout
            {
                Margin = new Thickness(0, -15, 0, 0),
                Children = { segment }
            };

            ContentMain = new Xamarin.Forms.PancakeView.PancakeView
            {
                Margin = new Thickness(0, -40, 0, 0),
                CornerRadius = new CornerRadius(30, 30, 0, 0),
                BorderColor = (Color)resources["GrayVelnobex"],
                BackgroundColor = (Color)resources["GreySkyVelnobex"],
                Content = new StackLayout
                {
                    Children = { backStack, infoStack, stackCombos, segmentStack }
                }
            };
            Grid.SetRow(ContentMain, 1);

            grid0 = new RowDefinition { Height = new GridLength(180) };
            gridMain = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    grid0,
                    new RowDefinition { Height = GridLength.Star }
                },
                Children = { photoView, ContentMain }
            };

            // Products list
            listMain = new Xamarin.Forms.ListView(ListViewCachingStrategy.RetainElement)
            {
                Margin = new Thickness(0, -150, 0, 0),
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                IsGroupingEnabled = true,
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.None,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = (Color)resources["BackgroundGrayVelnobex"],
                Header = gridMain,
                GroupHeaderTemplate = CreateCategoryHeaderTemplate(),
                ItemTemplate = new DataTemplate(new oz { root = this }.LoadDataTemplate)
            };
            Grid.SetRow(listMain, 1);
            listMain.SetBinding(Xamarin.Forms.ListView.ItemsSourceProperty, "Categorias", BindingMode.TwoWay);

            // Collapsible info bar
            var infoBackTap = new TapGestureRecognizer();
            infoBackTap.Tapped += TapGestureRecognizer_Tapped;
            var infoBackImage = new CachedImage
            {
                Source = "ic_left",
                Margin = new Thickness(0, 0, 5, 0),
                HeightRequest = 25,
                WidthRequest = 25,
                HorizontalOptions = LayoutOptions.Start
            };
            infoBackImage.GestureRecognizers.Add(infoBackTap);

            var infoPhoto = new CachedImage
            {
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 25,
                WidthRequest = 25
            };
            infoPhoto.SetBinding(CachedImage.SourceProperty, "Foto");

            var goTopTap = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            goTopTap.Tapped += GoTopEventListener;
            var infoName = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = (Color)resources["NavyBlueVelnobex"],
                Style = (Style)resources["Label-Palanquin-Bold"],
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            infoName.SetBinding(Label.TextProperty, "NombreSucursal");
            infoName.GestureRecognizers.Add(goTopTap);

            var infoHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                Children = { infoBackImage, infoPhoto, infoName }
            };

            segment2 = new SegmentedControl
            {
                IsVisible = true,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            segment2.SetBinding(SegmentedControl.ItemsSourceProperty, "Groups");
            segment2.SetValue(SegmentedControl.SelectionIndicatorProperty, "IsSelected");
            segment2.SetValue(SegmentedControl.ItemTemplateProperty, CategoryTabTemplate);

            infoBar = new Frame
            {
                HasShadow = true,
                BackgroundColor = (Color)resources["GreySkyVelnobex"],
                Content = new StackLayout
                {
                    Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 35, 0, 0) : new Thickness(0),
                    Children = { infoHeader, segment2 }
                }
            };

            expanderInfoBar = new Expander
            {
                IsExpanded = false,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, -2, 0, 0) : new Thickness(0),
                Content = infoBar
            };
            Grid.SetRow(expanderInfoBar, 0);

            stackMain = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(120) },
                    new RowDefinition { Height = GridLength.Star }
                },
                Children = { listMain, expanderInfoBar }
            };

            // Cart bar
            lblCantidad = new Label
            {
                Text = "1",
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)resources["Button-Palanquin-Bold"]
            };
            Grid.SetRow(lblCantidad, 0);
            Grid.SetColumn(lblCantidad, 0);

            var goToCartLabel = new Label
            {
                Text = "IR AL CARRITO",
                TextColor = Color.White,
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)resources["Button-Palanquin-Bold"]
            };
            Grid.SetRow(goToCartLabel, 0);
            Grid.SetColumn(goToCartLabel, 1);

            lblTotal = new Label
            {
                Text = "$130.00",
                MaxLines = 1,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Style = (Style)resources["Label-Palanquin-Regular"]
            };
            Grid.SetRow(lblTotal, 0);
            Grid.SetColumn(lblTotal, 2);

            var cartGrid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 50,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Children = { lblCantidad, goToCartLabel, lblTotal }
            };

            var cartContent = new StackLayout
            {
                Padding = new Thickness(25, 0),
                Children = { cartGrid }
            };
            cartContent.SetBinding(Commands.TapProperty, new Binding("ShoppingCar", source: this));
            cartContent.SetValue(TouchEffect.ColorProperty, Color.White);

            var cartFrame = new Frame
            {
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 44,
                Margin = new Thickness(10, 10, 10, 25),
                BackgroundColor = (Color)resources["GreenVelnobex"],
                HasShadow = Device.RuntimePlatform == Device.Android,
                CornerRadius = Device.RuntimePlatform == Device.Android ? 30f : Device.RuntimePlatform == Device.iOS ? 15f : 0f,
                Content = cartContent
            };
            cartFrame.SetBinding(VisualElement.IsVisibleProperty, "IsLoggin");

            Content = new StackLayout
            {
                Children =
                {
                    new StackLayout
                    {
                        Children = { stackNoInternet, stackMain, cartFrame }
                    }
                }
            };
        }
    }
}
