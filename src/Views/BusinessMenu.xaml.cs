/*
 * Builds the business menu popup in code: a header bound to business data, then gallery, PDF and
 * product sections sharing grid row 1, each shown by its own bound visibility flag.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Pages;
using Velnobex.Controls;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.ViewModels;
using XamEffects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views
{
    public partial class BusinessMenu : PopupPage
    {
        private BusinessMenu @this;
        private Label lblIndicator;
        private StackLayout stackGallery;
        private CustomWebView pdfView;
        private StackLayout stackPDF;
        private SegmentedControl segment;
        private StackLayout stackNormalMenu;

        /// <summary>
        /// On iOS, the page padding of -45 is offset by the main grid's top margin of 45.
        /// </summary>
        private void InitializeComponent()
        {
            T Resource<T>(string key) => (T)Application.Current.Resources[key];

            bool isIos = Device.RuntimePlatform == Device.iOS;

            @this = this;
            Padding = isIos ? new Thickness(0, -45, 0, 0) : new Thickness(0);
            NavigationPage.SetHasNavigationBar(this, isIos);
            NavigationPage.SetHasBackButton(this, isIos);

            // Header: exit button, business photo, name, message, address and rating
            var exitImage = new Image
            {
                Source = "exit",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(20, 10, 0, 0)
            };
            var exitTap = new TapGestureRecognizer();
            exitTap.Tapped += TapGestureRecognizer_Tapped_1;
            exitImage.GestureRecognizers.Add(exitTap);

            var businessPhoto = new Image
            {
                Aspect = Aspect.AspectFill,
                WidthRequest = 80,
                HeightRequest = 110
            };
            businessPhoto.SetBinding(Image.SourceProperty, "Foto");

            var photoFrame = new Frame
            {
                Padding = new Thickness(1),
                HasShadow = false,
                CornerRadius = 10,
                IsClippedToBounds = true,
                Content = businessPhoto
            };
            Grid.SetColumn(photoFrame, 0);
            Grid.SetRow(photoFrame, 0);
            Grid.SetRowSpan(photoFrame, 3);

            var nameLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Resource<Color>("NavyBlueVelnobex"),
                Style = Resource<Style>("Label-Palanquin-Bold")
            };
            nameLabel.SetBinding(Label.TextProperty, "NombreSucursal");

            var messageLabel = new Label
            {
                Margin = new Thickness(0, -6, 0, 0),
                TextColor = Resource<Color>("SkyBlueVelnobex"),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 13,
                Style = Resource<Style>("Label-Palanquin-Regular")
            };
            messageLabel.SetBinding(Label.TextProperty, "MensajeMenu");

            var addressLabel = new Label
            {
                TextColor = Resource<Color>("NavyBlueVelnobex"),
                TextDecorations = TextDecorations.Underline,
                FontSize = 13,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = Resource<Style>("Label-Palanquin-Regular")
            };
            addressLabel.SetBinding(Label.TextProperty, "Direccion");

            var addressStack = new StackLayout();
            addressStack.SetValue(TouchEffect.ColorProperty, Color.White);
            addressStack.SetBinding(Commands.TapProperty, new Binding("OpenDirectionCommand", source: this));
            addressStack.Children.Add(addressLabel);

            var infoStack = new StackLayout { Spacing = 2 };
            Grid.SetColumn(infoStack, 1);
            Grid.SetRow(infoStack, 0);
            infoStack.Children.Add(nameLabel);
            infoStack.Children.Add(messageLabel);
            infoStack.Children.Add(addressStack);

            var ratingStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 1,
                Margin = new Thickness(0, 7, 0, 0)
            };
            Grid.SetColumn(ratingStack, 1);
            Grid.SetRow(ratingStack, 1);
            foreach (var starPath in new[] { "Star1", "Star2", "Star3", "Star4", "Star5" })
            {
                var star = new CachedImage { HeightRequest = 15, WidthRequest = 15 };
                star.SetBinding(CachedImage.SourceProperty, starPath);
                ratingStack.Children.Add(star);
            }

            var ratingLabel = new Label
            {
                FontSize = 11,
                TextColor = Resource<Color>("NavyBlueVelnobex"),
                Style = Resource<Style>("Label-Palanquin-Regular")
            };
            ratingLabel.SetBinding(Label.TextProperty, "Calificacion", stringFormat: "( {0} )");
            ratingStack.Children.Add(ratingLabel);

            var headerGrid = new Grid
            {
                RowSpacing = 0,
                Margin = new Thickness(20),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(80) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(105) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            Grid.SetRow(headerGrid, 0);
            headerGrid.Children.Add(photoFrame);
            headerGrid.Children.Add(infoStack);
            headerGrid.Children.Add(ratingStack);

            var headerStack = new StackLayout { Spacing = 0 };
            headerStack.Children.Add(exitImage);
            headerStack.Children.Add(headerGrid);

            // Gallery menu
            var productImage = new Image { Aspect = Aspect.AspectFill };
            productImage.SetBinding(Image.SourceProperty, "PhotoProduct");

            var zoomContainer = new ZoomGestureContainer
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new Frame
                {
                    BackgroundColor = Color.White,
                    Margin = new Thickness(20, 20, 20, 0),
                    Padding = new Thickness(-1),
                    CornerRadius = 10,
                    HasShadow = false,
                    IsClippedToBounds = true,
                    Content = productImage
                }
            };

            var previousStack = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };
            previousStack.SetValue(TouchEffect.ColorProperty, Color.White);
            previousStack.SetBinding(Commands.TapProperty, "PreviusImage");
            previousStack.Children.Add(new SvgCachedImage
            {
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Velnobex.Svg.previous.svg"),
                HeightRequest = 25,
                WidthRequest = 25
            });

            lblIndicator = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Resource<Color>("SkyBlueVelnobex"),
                Style = Resource<Style>("Label-Palanquin-Regular")
            };
            lblIndicator.SetBinding(Label.TextProperty, "Indicador");

            var nextStack = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };
            nextStack.SetValue(TouchEffect.ColorProperty, Color.White);
            nextStack.SetBinding(Commands.TapProperty, "NextImage");
            nextStack.Children.Add(new SvgCachedImage
            {
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Velnobex.Svg.next.svg"),
                HeightRequest = 25,
                WidthRequest = 25
            });

            var navigationStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 15
            };
            navigationStack.Children.Add(previousStack);
            navigationStack.Children.Add(lblIndicator);
            navigationStack.Children.Add(nextStack);

            stackGallery = new StackLayout { Margin = new Thickness(0, 0, 0, 30) };
            stackGallery.SetBinding(VisualElement.IsVisibleProperty, "IsMenuGaleria");
            Grid.SetRow(stackGallery, 1);
            stackGallery.Children.Add(zoomContainer);
            stackGallery.Children.Add(navigationStack);

            // PDF menu
            pdfView = new CustomWebView();
            pdfView.SetValue(CustomWebView.IsPdfProperty, true);

            stackPDF = new StackLayout
            {
                Padding = new Thickness(-1),
                Margin = new Thickness(0, 0, 0, 30)
            };
            stackPDF.SetBinding(VisualElement.IsVisibleProperty, "IsMenuPDF");
            Grid.SetRow(stackPDF, 1);
            var pdfSwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            pdfSwipe.Swiped += SwipeGestureRecognizer_Swiped;
            stackPDF.GestureRecognizers.Add(pdfSwipe);
            stackPDF.Children.Add(new Frame
            {
                Padding = new Thickness(-12),
                Margin = new Thickness(10, -10, 10, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                CornerRadius = 10,
                IsClippedToBounds = true,
                Content = pdfView
            });

            // Product menu
            segment = new SegmentedControl { HorizontalOptions = LayoutOptions.FillAndExpand };
            segment.SetBinding(SegmentedControl.ItemsSourceProperty, "Categorias");
            segment.SelectedItemChanged += segment_SelectedItemChanged;
            segment.SetValue(SegmentedControl.SelectionIndicatorProperty, "IsSelected");
            var categoryTemplate = new CategoryItemTemplate { root = this };
            segment.SetValue(SegmentedControl.ItemTemplateProperty, new DataTemplate(categoryTemplate.LoadDataTemplate));

            var productList = new CollectionView
            {
                Margin = new Thickness(10),
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 10 }
            };
            productList.SetBinding(ItemsView.ItemsSourceProperty, "Productos");
            var productTemplate = new ProductItemTemplate { root = this };
            productList.ItemTemplate = new DataTemplate(productTemplate.LoadDataTemplate);

            stackNormalMenu = new StackLayout();
            stackNormalMenu.SetBinding(VisualElement.IsVisibleProperty, "IsMenuProductos");
            Grid.SetRow(stackNormalMenu, 1);
            stackNormalMenu.Children.Add(segment);
            stackNormalMenu.Children.Add(productList);

            // Page layout
            var mainGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = isIos ? new Thickness(0, 45, 0, 0) : new Thickness(0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            mainGrid.Children.Add(headerStack);
            mainGrid.Children.Add(stackGallery);
            mainGrid.Children.Add(stackPDF);
            mainGrid.Children.Add(stackNormalMenu);

            var rootFrame = new Frame
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                HasShadow = false,
                Content = mainGrid
            };
            var rootSwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            rootSwipe.Swiped += SwipeGestureRecognizer_Swiped;
            rootFrame.GestureRecognizers.Add(rootSwipe);

            Content = rootFrame;
        }
    }
}
