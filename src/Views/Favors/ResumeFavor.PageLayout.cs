/*
 * Builds the visual tree of a popup that summarizes a favor or a shipment before the user confirms
 * or cancels it. InitializeComponent stacks a back button, a hidden no-connection panel and the
 * main content inside a white frame, and each Create method stores the containers it builds in
 * fields so other code can toggle them. Most labels and both product lists bind by path
 * (DireccionOrigen, Productos and others) to the page's inherited binding context. Styles and
 * colors are read from application resources, and sizes differ between iOS and Android through
 * ForPlatform.
 */
using FFImageLoading.Svg.Forms;
using Plugin.GoogleClient;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using Velnobex.Behaviors;
using Velnobex.ClassHelper;
using Velnobex.Helpers;
using Velnobex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Velnobex.ClassHelper.Favor;

namespace Velnobex.Views.Favors
{
    public partial class ResumeFavor : PopupPage
    {
        /// <summary>
        /// Keys looked up in Application.Current.Resources through AppResource, so a key missing
        /// from the app resources makes building the page throw.
        /// </summary>
        const string BoldStyle = "Label-Palanquin-Bold";
        const string RegularStyle = "Label-Palanquin-Regular";

        /// <summary>
        /// Set to this page in InitializeComponent.
        /// </summary>
        private ResumeFavor resume;
        private StackLayout NoInternet;
        private Button TryConnection;
        private StackLayout ContentMain;
        private StackLayout stackFavor;
        private StackLayout stackEnvio;
        private Button btnConfirm;

        /// <summary>
        /// Re-reads the "Futbol" preference on every access; it is true only when the stored value
        /// is exactly "Acre", and the empty default makes it false.
        /// </summary>
        bool acre => Preferences.Get("Futbol", "") == "Acre";

        public List<Color> productsTextColors = new List<Color>
        {
            Xamarin.Forms.Color.FromHex("0xAC6709"),
            Xamarin.Forms.Color.FromHex("0x4B547A"),
            Xamarin.Forms.Color.FromHex("0xB10F59"),
            Xamarin.Forms.Color.FromHex("0xDAA520"),
        };
        public List<Color> productsBgColors = new List<Color> {
            Color.FromHex("0xF4DCAD"),
            Color.FromHex("0xD7DAE5"),
            Color.FromHex("0xE2A5B6"),
            Color.FromHex("0xFFF8DC"),
        };

        public ObjetoEnvio FavorObject { get; set; }
        public DatosFavor DatosFavor { get; set; }
        public OrderPayment OrderPayment { get; set; }

        /// <summary>
        /// The view tree is built before DatosFavor and OrderPayment are assigned, so the Create
        /// methods cannot read these properties.
        /// </summary>
        public ResumeFavor(DatosFavor DatosFavor, OrderPayment orderPayment)
        {
            InitializeComponent();

            this.DatosFavor = DatosFavor;
            this.OrderPayment = orderPayment;
            var acre = Preferences.Get("Futbol", "") == "Acre";

            if (!acre)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
        }

        /// <summary>
        /// Runs in place of XAML loading and must come first, because it fills the NoInternet,
        /// TryConnection, ContentMain, stackFavor, stackEnvio and btnConfirm fields. The negative
        /// top padding of -45 on iOS and -40 on Android pulls everything upward. Other platforms
        /// get a zero Thickness from ForPlatform.
        /// </summary>
        private void InitializeComponent()
        {
            resume = this;
            NavigationPage.SetHasNavigationBar(this, false);
            Padding = ForPlatform(new Thickness(0, -45, 0, 0), new Thickness(0, -40, 0, 0));

            var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            swipe.Swiped += SwipeGestureRecognizer_Swiped;

            var root = new StackLayout();
            root.GestureRecognizers.Add(swipe);
            root.Children.Add(CreateBackButton());
            root.Children.Add(CreateNoInternet());
            root.Children.Add(CreateContentMain());

            Content = new Frame
            {
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = root
            };
        }

        private View CreateBackButton()
        {
            // The top margin of 45 on iOS and 42 on Android roughly offsets the negative page
            // padding, so the button sits just below the top edge.
            var back = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = ForPlatform(new Thickness(0, 45, 0, -10), new Thickness(5, 42, 0, -10)),
                HeightRequest = ForPlatform(50d, 50d),
                WidthRequest = ForPlatform(50d, 50d)
            };
            back.SetValue(XamEffects.TouchEffect.ColorProperty, Color.White);
            // The tap is routed through the XamEffects attached command to a BackCommand property
            // on this page, because the page is the explicit binding source.
            back.SetBinding(XamEffects.Commands.TapProperty, new Binding("BackCommand", source: this));

