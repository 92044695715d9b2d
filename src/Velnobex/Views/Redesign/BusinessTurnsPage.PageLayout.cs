/*
 * Builds the page in code: a title bar with back and search taps, a hidden offline panel, and a
 * branch list with a banner-carousel header bound to context properties.
 */
using Velnobex.Controls;
using System.Collections.Generic;
using FFImageLoading.Svg.Forms;
using Velnobex.Behaviors;
using Velnobex.Converters;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Redesign
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BusinessTurnsPage : ContentPage
	{
		/// <summary>
		/// Set to this page in InitializeComponent so the reconnect button's shake behavior binds
		/// to its ShakeCommand.
		/// </summary>
		private BusinessTurnsPage categotiesPage;
		private Label lblCategoria;
		private StackLayout NoInternet;
		private Button TryConnection;
		private StackLayout ContentMain;
		private CollectionView lstSuc;
		private CarouselView cvBanners;
		private IndicatorView indicatorPublicidad;

		private void InitializeComponent()
		{
			ImageSource Svg(string path) =>
				(ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(path);

			object AppResource(string key) => Application.Current.Resources[key];

			categotiesPage = this;
			NavigationPage.SetHasBackButton(this, false);

			// Title bar
			double backIconSize = Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android ? 15d : 0d;

			var backIcon = new SvgCachedImage
			{
				Source = Svg("resource://Velnobex.Svg.svg_leff.svg"),
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Margin = new Thickness(6, 10, 0, 8),
				HeightRequest = backIconSize,
				WidthRequest = backIconSize
			};

			var backArea = new StackLayout { WidthRequest = 45 };
			var backTap = new TapGestureRecognizer();
			backTap.Tapped += Close;
			backArea.GestureRecognizers.Add(backTap);
			backArea.Children.Add(backIcon);

			lblCategoria = new Label
			{
				Text = "Comida",
				Margin = new Thickness(-20, 0, 0, 0),
				TextColor = (Color)AppResource("BlackVelnobex"),
				FontSize = 16,
				Style = (Style)AppResource("Label-Palanquin-Bold"),
				VerticalTextAlignment = TextAlignment.Center
			};

			var searchArea = new StackLayout
			{
				Padding = new Thickness(12),
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			var searchAreaTap = new TapGestureRecognizer();
			searchAreaTap.Tapped += Search_Tapped;
			searchArea.GestureRecognizers.Add(searchAreaTap);

			var searchIcon = new SvgCachedImage
			{
				Source = Svg("resource://Velnobex.Svg.icon_search.svg"),
				HeightRequest = 20,
				WidthRequest = 20,
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			var searchIconTap = new TapGestureRecognizer();
			searchIconTap.Tapped += Search_Tapped;
			searchIcon.GestureRecognizers.Add(searchIconTap);
			searchArea.Children.Add(searchIcon);

			var titleView = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 15,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			titleView.Children.Add(backArea);
			titleView.Children.Add(lblCategoria);
			titleView.Children.Add(searchArea);
			NavigationPage.SetTitleView(this, titleView);

			Resources.Add("BoolToColorConverter", new BoolToColorConverter());
			Resources.Add("BoolToStringConverter", new BoolToStringConverter());

			// Offline screen
			NoInternet = new StackLayout
			{
				IsVisible = false,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			NoInternet.Children.Add(new Image
			{
				Source = "SIN_CONEXION.png",
				HeightRequest = 500,
				WidthRequest = 450,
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
			var shakeBehavior = new ButtonShakeBehavior();
			shakeBehavior.SetBinding(ButtonShakeBehavior.ShakeProperty, new Binding("ShakeCommand", source: categotiesPage));
			TryConnection.Behaviors.Add(shakeBehavior);
			NoInternet.Children.Add(TryConnection);

			// Main content
			ContentMain = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White
			};

			var notFoundView = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };
			notFoundView.SetBinding(IsVisibleProperty, "ShowMessageNotData");
			var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
			swipe.Swiped += SwipeGestureRecognizer_Swiped;
			notFoundView.GestureRecognizers.Add(swipe);
			notFoundView.Children.Add(new SvgCachedImage
			{
				Source = Svg("resource://Velnobex.Svg.ic_sad.svg"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 30,
				WidthRequest = 30
			});
			notFoundView.Children.Add(new Label
			{
				Text = "No encontramos sucursales",
				Style = (Style)AppResource("Label-Palanquin-Bold"),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center
			});
			ContentMain.Children.Add(notFoundView);

			lstSuc = new CollectionView
			{
				SelectionMode = SelectionMode.Single,
				RemainingItemsThreshold = 1,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromHex("#F2F2F2"),
				ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 5 }
			};
			lstSuc.SetBinding(ItemsView.ItemsSourceProperty, "Sucursales");
			lstSuc.SelectionChanged += lstSuc_SelectionChanged;
			lstSuc.SetBinding(ItemsView.RemainingItemsThresholdReachedCommandProperty, "PaginationCommand");

			// Banner header
			indicatorPublicidad = new IndicatorView
			{
				Margin = new Thickness(0, 0, 0, 8),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				IndicatorColor = Color.Gray,
				SelectedIndicatorColor = Color.Black
			};
			indicatorPublicidad.SetBinding(IsVisibleProperty, "ExistPublicidad");

			cvBanners = new CarouselView
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
				VerticalScrollBarVisibility = ScrollBarVisibility.Never,
				IndicatorView = indicatorPublicidad,
				HeightRequest = 170,
				Margin = new Thickness(10, 0, 10, 0),
				ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal)
				{
					SnapPointsType = SnapPointsType.MandatorySingle,
					ItemSpacing = 10
				},
				ItemTemplate = new DataTemplate(new BannerItemTemplate().LoadDataTemplate),
				EmptyView = new Label
				{
					Text = "Sin Anuncios disponibles",
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center
				}
			};
			cvBanners.SetBinding(IsVisibleProperty, "ExistPublicidad");
			cvBanners.SetBinding(ItemsView.ItemsSourceProperty, "Publicidad");

			var header = new StackLayout();
			header.Children.Add(cvBanners);
			header.Children.Add(indicatorPublicidad);
			lstSuc.Header = header;

			lstSuc.ItemTemplate = new DataTemplate(new BranchItemTemplate().LoadDataTemplate);
			ContentMain.Children.Add(lstSuc);

			var busyIndicator = new ActivityIndicator
			{
				VerticalOptions = LayoutOptions.End,
				Color = (Color)AppResource("NavyBlueVelnobex"),
				HeightRequest = 25,
				WidthRequest = 25
			};
			busyIndicator.SetBinding(IsVisibleProperty, "IsBusy");
			busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

			var root = new StackLayout();
			root.Children.Add(NoInternet);
			root.Children.Add(ContentMain);
			root.Children.Add(busyIndicator);
			root.Children.Add(new CarritoButton());

			Content = root;
		}
	}
}
