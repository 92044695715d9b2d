/*
 * Builds in code a popup form for adding a card, with masked number, expiry and CVV entries and an
 * icon chosen from the card number. The constructor builds the controls first, then prefills the
 * name and creates the card model; back presses and outside taps pop the popup.
 */
using LeoJHarris.FormsPlugin.Abstractions;
using Lottie.Forms;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Velnobex.Models;
using Velnobex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinFastEntrySample.FastEntry;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddNewCard : Rg.Plugins.Popup.Pages.PopupPage
    {
        StackLayout stackNoInternet;
        bool noIntenet = false;

        private AddNewCard addCard;
        private Label lblTitle;
        private Button btnTryConnection;
        private StackLayout stackMain;
        private EnhancedEntry entryName;
        private EnhancedEntry entryCard;
        private AnimationView anim2;
        private Image ImgCard;
        private EnhancedEntry entryDate;
        private EnhancedEntry entryCvv;
        private RadioButton checkMetodo;
        private Button btnSave;
        private Label lblCancel;

        private AddCardModel meoModel;

        private CardisaModel cardisaModel;

        private bool throttle = false;
        public AddNewCard()
        {
            // Creates entryName and every other control, so it must run before the next line
            // touches entryName.
            InitializeComponent();
            entryName.Text = Settings.LastNameCard;
            meoModel = new AddCardModel(RemoveSlashAsync());
        }

        private static object FromResources(string key)
        {
            // Throws if the key is missing from the application resources.
            return Application.Current.Resources[key];
        }

        private void InitializeComponent()
        {
            addCard = this;
            bool hasShadow = Device.RuntimePlatform == Device.Android;

            var cardConverter = new Velnobex.Helpers.CardNumberToImageConverter
            {
                AmericanExpress = ImageSource.FromFile("americanE.png"),
                Visa = ImageSource.FromFile("visa.png"),
                MasterCard = ImageSource.FromFile("mastercard.png"),
                NotRecognized = ImageSource.FromFile("pagar.png"),
                VisibleScanner = false
            };
            Resources = new ResourceDictionary
            {
                { "CardConverter", cardConverter }
            };
            Padding = new Thickness(0, 60, 0, 0);

            var pancake = new Xamarin.Forms.PancakeView.PancakeView
            {
                CornerRadius = new CornerRadius(40, 40, 0, 0),
                HeightRequest = 80,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)FromResources("BackgroundGrayVelnobex")
            };

            var content = new StackLayout
            {
                Padding = new Thickness(20, 0, 20, 0)
            };
            var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            swipe.Swiped += SwipeGestureRecognizer_Swiped;
            content.GestureRecognizers.Add(swipe);

            content.Children.Add(new BoxView
            {
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = (Color)FromResources("SkyBlueVelnobex"),
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 3,
                WidthRequest = 150,
                Margin = new Thickness(0, 10, 0, 0)
            });

            var backButton = new ImageButton
            {
                Source = ImageSource.FromFile("ic_left"),
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };
            backButton.Clicked += CancelTap_Tapped;
            content.Children.Add(backButton);

            lblTitle = new Label
            {
                Text = "Agregar nueva tarjeta",
                Style = (Style)FromResources("Label-Palanquin-Bold"),
                TextColor = (Color)FromResources("NavyBlueVelnobex"),
                FontSize = 24,
                HorizontalTextAlignment = TextAlignment.Center
            };
            content.Children.Add(lblTitle);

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
                BackgroundColor = (Color)FromResources("BackgroundGrayVelnobex"),
                BorderColor = Color.Black,
                BorderWidth = 2,
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                CornerRadius = 15,
                Padding = new Thickness(1)
            };
            Grid.SetRow(btnTryConnection, 0);
            btnTryConnection.Clicked += btnTryConnection_Clicked;
            noInternetGrid.Children.Add(btnTryConnection);
            stackNoInternet.Children.Add(noInternetGrid);
            content.Children.Add(stackNoInternet);

            stackMain = new StackLayout { IsVisible = true };

            var scroll = new ScrollView { VerticalScrollBarVisibility = ScrollBarVisibility.Always };
            var scrollContent = new StackLayout { Padding = new Thickness(1, 0, 1, 0) };

            scrollContent.Children.Add(new Label
            {
                Text = "Tarjetas de crédito o débito",
                Style = (Style)FromResources("Label-Palanquin-Regular"),
                FontSize = 16,
                TextColor = Color.Black
            });

            var brands = new StackLayout { Orientation = StackOrientation.Horizontal };
            brands.Children.Add(new Image { Source = ImageSource.FromFile("visa"), WidthRequest = 25, HeightRequest = 25 });
            brands.Children.Add(new Image { Source = ImageSource.FromFile("mastercard"), WidthRequest = 25, HeightRequest = 25 });
            brands.Children.Add(new Image { Source = ImageSource.FromFile("americanE"), WidthRequest = 25, HeightRequest = 25 });
            brands.Children.Add(new Image { Source = ImageSource.FromFile("carnet"), WidthRequest = 25, HeightRequest = 25 });
            scrollContent.Children.Add(brands);

            var form = new StackLayout
            {
                Spacing = 20,
                Margin = new Thickness(0, 20, 0, 0)
            };

            // Name
            var nameFrame = new Frame
            {
                BorderColor = (Color)FromResources("GrayVelnobex"),
                Padding = new Thickness(20, 1, 20, -10),
                HeightRequest = 58,
                CornerRadius = 1,
                HasShadow = hasShadow
            };
            var nameStack = new StackLayout { Spacing = 1 };
            nameStack.Children.Add(new Label
            {
                Text = "Nombre",
                Style = (Style)FromResources("Label-Palanquin-Regular"),
                Margin = new Thickness(0, 0, 0, -3),
                FontSize = 11,
                TextColor = (Color)FromResources("GrayOxfordVelnobex")
            });
            entryName = new EnhancedEntry
            {
                ReturnType = ReturnType.Next,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 35,
                TopBottomPadding = -1,
                Placeholder = "Como aparece en la tarjeta",
                FontSize = 14,
                Margin = new Thickness(0, 4, 0, 0)
            };
            entryName.SetBinding(Entry.TextProperty, "NameClient");
            nameStack.Children.Add(entryName);
            nameFrame.Content = nameStack;
            form.Children.Add(nameFrame);

            // Card number
            var cardRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var cardFrame = new Frame
            {
                BorderColor = (Color)FromResources("GrayVelnobex"),
                Padding = new Thickness(20, 1, 20, -10),
                HeightRequest = 58,
                CornerRadius = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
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
                Style = (Style)FromResources("Label-Palanquin-Regular"),
                Margin = new Thickness(0, 0, 0, -3),
                FontSize = 11,
                TextColor = (Color)FromResources("GrayOxfordVelnobex")
            });
            var cardInput = new StackLayout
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
            entryCard.SetBinding(Entry.TextProperty, "CardNumber", BindingMode.TwoWay);
            entryCard.Behaviors.Add(new XamarinFastEntryBehaviour { Mask = "#### #### #### ####" });
            cardInput.Children.Add(entryCard);

            var scanStack = new StackLayout();
            scanStack.SetBinding(XamEffects.Commands.TapProperty, new Binding("ScanCardCommand", source: this));
            anim2 = new AnimationView
            {
                Animation = "camera.json",
                HeightRequest = 55,
                WidthRequest = 55,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsVisible = true,
                Margin = new Thickness(0, -20, 0, 0),
                Loop = true,
                Speed = 1,
                AutoPlay = true
            };
            scanStack.Children.Add(anim2);
            cardInput.Children.Add(scanStack);

            ImgCard = new Image
            {
                Margin = new Thickness(0, -20, 0, 0),
                IsVisible = false,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                WidthRequest = 30,
                HeightRequest = 30
            };
            ImgCard.SetBinding(Image.SourceProperty, "CardNumber", converter: cardConverter);
            cardInput.Children.Add(ImgCard);

            cardStack.Children.Add(cardInput);
            cardFrame.Content = cardStack;
            cardRow.Children.Add(cardFrame);
            form.Children.Add(cardRow);

            // Expiration date
            var dateFrame = new Frame
            {
                BorderColor = (Color)FromResources("GrayVelnobex"),
                Padding = new Thickness(20, 1, 20, -10),
                CornerRadius = 1,
                HeightRequest = 58,
                HasShadow = hasShadow
            };
            var dateStack = new StackLayout { Spacing = 1 };
            dateStack.Children.Add(new Label
            {
                Text = "Fecha de expiración",
                Style = (Style)FromResources("Label-Palanquin-Regular"),
                Margin = new Thickness(0, 0, 0, -3),
                FontSize = 11,
                TextColor = (Color)FromResources("GrayOxfordVelnobex")
            });
            entryDate = new EnhancedEntry
            {
                HeightRequest = 35,
                Placeholder = "Ej. 08/20",
                FontSize = 12,
                ReturnType = ReturnType.Next,
                Keyboard = Keyboard.Numeric
            };
            entryDate.SetBinding(Entry.TextProperty, "Expiration");
            entryDate.Completed += entryDate_Completed;
            entryDate.Behaviors.Add(new XamarinFastEntryBehaviour { Mask = "##/##" });
            dateStack.Children.Add(entryDate);
            dateFrame.Content = dateStack;
            form.Children.Add(dateFrame);

            // CVV
            var cvvFrame = new Frame
            {
                BorderColor = (Color)FromResources("GrayVelnobex"),
                Padding = new Thickness(20, 1, 20, -10),
                HeightRequest = 58,
                WidthRequest = 40,
                CornerRadius = 1,
                HasShadow = hasShadow
            };
            var cvvStack = new StackLayout { Spacing = 1 };
            cvvStack.Children.Add(new Label
            {
                Text = "CVV",
                Style = (Style)FromResources("Label-Palanquin-Regular"),
                Margin = new Thickness(0, 0, 0, -3),
                FontSize = 11,
                TextColor = (Color)FromResources("GrayOxfordVelnobex")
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
            entryCvv.SetBinding(Entry.TextProperty, "Cvc");
            entryCvv.Behaviors.Add(new XamarinFastEntryBehaviour { Mask = "####" });
            cvvStack.Children.Add(entryCvv);
            cvvFrame.Content = cvvStack;
            form.Children.Add(cvvFrame);

            // Payment method
            var methodRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            checkMetodo = new RadioButton
            {
                BackgroundColor = Color.Transparent,
                TextColor = (Color)FromResources("SkyBlueVelnobex"),
                GroupName = "MetodoPago"
            };
            methodRow.Children.Add(checkMetodo);
            methodRow.Children.Add(new Label
            {
                Text = "Elegir como método de pago",
                Style = (Style)FromResources("Label-Palanquin-Regular"),
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)FromResources("SkyBlueVelnobex")
            });
            form.Children.Add(methodRow);

            scrollContent.Children.Add(form);
            scroll.Content = scrollContent;
            stackMain.Children.Add(scroll);

            var buttons = new StackLayout { VerticalOptions = LayoutOptions.EndAndExpand };
            btnSave = new Button
            {
                Text = "Agregar tarjeta",
                WidthRequest = 158,
                Style = (Style)FromResources("Button-Palanquin-Bold"),
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 20,
                BackgroundColor = (Color)FromResources("GreenVelnobex"),
                TextColor = Color.White,
                HeightRequest = 36,
                Padding = new Thickness(-1)
            };
            btnSave.Clicked += Save_Clicked;
            buttons.Children.Add(btnSave);

            lblCancel = new Label
            {
                Text = "Cancelar",
                TextColor = (Color)FromResources("GrayOxfordVelnobex"),
                FontSize = 13,
                Style = (Style)FromResources("Label-Palanquin-Regular"),
                HorizontalOptions = LayoutOptions.Center,
                TextDecorations = TextDecorations.Underline,
                Margin = new Thickness(0, 0, 0, 20)
            };
            var cancelTap = new TapGestureRecognizer();
            cancelTap.Tapped += CancelTap_Tapped;
            lblCancel.GestureRecognizers.Add(cancelTap);
            buttons.Children.Add(lblCancel);

            stackMain.Children.Add(buttons);
            content.Children.Add(stackMain);

            pancake.Content = content;
            Content = pancake;
        }


        protected override bool OnBackButtonPressed()
        {
            GoBackToPreviousPage();
            // True marks the back press as handled.
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            GoBackToPreviousPage();
            // False stops the plugin from also closing the popup itself, since the pop above
            // already does.
            return false;
        }


        private async void GoBackToPreviousPage()
        {
            await PopupNavigation.Instance.PopAsync(true);
        }





        private async void BtnReintenar_Clicked(object sender, EventArgs e)
        {
            await SaveCard();
        }


    }
}
