/*
 * Builds the card-entry popup's layout in code: a swipe-down header, a hidden no-connection panel,
 * and a scrolling form whose masked entries bind CardNumber, Expiration and Cvc to the binding
 * context, with save and cancel actions wired to handlers.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Controls;
using Velnobex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Velnobex.Views.Popups;
using Velnobex.Models;
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms.Internals;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using LeoJHarris.FormsPlugin.Abstractions;
using Lottie.Forms;
using XamarinFastEntrySample.FastEntry;

namespace Velnobex.Views.Popups.Conekta
{
    public partial class AddNewCard : PopUpRender
    {
        /// <summary>
        /// Holds this popup so the scan tap binds ScanCardCommand on the popup itself instead of on
        /// the binding context.
        /// </summary>
        private AddNewCard addCard;
        private Label lblTitle;
        private StackLayout stackNoInternet;
        private Button btnTryConnection;
        private StackLayout stackMain;
        private EnhancedEntry entryName;
        private EnhancedEntry entryCard;
        private AnimationView anim2;
        /// <summary>
        /// Starts hidden; its source comes from CardNumber through the card brand converter.
        /// </summary>
        private Image ImgCard;
        private EnhancedEntry entryDate;
        private EnhancedEntry entryCvv;
        private Button btnSave;
        private Label lblCancel;

        private void InitializeComponent()
        {
            var cardConverter = new CardNumberToImageConverter
            {
                AmericanExpress = ImageSource.FromFile("americanE.png"),
                Visa = ImageSource.FromFile("visa.png"),
                MasterCard = ImageSource.FromFile("mastercard.png"),
                NotRecognized = ImageSource.FromFile("pagar.png"),
                VisibleScanner = false
            };
            var resources = new ResourceDictionary();
            resources.Add("CardConverter", cardConverter);
            Resources = resources;
            Padding = new Thickness(0, 60, 0, 0);

            bool hasShadow = Device.RuntimePlatform == Device.Android;

            // Header
            var headerStack = new StackLayout();
            var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Down };
            swipe.Swiped += SwipeGestureRecognizer_Swiped;
            headerStack.GestureRecognizers.Add(swipe);

            var handle = new BoxView
            {
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = (Color)Application.Current.Resources["SkyBlueVelnobex"],
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 3,
                WidthRequest = 150,
                Margin = new Thickness(0, 10, 0, 0)
            };
            headerStack.Children.Add(handle);

            var backImage = new SvgCachedImage();
            backImage.SetValue(CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Velnobex.Svg.svg_leff.svg"));
            backImage.HorizontalOptions = LayoutOptions.StartAndExpand;
            backImage.HeightRequest = 16;
            backImage.WidthRequest = 16;
            var backTap = new TapGestureRecognizer();
            backTap.Tapped += CancelTap_Tapped;
            backImage.GestureRecognizers.Add(backTap);
            headerStack.Children.Add(backImage);

            lblTitle = new Label
            {
                Text = "Agregar nueva tarjeta",
                Style = (Style)Application.Current.Resources["Label-Palanquin-Bold"],
                TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"],
                FontSize = 24,
                HorizontalTextAlignment = TextAlignment.Center
            };
            headerStack.Children.Add(lblTitle);

            // No connection view
            stackNoInternet = new StackLayout
            {
                IsVisible = false,
                Margin = new Thickness(0, -12, 0, 0)
            };
            var noInternetGrid = new Grid();
            noInternetGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            noInternetGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            noInternetGrid.Children.Add(new Image { Source = ImageSource.FromFile("SIN_CONEXION.png") });

            btnTryConnection = new Button
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, -70, 0, 0),
                Text = "Volver a intentar",
                TextColor = Color.Black,
                BackgroundColor = (Color)Application.Current.Resources["BackgroundGrayVelnobex"],
                BorderColor = Color.Black,
                BorderWidth = 2,
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                CornerRadius = 15,
                Padding = new Thickness(1)
            };
            Grid.SetRow(btnTryConnection, 0);
            noInternetGrid.Children.Add(btnTryConnection);
            stackNoInternet.Children.Add(noInternetGrid);

            // Main form
            stackMain = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = true
            };
            var scroll = new ScrollView();
            var formStack = new StackLayout { Padding = new Thickness(1, 0, 1, 5) };

            formStack.Children.Add(new Label
            {
                Text = "Tarjetas de crédito o débito",
                Style = (Style)Application.Current.Resources["Label-Palanquin-Regular"],
                FontSize = 16,
                TextColor = Color.Black
            });

            var brandsStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            brandsStack.Children.Add(new Image { Source = ImageSource.FromFile("visa"), WidthRequest = 25, HeightRequest = 25 });
            brandsStack.Children.Add(new Image { Source = ImageSource.FromFile("mastercard"), WidthRequest = 25, HeightRequest = 25 });
            brandsStack.Children.Add(new Image { Source = ImageSource.FromFile("americanE"), WidthRequest = 25, HeightRequest = 25 });
            brandsStack.Children.Add(new Image { Source = ImageSource.FromFile("carnet"), WidthRequest = 25, HeightRequest = 25 });
            formStack.Children.Add(brandsStack);

            var fieldsStack = new StackLayout
            {
                Spacing = 20,
                Margin = new Thickness(0, 20, 0, 0)
            };

            // Name
            var nameFrame = new Frame
            {
                BorderColor = (Color)Application.Current.Resources["GrayVelnobex"],
                Padding = new Thickness(20, 1, 20, -8),
                HeightRequest = 58,
                CornerRadius = 1,
                IsClippedToBounds = true,
                HasShadow = hasShadow
            };
            var nameStack = new StackLayout { Spacing = 1 };
            nameStack.Children.Add(new Label
            {
                Text = "Nombre",
                Style = (Style)Application.Current.Resources["Label-Palanquin-Regular"],
                Margin = new Thickness(0, 0, 0, -10),
                FontSize = 11,
                TextColor = (Color)Application.Current.Resources["GrayOxfordVelnobex"]
            });
            entryName = new EnhancedEntry
            {
                ReturnType = ReturnType.Next,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 35,
                TopBottomPadding = -1,
                Text = "",
                Placeholder = "Como aparece en la tarjeta",
                FontSize = 14,
                Margin = new Thickness(0, 4, 0, 0)
            };
            entryName.Unfocused += UnfocusedEntry;
            nameStack.Children.Add(entryName);
            nameFrame.Content = nameStack;
            fieldsStack.Children.Add(nameFrame);

            // Card number
            var cardRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var cardFrame = new Frame
            {
                BorderColor = (Color)Application.Current.Resources["GrayVelnobex"],
                Padding = new Thickness(20, 1, 20, -10),
                HeightRequest = 58,
                CornerRadius = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsClippedToBounds = true,
                HasShadow = hasShadow
            };
            var cardStack = new StackLayout
            {
                Spacing = 1,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            cardStack.Children.Add(new Label
            {
                Text = "Número de tarjeta",
                Style = (Style)Application.Current.Resources["Label-Palanquin-Regular"],
                Margin = new Thickness(0, 0, 0, -3),
                FontSize = 11,
                TextColor = (Color)Application.Current.Resources["GrayOxfordVelnobex"]
            });
            var cardInputStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            entryCard = new EnhancedEntry
            {
                ReturnType = ReturnType.Next,
                HeightRequest = 35,
                TopBottomPadding = -3,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "Ej. 1234 1234 1234 1234",
                FontSize = 12,
                Keyboard = Keyboard.Numeric
            };
            entryCard.SetBinding(Entry.TextProperty, new Binding("CardNumber", BindingMode.TwoWay));
            entryCard.Unfocused += UnfocusedEntry;
            entryCard.Behaviors.Add(new XamarinFastEntryBehaviour { Mask = "#### #### #### ####" });
            cardInputStack.Children.Add(entryCard);

            addCard = this;
            var scanStack = new StackLayout();
            scanStack.SetBinding(XamEffects.Commands.TapProperty, new Binding("ScanCardCommand", source: addCard));
            anim2 = new AnimationView();
            anim2.SetValue(AnimationView.AnimationProperty, "camera.json");
            anim2.HeightRequest = 55;
            anim2.WidthRequest = 55;
            anim2.HorizontalOptions = LayoutOptions.EndAndExpand;
            anim2.IsVisible = true;
            anim2.Margin = new Thickness(0, -20, 0, 0);
            anim2.SetValue(AnimationView.LoopProperty, true);
            anim2.SetValue(AnimationView.SpeedProperty, 1f);
            anim2.SetValue(AnimationView.AutoPlayProperty, true);
            scanStack.Children.Add(anim2);
            cardInputStack.Children.Add(scanStack);

            ImgCard = new Image
            {
                Margin = new Thickness(0, -20, 0, 0),
                IsVisible = false,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                WidthRequest = 30,
                HeightRequest = 30
            };
            ImgCard.SetBinding(Image.SourceProperty, new Binding("CardNumber", converter: cardConverter));
            cardInputStack.Children.Add(ImgCard);

            cardStack.Children.Add(cardInputStack);
            cardFrame.Content = cardStack;
            cardRow.Children.Add(cardFrame);
            fieldsStack.Children.Add(cardRow);

            // Expiration date
            var dateFrame = new Frame
            {
                BorderColor = (Color)Application.Current.Resources["GrayVelnobex"],
                Padding = new Thickness(20, 1, 20, -10),
                CornerRadius = 1,
                HeightRequest = 58,
                IsClippedToBounds = true,
                HasShadow = hasShadow
            };
            var dateStack = new StackLayout { Spacing = 1 };
            dateStack.Children.Add(new Label
            {
                Text = "Fecha de expiración",
                Style = (Style)Application.Current.Resources["Label-Palanquin-Regular"],
                Margin = new Thickness(0, 0, 0, -3),
                FontSize = 11,
                TextColor = (Color)Application.Current.Resources["GrayOxfordVelnobex"]
            });
            entryDate = new EnhancedEntry
            {
                HeightRequest = 35,
                Placeholder = "Ej. 08/20",
                FontSize = 12,
                ReturnType = ReturnType.Next,
                Keyboard = Keyboard.Numeric
            };
            entryDate.SetBinding(Entry.TextProperty, new Binding("Expiration"));
            entryDate.Completed += entryDate_Completed;
            entryDate.Unfocused += UnfocusedEntry;
            entryDate.Behaviors.Add(new XamarinFastEntryBehaviour { Mask = "##/##" });
            dateStack.Children.Add(entryDate);
            dateFrame.Content = dateStack;
            fieldsStack.Children.Add(dateFrame);

            // CVV
            var cvvFrame = new Frame
            {
                BorderColor = (Color)Application.Current.Resources["GrayVelnobex"],
                Padding = new Thickness(20, 1, 20, -10),
                HeightRequest = 58,
                WidthRequest = 40,
                CornerRadius = 1,
                IsClippedToBounds = true,
                HasShadow = hasShadow
            };
            var cvvStack = new StackLayout { Spacing = 1 };
            cvvStack.Children.Add(new Label
            {
                Text = "CVV",
                Style = (Style)Application.Current.Resources["Label-Palanquin-Regular"],
                Margin = new Thickness(0, 0, 0, -3),
                FontSize = 11,
                TextColor = (Color)Application.Current.Resources["GrayOxfordVelnobex"]
            });
            entryCvv = new EnhancedEntry
            {
                HeightRequest = 35,
                Placeholder = "Ej. 123",
                FontSize = 12,
                IsPassword = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MaxLength = 4,
                Keyboard = Keyboard.Numeric
            };
            entryCvv.Focused += EnhancedEntry_Focused;
            entryCvv.SetBinding(Entry.TextProperty, new Binding("Cvc"));
            entryCvv.Unfocused += UnfocusedEntry;
            entryCvv.Behaviors.Add(new XamarinFastEntryBehaviour { Mask = "####" });
            cvvStack.Children.Add(entryCvv);
            cvvFrame.Content = cvvStack;
            fieldsStack.Children.Add(cvvFrame);

            formStack.Children.Add(fieldsStack);
            scroll.Content = formStack;
            stackMain.Children.Add(scroll);

            // Actions
            var actionsStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 15, 0, 0)
            };
            btnSave = new Button
            {
                Text = "Agregar tarjeta",
                WidthRequest = 158,
                Style = (Style)Application.Current.Resources["Button-Palanquin-Bold"],
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 20,
                BackgroundColor = (Color)Application.Current.Resources["GreenVelnobex"],
                TextColor = Color.White,
                TextTransform = TextTransform.None,
                HeightRequest = 36,
                Padding = new Thickness(-1)
            };
            btnSave.Clicked += btnSave_Clicked;
            actionsStack.Children.Add(btnSave);

            lblCancel = new Label
            {
                Text = "Cancelar",
                TextColor = (Color)Application.Current.Resources["GrayOxfordVelnobex"],
                FontSize = 13,
                Style = (Style)Application.Current.Resources["Label-Palanquin-Regular"],
                HorizontalOptions = LayoutOptions.Center,
                TextDecorations = TextDecorations.Underline,
                Margin = new Thickness(0, 0, 0, 20)
            };
            var cancelTap = new TapGestureRecognizer();
            cancelTap.Tapped += CancelTap_Tapped;
            lblCancel.GestureRecognizers.Add(cancelTap);
            actionsStack.Children.Add(lblCancel);
            stackMain.Children.Add(actionsStack);

            var rootStack = new StackLayout { Padding = new Thickness(20, 0, 20, 0) };
            rootStack.Children.Add(headerStack);
            rootStack.Children.Add(stackNoInternet);
            rootStack.Children.Add(stackMain);

            var sheet = new Xamarin.Forms.PancakeView.PancakeView
            {
                CornerRadius = new CornerRadius(40, 40, 0, 0),
                HeightRequest = 80,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["BackgroundGrayVelnobex"],
                Content = rootStack
            };

            Content = sheet;
        }
    }
}
