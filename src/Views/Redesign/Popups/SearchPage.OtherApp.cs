/*
 * Builds a search popup in code: hidden product and branch search bars, a category list and two
 * result lists, shown or hidden through bindings on the constructor's view model.
 */
using System;
using FFImageLoading.Svg.Forms;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Velnobex.Controls;
using Velnobex.Converters;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.ViewModels.Redesign;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Redesign.Popups
{
    public partial class SearchPage : PopupPage
    {

        public SearchPage(SearchViewModel searchViewModel, string nameSurcusal = null) : base()
        {
            // This creates entrySucursal, so it must run before the text is set below.
            InitializeComponent();
            BindingContext = searchViewModel;
            app = new ApiService();
            if (!string.IsNullOrEmpty(nameSurcusal) && !string.IsNullOrWhiteSpace(nameSurcusal))
            {
                // The entry is bound two-way to FilterSucursal, and the binding context is already
                // set, so this text also reaches the view model.
                entrySucursal.Text = nameSurcusal;
            }
        }

        private static ImageSource LoadImage(string source)
        {
            return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(source);
        }

        private void InitializeComponent()
        {
            bool isIos = Device.RuntimePlatform == Device.iOS;
            bool isAndroid = Device.RuntimePlatform == Device.Android;

            searchPage = this;
            BackgroundColor = Color.White;
            if (isIos)
                Padding = new Thickness(0, -45, 0, 0);
            else if (isAndroid)
                Padding = new Thickness(0, -22, 0, 10);
            Resources.Add("BoolToColorConverter", new BoolToColorConverter());
            Resources.Add("BoolToStringConverter", new BoolToStringConverter());

            frmSearch = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(0, 10, 0, 0),
                HasShadow = false
            };
            var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            swipe.Swiped += SwipeGestureRecognizer_Swiped;
            frmSearch.GestureRecognizers.Add(swipe);

            BarTop = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            BarTop.Margin = isIos ? new Thickness(0, 30, 0, 0) : new Thickness(0);

            // Product search bar
            searchProducts = new Frame
            {
                Padding = new Thickness(0),
                IsVisible = false,
                HasShadow = false,
                HeightRequest = 60
            };

            var productBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 12,
                Margin = new Thickness(12, 7, 0, 0)
            };

            var backContainer = new StackLayout { Padding = new Thickness(10) };
            var backContainerTap = new TapGestureRecognizer();
            backContainerTap.Tapped += Close;
            backContainer.GestureRecognizers.Add(backContainerTap);

            var backImage = new SvgCachedImage
            {
                Source = LoadImage("resource://Velnobex.Svg.svg_leff.svg"),
                HeightRequest = 15,
                WidthRequest = 15,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var backImageTap = new TapGestureRecognizer();
            backImageTap.Tapped += Close;
            backImage.GestureRecognizers.Add(backImageTap);
            backContainer.Children.Add(backImage);
            productBar.Children.Add(backContainer);

            var productGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            entryProduct = new CustomEntry();
            Grid.SetColumn(entryProduct, 0);
            Grid.SetColumnSpan(entryProduct, 2);
            entryProduct.Unfocused += entryProduct_Unfocused;
            entryProduct.FontSize = 14;
            entryProduct.Margin = new Thickness(0, -2);
            entryProduct.HorizontalOptions = LayoutOptions.FillAndExpand;
            entryProduct.VerticalOptions = LayoutOptions.Center;
            entryProduct.VerticalTextAlignment = TextAlignment.Center;
            entryProduct.Placeholder = "Buscar producto...";
            entryProduct.IsSpellCheckEnabled = true;
            entryProduct.HeightRequest = 45;
            entryProduct.SetBinding(Entry.TextProperty, "FilterProduct");
            entryProduct.TextChanged += entryProduct_TextChanged;
            productGrid.Children.Add(entryProduct);

            var cleanImage = new SvgCachedImage
            {
                Source = LoadImage("resource://Velnobex.Svg.icon_x.svg"),
                HeightRequest = 22,
                WidthRequest = 22,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 10, 2),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(cleanImage, 1);
            var cleanTap = new TapGestureRecognizer();
            cleanTap.Tapped += CleanFilter_Tapped;
            cleanImage.GestureRecognizers.Add(cleanTap);
            productGrid.Children.Add(cleanImage);

            productBar.Children.Add(productGrid);
            searchProducts.Content = productBar;
            BarTop.Children.Add(searchProducts);

            // Branch search bar
            searchSucursals = new Frame
            {
                Padding = new Thickness(0),
                IsVisible = false,
                HasShadow = isAndroid,
                HeightRequest = isAndroid ? 45 : 60
            };

            var sucursalGrid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var sucursalBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 12,
                Margin = new Thickness(12, 0, 0, 0)
            };
            Grid.SetColumn(sucursalBar, 0);

            var sucursalBackImage = new SvgCachedImage
            {
                Source = LoadImage("resource://Velnobex.Svg.svg_leff.svg"),
                HeightRequest = 9,
                WidthRequest = 9
            };
            Grid.SetColumn(sucursalBackImage, 0);
            var sucursalBackTap = new TapGestureRecognizer();
            sucursalBackTap.Tapped += Close;
            sucursalBackImage.GestureRecognizers.Add(sucursalBackTap);
            sucursalBar.Children.Add(sucursalBackImage);

            entrySucursal = new CustomEntry();
            Grid.SetColumn(entrySucursal, 1);
            entrySucursal.FontSize = 14;
            entrySucursal.HorizontalOptions = LayoutOptions.FillAndExpand;
            entrySucursal.Placeholder = "Nombre de sucursal...";
            entrySucursal.ClearButtonVisibility = ClearButtonVisibility.WhileEditing;
            entrySucursal.IsSpellCheckEnabled = true;
            entrySucursal.SetBinding(Entry.TextProperty, "FilterSucursal", BindingMode.TwoWay);
            sucursalBar.Children.Add(entrySucursal);
            sucursalGrid.Children.Add(sucursalBar);

            var searchButton = new Button
            {
                Text = "Buscar",
                TextColor = (Color)Application.Current.Resources["GreenVelnobex"],
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Button)),
                Padding = new Thickness(0),
                BackgroundColor = Color.Transparent,
                WidthRequest = 50,
                HeightRequest = 30
            };
            Grid.SetColumn(searchButton, 1);
            searchButton.Clicked += search_SearchButtonPressed;
            sucursalGrid.Children.Add(searchButton);

            var loader = new ActivityIndicator();
            Grid.SetColumn(loader, 2);
            loader.SetBinding(VisualElement.IsVisibleProperty, "ShowLoader");
            loader.SetBinding(ActivityIndicator.IsRunningProperty, "RunLoader");
            loader.Margin = new Thickness(0, 0, 10, 0);
            loader.HeightRequest = 25;
            loader.WidthRequest = 25;
            loader.Color = (Color)Application.Current.Resources["NavyBlueVelnobex"];
            sucursalGrid.Children.Add(loader);

            searchSucursals.Content = sucursalGrid;
            BarTop.Children.Add(searchSucursals);

            // Categories
            Categorias = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(8, 0, 0, 0)
            };
            Categorias.SetBinding(VisualElement.IsVisibleProperty, "ShowCategories", BindingMode.TwoWay);

            var categoriesTitle = new Label
            {
                Text = "Categorias principales",
                Style = (Style)Application.Current.Resources["Label-Palanquin-Bold"],
                TextColor = (Color)Application.Current.Resources["GrayOxfordVelnobex"]
            };
            Categorias.Children.Add(categoriesTitle);

            ListCategorias = new ListView();
            ListCategorias.ItemSelected += ListCategorias_ItemSelected;
            ListCategorias.VerticalOptions = LayoutOptions.FillAndExpand;
            ListCategorias.SeparatorVisibility = isIos ? SeparatorVisibility.None : SeparatorVisibility.Default;
            Categorias.Children.Add(ListCategorias);
            BarTop.Children.Add(Categorias);

            // Products
            lstPro = new CollectionView();
            lstPro.SetBinding(ItemsView.ItemsSourceProperty, "Productos");
            lstPro.SetBinding(VisualElement.IsVisibleProperty, "ShowListProducts");
            lstPro.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
            lstPro.VerticalOptions = LayoutOptions.FillAndExpand;
            lstPro.SelectionMode = SelectionMode.Single;
            lstPro.SelectionChanged += Product_SelectionChanged;
            BarTop.Children.Add(lstPro);

            // Branches
            lstSuc = new CollectionView();
            lstSuc.SetBinding(ItemsView.ItemsSourceProperty, "Sucursales");
            lstSuc.SetBinding(VisualElement.IsVisibleProperty, "ShowListSucursals");
            lstSuc.VerticalOptions = LayoutOptions.FillAndExpand;
            lstSuc.SelectionMode = SelectionMode.Single;
            lstSuc.SelectionChanged += Sucursal_SelectionChanged;
            BarTop.Children.Add(lstSuc);

            frmSearch.Content = BarTop;
            Content = frmSearch;
        }
    }
}
