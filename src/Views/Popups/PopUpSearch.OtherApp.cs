/*
 * Builds a popup page that keeps the business and search bar it was opened with and defines, in
 * code, how each row of ComidaList looks. Every item becomes a bordered card holding a photo with
 * an overlay image, a title, an animation, the address, the preparation time, a five-star rating,
 * the distance and a "Ver" button. Each view takes its value from a property of the row's item.
 * The button instead binds its command to this page and passes the item as the parameter.
 * InitializeComponent has to run first, because it creates ComidaList and the page resources that
 * the template reads.
 */
using System.Collections.Generic;
using FFImageLoading.Svg.Forms;
using Lottie.Forms;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpSearch : PopupPage
    {
        /// <summary>
        /// Get-only, so its value can be set only in a constructor; here it is the business passed
        /// in.
        /// </summary>
        public Negocio Negocio { get; }
        public SearchBar ParentSearch { get; }
        public NegocioPopular ParentNegocioPopular { get; }


        public PopUpSearch(Negocio negocio, SearchBar parentSearch)
        {
            // Creates the XAML-declared ComidaList and loads the page Resources; the template
            // assignment below depends on both existing.
            InitializeComponent();
            Negocio = negocio;
            ParentSearch = parentSearch;
            // The factory lambda runs each time the list needs a new cell, so every row gets its
            // own set of views, and the Resources lookups inside it happen then, not when the
            // constructor runs.
            ComidaList.ItemTemplate = new DataTemplate(() =>
            {
                // Column 0 (Auto) holds the photo, column 1 (Star) takes the remaining width for
                // text, and column 2 is a fixed 30 units for the animation. The five Auto rows
                // hold, in order, the title, address, preparation time, stars, and distance with
                // button.
                Grid grid = new Grid()
                {
                    RowSpacing = 2,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) },
                    },
                    RowDefinitions =
                    {
                               new RowDefinition { Height = GridLength.Auto },
                               new RowDefinition { Height = GridLength.Auto },
                               new RowDefinition { Height = GridLength.Auto },
                               new RowDefinition { Height = GridLength.Auto },
                               new RowDefinition { Height = GridLength.Auto }
                    }
                };

                // Outer card; the 10/5 margin separates neighbouring rows, and the clipping keeps
                // the grid inside the 5-unit rounded border.
                Frame _bordertop = new Frame()
                {
                    Padding = 8,
                    Margin = new Thickness(10, 5, 10, 5),
                    CornerRadius = 5,
                    BorderColor = (Color)Resources["GrayVelnobex"],
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HasShadow = false,
                    IsClippedToBounds = true
                };

                // SvgCachedImage accepts SVG as well as raster sources for foto;
                // DownsampleToViewSize decodes the image at the 100x100 request size instead of
                // full resolution.
                SvgCachedImage _foto = new SvgCachedImage()
                {
                    HeightRequest = 100,
                    WidthRequest = 100,
                    DownsampleToViewSize = true,
                    Aspect = Aspect.AspectFill,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                _foto.SetBinding(SvgCachedImage.SourceProperty, new Binding("foto"));

                // Wrapping the photo in a Frame with CornerRadius 12 and IsClippedToBounds is what
                // rounds the photo's corners.
                Frame _leftframe = new Frame()
                {
                    Padding = new Thickness(0, 0, 0, 0),
                    CornerRadius = 12,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HasShadow = false,
                    IsClippedToBounds = true,
                    Content = _foto
                };
                // Spanning all five rows lets the photo sit centred beside the whole text block
                // instead of inside the first row.
                Grid.SetColumn(_leftframe, 0);
                Grid.SetRow(_leftframe, 0);
                Grid.SetRowSpan(_leftframe, 5);

                // Occupies the same cell and row span as the photo, so the "close" image is drawn
                // over it. The item's OpacityImage value decides how visible that overlay is.
                Frame _spendframe = new Frame()
                {
                    Padding = new Thickness(0, 0, 0, 0),
                    CornerRadius = 12,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HasShadow = false,
                    IsClippedToBounds = true,
                    Content = new Image()
                    {
                        Source = "close",
                        HeightRequest = 100,
                        WidthRequest = 100,
                        Aspect = Aspect.AspectFill,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                    }
                };
                _spendframe.SetBinding(VisualElement.OpacityProperty, new Binding("OpacityImage"));
                Grid.SetColumn(_spendframe, 0);
                Grid.SetRow(_spendframe, 0);
                Grid.SetRowSpan(_spendframe, 5);

                // Bound one-way to sucursal; MaxLines 1 with TailTruncation cuts long names to a
                // single line with an ellipsis.
                Label _CategoriaNegocio = new Label()
                {
                    HeightRequest = 12,
                    WidthRequest = 220,
                    FontSize = 15,
                    Style = (Style)Resources["Label-Palanquin-Bold"],
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color)Resources["NavyBlueVelnobex"],
                    VerticalTextAlignment = TextAlignment.Center
                };
                _CategoriaNegocio.SetBinding(Label.TextProperty, new Binding("sucursal", BindingMode.OneWay));
                Grid.SetRow(_CategoriaNegocio, 0);
                Grid.SetColumn(_CategoriaNegocio, 1);

                // Plays whatever animation the item's AnimationNegocio supplies, looping without
                // any trigger, in the narrow third column of the first row.
                AnimationView _negocioAbierto = new AnimationView()
                {
                    AutoPlay = true,
                    Loop = true,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    HeightRequest = 40,
                    WidthRequest = 40
                };
                _negocioAbierto.SetBinding(AnimationView.AnimationProperty, new Binding("AnimationNegocio", BindingMode.OneWay));
                Grid.SetColumn(_negocioAbierto, 2);
                Grid.SetRow(_negocioAbierto, 0);

                // Spans columns 1 and 2, so the address can use the width beside the animation
                // column. At half opacity it reads as secondary text.
                Label _DireccionNegocio = new Label()
                {
                    FontSize = 11,
                    Style = (Style)Resources["Label-Palanquin-Regular"],
                    TextColor = (Color)Resources["NavyBlueVelnobex"],
                    VerticalTextAlignment = TextAlignment.Start,
                    Opacity = 0.5,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 1
                };
                _DireccionNegocio.SetBinding(Label.TextProperty, new Binding("direccion", BindingMode.OneWay));
                Grid.SetRow(_DireccionNegocio, 1);
                Grid.SetColumn(_DireccionNegocio, 1);
                Grid.SetColumnSpan(_DireccionNegocio, 2);

                // The -5 top margin pulls this row up against the address above it. Its colour
                // comes from Application.Current.Resources, while most other views read the page's
                // Resources.
                Label _TiempoPreparacion = new Label()
                {
                    FontSize = 11,
                    Style = (Resources["Label-Palanquin-Regular"] as Style),
                    TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"],
                    Opacity = 0.5,
                    Margin = new Thickness(0,-5,0,0)
                };
                _TiempoPreparacion.SetBinding(Label.TextProperty, new Binding("TiempoPreparacionUI", BindingMode.OneWay));
                Grid.SetRow(_TiempoPreparacion, 2);
                Grid.SetColumn(_TiempoPreparacion, 1);
                Grid.SetColumnSpan(_TiempoPreparacion, 2);

                // Row 3 lays the five star images and the rating count out horizontally with 1
                // unit between them; the -2 top margin tightens it against the row above.
                StackLayout _layoutstar = new StackLayout()
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0,-2,0,0),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 1,
                };
                Grid.SetColumn(_layoutstar, 1);
                Grid.SetColumnSpan(_layoutstar, 2);
                Grid.SetRow(_layoutstar, 3);

                // Each star gets its image source from its own item property (star1 to star5), so
                // the item alone decides how every star looks.
                Image _star1 = new Image() { HeightRequest = 15, WidthRequest = 15, VerticalOptions = LayoutOptions.CenterAndExpand };
                _star1.SetBinding(Image.SourceProperty, new Binding("star1", BindingMode.OneWay));
                _layoutstar.Children.Add(_star1);
                Image _star2 = new Image() { HeightRequest = 15, WidthRequest = 15, VerticalOptions = LayoutOptions.CenterAndExpand };
                _star2.SetBinding(Image.SourceProperty, new Binding("star2", BindingMode.OneWay));
                _layoutstar.Children.Add(_star2);
                Image _star3 = new Image() { HeightRequest = 15, WidthRequest = 15, VerticalOptions = LayoutOptions.CenterAndExpand };
                _star3.SetBinding(Image.SourceProperty, new Binding("star3", BindingMode.OneWay));
                _layoutstar.Children.Add(_star3);
                Image _star4 = new Image() { HeightRequest = 15, WidthRequest = 15, VerticalOptions = LayoutOptions.CenterAndExpand };
                _star4.SetBinding(Image.SourceProperty, new Binding("star4", BindingMode.OneWay));
                _layoutstar.Children.Add(_star4);
                Image _star5 = new Image() { HeightRequest = 15, WidthRequest = 15, VerticalOptions = LayoutOptions.CenterAndExpand };
                _star5.SetBinding(Image.SourceProperty, new Binding("star5", BindingMode.OneWay));
                _layoutstar.Children.Add(_star5);
                Label stars = new Label()
                {
                    FontSize = 11,
                    Style = (Resources["Label-Palanquin-Regular"] as Style),
                    TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"],
                    VerticalTextAlignment = TextAlignment.Center,
                };
                // The format wraps the rating in parentheses, e.g. calificacion 4.5 becomes "( 4.5
                // )".
                stars.SetBinding(Label.TextProperty, new Binding("calificacion", BindingMode.OneWay, stringFormat: "( {0} )"));
                _layoutstar.Children.Add(stars);

                // Row 4 places the distance label and the button side by side; EndAndExpand on the
                // button pushes it to the right edge.
                StackLayout _layouttiempo = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetColumn(_layouttiempo, 1);
                Grid.SetColumnSpan(_layouttiempo, 2);
                Grid.SetRow(_layouttiempo, 4);

                Label _Distancia = new Label()
                {
                    FontSize = 11,
                    Style = (Resources["Label-Palanquin-Regular"] as Style),
                    TextColor = (Color)Resources["NavyBlueVelnobex"],
                    VerticalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(0, -5, 0, 0),
                    Opacity = 0.5,
                };
                // The format adds fixed text around the value, e.g. distancia 2.3 becomes
                // "Distancia 2.3 km".
                _Distancia.SetBinding(Label.TextProperty, new Binding("distancia", BindingMode.OneWay, stringFormat: "Distancia {0} km"));
                _layouttiempo.Children.Add(_Distancia);

                Button _ver = new Button()
                {
                    Text = "Ver",
                    Padding = new Thickness(-1),
                    FontSize = 11,

                    WidthRequest = 80,
                    HeightRequest = 28,
                    BackgroundColor = (Color)Resources["GreenVelnobex"],
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    CornerRadius = (int)new OnPlatform<int>()
                    {
                        // The cast to int resolves the value for the running platform: 18 on
                        // Android and 15 on iOS. Any other platform gets the OnPlatform default,
                        // which is 0 for int because none is set.
                        Platforms =
                        {
                               new On() {
                                         Platform = new List<string>{ "Android" },
                                         Value =18
                               },
                               new On() {
                                         Platform = new List<string>{ "iOS" },
                                         Value =15
                               }
                        }
                    }
                };
                // The source is the page rather than the row's item, so the command is looked up
                // on the page, where the item itself would not have it.
                _ver.SetBinding(Button.CommandProperty, new Binding("ViewDetailCommand", source: this));
                // The "." path passes the whole item of the tapped row as the command parameter.
                _ver.SetBinding(Button.CommandParameterProperty, new Binding("."));

                _layouttiempo.Children.Add(_ver);

                // Children are drawn in the order they are added, so adding _spendframe after
                // _leftframe is what places the overlay above the photo.
                grid.Children.Add(_leftframe);
                grid.Children.Add(_spendframe);
                grid.Children.Add(_CategoriaNegocio);
                grid.Children.Add(_negocioAbierto);
                grid.Children.Add(_DireccionNegocio);
                grid.Children.Add(_TiempoPreparacion);
                grid.Children.Add(_layoutstar);
                grid.Children.Add(_layouttiempo);

                // The grid is assigned only after all its children are attached, so the card holds
                // the finished layout.
                _bordertop.Content = grid;

                // ListView templates must produce a Cell, so the card is wrapped in a ViewCell.
                return new ViewCell()
                {
                    View = _bordertop
                };
            });
        }
    }
}