            back.Children.Add(new SvgCachedImage
            {
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Velnobex.Svg.svg_leff.svg"),
                Margin = new Thickness(0, 8, 0, 8),
                HeightRequest = 15,
                WidthRequest = 15
            });
            return back;
        }

        private View CreateNoInternet()
        {
            // The panel starts hidden and gets its own BaseViewModel context, so bindings inside
            // it resolve against that view model rather than the page's context.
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
            // The explicit page source overrides the panel's BaseViewModel context, so
            // ShakeCommand is looked up on this page.
            shake.SetBinding(ButtonShakeBehavior.ShakeProperty, new Binding("ShakeCommand", source: this));
            TryConnection.Behaviors.Add(shake);

            NoInternet.Children.Add(TryConnection);
            return NoInternet;
        }

        private View CreateContentMain()
        {
            var title = StyledLabel(BoldStyle, 25);
            // Resolves against whatever binding context the page inherits, like the answer labels
            // below.
            title.SetBinding(Label.TextProperty, "TituloPagina");
            title.TextColor = Color.Black;

            var body = new StackLayout();
            body.Children.Add(title);
            body.Children.Add(CreateStackFavor());
            body.Children.Add(CreateStackEnvio());

            ContentMain = new StackLayout
            {
                Padding = new Thickness(20, 0, 20, 20),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Only the title and the two sections scroll. The actions are added after the
            // ScrollView, and EndAndExpand keeps them at the bottom.
            ContentMain.Children.Add(new ScrollView
            {
                Margin = new Thickness(0, -10, 0, 0),
                Content = body
            });
            ContentMain.Children.Add(CreateActions());
            return ContentMain;
        }

        private View CreateStackFavor()
        {
            // The favor section starts hidden and the shipment section visible, so as built the
            // shipment layout is the one shown. Both are kept in the tree so their visibility can
            // be switched.
            stackFavor = new StackLayout { IsVisible = false };

            stackFavor.Children.Add(QuestionLabel("¿En dónde podemos conseguirlo?", RegularStyle, true));
            var origin = AnswerLabel("DireccionOrigen");
            // A line height below 1 tightens the spacing of a multi-line origin address.
            origin.LineHeight = 0.6;
            stackFavor.Children.Add(origin);
            stackFavor.Children.Add(QuestionLabel("¿Dónde debemos entregar?", RegularStyle, true));
            stackFavor.Children.Add(AnswerLabel("DireccionDestino"));
            // The item template comes from LoadDataTemplate on an ang instance, with this page
            // passed in parentValues. The list gets 10 units of vertical padding, and the arrow is
            // centered.
            stackFavor.Children.Add(CreateProductsExpander("¿Qué vamos a comprar?", RegularStyle,
                new Thickness(2, 10, 2, 10), new ang { parentValues = new object[] { this } }.LoadDataTemplate, true));

            return stackFavor;
        }

        private View CreateStackEnvio()
        {
            stackEnvio = new StackLayout
            {
                IsVisible = true,
                Padding = new Thickness(2)
            };

            stackEnvio.Children.Add(QuestionLabel("¿Dónde debemos recogerlo?", BoldStyle, true));
            stackEnvio.Children.Add(AnswerLabel("DireccionOrigen"));
            stackEnvio.Children.Add(QuestionLabel("¿Quién proporcionará el objeto?", BoldStyle, false));
            stackEnvio.Children.Add(AnswerLabel("InfoQuienProporciona"));
            stackEnvio.Children.Add(QuestionLabel("¿Dónde debemos entregarlo?", BoldStyle, true));
            var destination = AnswerLabel("DireccionDestino");
            destination.TextColor = Color.Black;
            stackEnvio.Children.Add(destination);
            stackEnvio.Children.Add(QuestionLabel("¿Quién recibirá el objeto?", BoldStyle, true));
            stackEnvio.Children.Add(AnswerLabel("InfoQuienRecibe"));
            stackEnvio.Children.Add(QuestionLabel("Comentarios Adicionales", BoldStyle, true));
            var comments = AnswerLabel("Comentarios");
            comments.TextColor = Color.Black;
            stackEnvio.Children.Add(comments);
            // Unlike the favor section, items are built by this page's CreateItemView, the arrow
            // is not centered, and padding is 2 on all sides.
            stackEnvio.Children.Add(CreateProductsExpander("¿Qué vamos a transportar?", BoldStyle,
                new Thickness(2), CreateItemView, false));

            return stackEnvio;
        }

        /// <summary>
        /// Returns an Expander that starts open. Its header is the question label plus an arrow
        /// glyph, and its content is a BindableLayout over the Productos collection.
        /// </summary>
        private Expander CreateProductsExpander(string title, string titleStyle, Thickness productsPadding, Func<object> loadTemplate, bool centerArrow)
        {
            var arrow = new Label
            {
                Text = AppResource<string>("arrowFill"),
                FontFamily = "fontelloFavores",
                Rotation = 0,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            if (centerArrow)
            {
                arrow.VerticalOptions = LayoutOptions.CenterAndExpand;
            }

            // Finds the nearest Expander ancestor of the arrow and, when its IsExpanded value
            // matches, rotates the arrow 180 degrees. Otherwise the base Rotation of 0 applies.
            var expandedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsExpanded",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Expander))),
                Value = "True"
            };
            expandedTrigger.Setters.Add(new Setter { Property = VisualElement.RotationProperty, Value = 180d });
            arrow.Triggers.Add(expandedTrigger);

            var header = new StackLayout { Orientation = StackOrientation.Horizontal };
            header.Children.Add(QuestionLabel(title, titleStyle, false));
            header.Children.Add(arrow);

            var products = new StackLayout { Padding = productsPadding };
            products.SetBinding(BindableLayout.ItemsSourceProperty, "Productos");
            // The DataTemplate calls loadTemplate once for each item in Productos, and
            // BindableLayout gives each created view its item as binding context.
            BindableLayout.SetItemTemplate(products, new DataTemplate(loadTemplate));

            return new Expander
            {
                Margin = new Thickness(0, 15, 0, 0),
                IsExpanded = true,
                Header = header,
                Content = products
            };
        }

        private View CreateActions()
        {
            // The corner radius is 15 on iOS and 40 on Android, and it becomes 0 on other
            // platforms through ForPlatform's default.
            btnConfirm = new Button
            {
                Text = "Confirmar",
                WidthRequest = 120,
                TextTransform = TextTransform.None,
                BackgroundColor = AppResource<Color>("GreenVelnobex"),
                HeightRequest = 35,
                Padding = new Thickness(0),
                TextColor = Color.White,
                Style = AppResource<Style>("Button-Palanquin-Bold"),
                CornerRadius = ForPlatform(15, 40)
            };
            btnConfirm.Clicked += btnConfirm_Clicked;

            var cancelTap = new TapGestureRecognizer();
            cancelTap.Tapped += Cancel_Tapped;

            var cancel = new Label
            {
                Text = "Cancelar",
                HorizontalTextAlignment = TextAlignment.Center,
                TextDecorations = TextDecorations.Underline,
                Style = AppResource<Style>(RegularStyle)
            };
            cancel.GestureRecognizers.Add(cancelTap);

            // The bottom margin is 5 on iOS and -10 on Android, so on Android the actions are
            // pulled down toward the frame edge.
            var actions = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = ForPlatform(new Thickness(0, 0, 0, 5), new Thickness(0, 0, 0, -10))
            };
            actions.Children.Add(btnConfirm);
            actions.Children.Add(cancel);
            return actions;
        }

