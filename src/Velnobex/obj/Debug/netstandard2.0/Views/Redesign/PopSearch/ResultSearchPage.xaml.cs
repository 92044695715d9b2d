/*
 * Builds the product rows for a search-results popup page. InitializeComponent loads the page's
 * XAML, and CreateProductTemplate returns a DataTemplate whose factory builds, in code, one card
 * per bound product item. The card shows a name, a description, a price, an add button, a stock
 * label and a photo. Taps on the card, its grid or its inner stack, and the add button, all bind
 * to the "AddProductCommand" of the element named "searchPage", with the item itself as parameter.
 * Right swipes go to the page's Swiped handler, and colors, styles and a converter are looked up
 * through FindStaticResource.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

[assembly: global::Xamarin.Forms.Xaml.XamlResourceIdAttribute("Velnobex.Views.Redesign.PopSearch.ResultSearchPage.xaml", "Views/Redesign/PopSearch/ResultSearchPage.xaml", typeof(global::Velnobex.Views.Redesign.Popups.ResultSearchPage))]

namespace Velnobex.Views.Redesign.Popups {
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views/Redesign/PopSearch/ResultSearchPage.xaml")]
    public partial class ResultSearchPage : global::Rg.Plugins.Popup.Pages.PopupPage {
        /// <summary>
        /// Loads the paired XAML into this instance, which also registers the names used later by
        /// FindByName, so it has to run before any template instance is built.
        /// </summary>
        private void InitializeComponent() {
#pragma warning disable IDE0055
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::Velnobex.Views.Redesign.Popups.ResultSearchPage));
#pragma warning restore IDE0055
        }

        private DataTemplate CreateProductTemplate() {
            // The factory runs once for each item view the list creates, so every object below,
            // including the resource lookups and gesture recognizers, is made again for each item,
            // and all relative bindings resolve against that item.
            return new DataTemplate(() => {
                // Each card gets its own name scope, so the names "frameProducto", "stackProducto"
                // and "btnAdd" can repeat across items without clashing.
                var nameScope = new NameScope();

                var frameProducto = new Frame {
                    StyleId = "frameProducto",
                    CornerRadius = 5f,
                    Margin = new Thickness(2),
                    Padding = new Thickness(4),
                    HasShadow = false,
                    BorderColor = (Color)FindStaticResource("GrayVelnobex"),
                    IsClippedToBounds = true
                };
                NameScope.SetNameScope(frameProducto, nameScope);
                ((INameScope)nameScope).RegisterName("frameProducto", frameProducto);
                // Each call to CreateAddProductTap returns a new recognizer, so the frame, grid
                // and stack each get their own instance rather than sharing one.
                frameProducto.GestureRecognizers.Add(CreateAddProductTap());

                var grid = new Grid {
                    RowSpacing = 0,
                    Margin = new Thickness(10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // The star column takes the remaining width for the text. The fixed 100-unit
                // column matches the 100 by 100 photo.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Both children span all three rows, so the two Auto rows and the star row only
                // shape how the height is shared.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.GestureRecognizers.Add(CreateAddProductTap());
                grid.GestureRecognizers.Add(CreateSwipeRight());

                var stackProducto = new StackLayout {
                    StyleId = "stackProducto",
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                ((INameScope)nameScope).RegisterName("stackProducto", stackProducto);
                Grid.SetRow(stackProducto, 0);
                Grid.SetRowSpan(stackProducto, 3);
                Grid.SetColumn(stackProducto, 0);
                stackProducto.GestureRecognizers.Add(CreateAddProductTap());
                stackProducto.GestureRecognizers.Add(CreateSwipeRight());

                var nameLabel = new Label {
                    MaxLines = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0, -7, 0, 0),
                    FontSize = 13,
                    TextColor = (Color)FindStaticResource("NavyBlueVelnobex"),
                    Style = (Style)FindStaticResource("Label-Palanquin-Bold"),
                    VerticalTextAlignment = TextAlignment.Start
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("nombre", BindingMode.TwoWay));
                stackProducto.Children.Add(nameLabel);

                var descriptionLabel = new Label {
                    FontSize = 11,
                    MaxLines = 3,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = TextAlignment.Center,
                    Opacity = 0.5,
                    TextColor = (Color)FindStaticResource("NavyBlueVelnobex"),
                    Style = (Style)FindStaticResource("Label-Palanquin-Regular")
                };
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("descripcion", BindingMode.TwoWay));
                stackProducto.Children.Add(descriptionLabel);

                var priceLabel = new Label {
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 16,
                    TextColor = (Color)FindStaticResource("NavyBlueVelnobex"),
                    Style = (Style)FindStaticResource("Label-Palanquin-Bold")
                };
                // "{0:C}" formats the price as currency in the current culture, so 12.5 shows as
                // "$12.50" under en-US.
                priceLabel.SetBinding(Label.TextProperty, new Binding("precio", BindingMode.TwoWay, stringFormat: "{0:C}"));
                stackProducto.Children.Add(priceLabel);

                var btnAdd = new Button {
                    StyleId = "btnAdd",
                    Text = "Agregar",
                    Margin = new Thickness(0, 4, 0, 0),
                    WidthRequest = 80,
                    Padding = new Thickness(0),
                    FontSize = 11,
                    Style = (Style)FindStaticResource("Label-Palanquin-Bold"),
                    TextColor = Color.White,
                    BackgroundColor = (Color)FindStaticResource("GreenVelnobex"),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    CornerRadius = Device.RuntimePlatform == Device.iOS ? 13 : Device.RuntimePlatform == Device.Android ? 18 : 0,
                    HeightRequest = Device.RuntimePlatform == Device.iOS ? 25d : Device.RuntimePlatform == Device.Android ? 30d : 0d
                };
                ((INameScope)nameScope).RegisterName("btnAdd", btnAdd);
                // Enabled state follows "abierta" and visibility follows "action". Opacity follows
                // a different property, "SucursalIsClosed", through the converter, so a button can
                // be visible yet faded.
                btnAdd.SetBinding(VisualElement.IsEnabledProperty, new Binding("abierta"));
                btnAdd.SetBinding(VisualElement.IsVisibleProperty, new Binding("action"));
                btnAdd.SetBinding(VisualElement.OpacityProperty, new Binding("SucursalIsClosed", converter: (IValueConverter)FindStaticResource("BoolToOpacityConverter")));
                // The source is found by name on this page when each card is built, not from the
                // item. The button therefore invokes the page-level command, and "." passes the
                // product item as the parameter.
                btnAdd.SetBinding(Button.CommandProperty, new Binding("AddProductCommand", source: this.FindByName<object>("searchPage")));
                btnAdd.SetBinding(Button.CommandParameterProperty, new Binding("."));
                stackProducto.Children.Add(btnAdd);

                var stockLabel = new Label {
                    VerticalTextAlignment = TextAlignment.End,
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    TextColor = (Color)FindStaticResource("SkyBlueVelnobex"),
                    Style = (Style)FindStaticResource("Label-Palanquin-Bold")
                };
                // Shown only when "sinExistencias" is true; its text comes from the item's
                // "textLabel".
                stockLabel.SetBinding(Label.TextProperty, new Binding("textLabel"));
                stockLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("sinExistencias"));
                stackProducto.Children.Add(stockLabel);

                grid.Children.Add(stackProducto);

                var photoFrame = new Frame {
                    Padding = new Thickness(0, 0, 0, 0),
                    CornerRadius = 10f,
                    HasShadow = false,
                    IsClippedToBounds = true
                };
                Grid.SetColumn(photoFrame, 1);
                Grid.SetRow(photoFrame, 0);
                Grid.SetRowSpan(photoFrame, 3);

                var photo = new Image {
                    HeightRequest = 100,
                    WidthRequest = 100,
                    Aspect = Aspect.AspectFill,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // AspectFill fills the 100 by 100 box and may crop the image. The frame's clipping
                // with radius 10 rounds its corners.
                photo.SetBinding(Image.SourceProperty, new Binding("foto", BindingMode.TwoWay));
                photoFrame.Content = photo;

                grid.Children.Add(photoFrame);
                frameProducto.Content = grid;
                return frameProducto;
            });
        }

        /// <summary>
        /// Gives the tapped element the same command and item parameter as the add button, so
        /// tapping anywhere on the card acts like pressing it.
        /// </summary>
        private TapGestureRecognizer CreateAddProductTap() {
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("AddProductCommand", source: this.FindByName<object>("searchPage")));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            return tap;
        }

        /// <summary>
        /// Only rightward swipes are caught. The handler is attached on every call, once per
        /// recognizer, so the grid and the stack each raise it on their own.
        /// </summary>
        private SwipeGestureRecognizer CreateSwipeRight() {
            var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            swipe.Swiped += SwipeGestureRecognizer_Swiped;
            return swipe;
        }

        /// <summary>
        /// Looks in this page's own dictionary first, so a page-level key overrides an
        /// application-level one with the same name. Otherwise it falls back to the application's
        /// dictionary indexer with no existence check, and callers cast the result directly to
        /// Color, Style or IValueConverter, so a wrongly typed resource fails at the cast.
        /// </summary>
        private object FindStaticResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value)) {
                return value;
            }
            return Application.Current.Resources[key];
        }
    }
}