        private static Label StyledLabel(string styleKey, double fontSize)
        {
            return new Label
            {
                Style = AppResource<Style>(styleKey),
                FontSize = fontSize
            };
        }

        /// <summary>
        /// Question labels have fixed text at size 17 in black. When topMargin is true they get a
        /// 15-unit top gap to separate them from the previous answer.
        /// </summary>
        private static Label QuestionLabel(string text, string styleKey, bool topMargin)
        {
            var label = StyledLabel(styleKey, 17);
            label.Text = text;
            label.TextColor = Color.Black;
            if (topMargin)
            {
                label.Margin = new Thickness(0, 15, 0, 0);
            }
            return label;
        }

        /// <summary>
        /// Answer labels are size 12 in the regular style, with Text bound to path on the inherited
        /// binding context. For example, AnswerLabel("Comentarios") shows the context's Comentarios
        /// value.
        /// </summary>
        private static Label AnswerLabel(string path)
        {
            var label = StyledLabel(RegularStyle, 12);
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        /// <summary>
        /// A key missing from the resource dictionary throws on the indexer, and a resource of
        /// another type throws on the cast.
        /// </summary>
        private static T AppResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Platforms other than iOS and Android get default(T). For example, ForPlatform(50d, 50d)
        /// gives 0 there, so the back button requests zero size, and a Thickness comes back as all
        /// zeros.
        /// </summary>
        private static T ForPlatform<T>(T iOS, T android)
        {
            if (Device.RuntimePlatform == Device.iOS)
                return iOS;
            if (Device.RuntimePlatform == Device.Android)
                return android;
            return default(T);
        }
    }
}
