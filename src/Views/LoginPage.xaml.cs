/*
 * Builds the login screen in code, wiring focus, tap and click handlers, and binding social-login
 * and create-account taps to commands on this page.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using LeoJHarris.FormsPlugin.Abstractions;
using XamEffects;
using Xamarin.Forms;

namespace Velnobex.Views
{
    public partial class LoginPage : ContentPage
    {
        private LoginPage @this;
        private SvgCachedImage logo;
        private EnhancedEntry entryUsuario;
        private EnhancedEntry entrycontraseña;
        private Button btnlogin;
        private Frame frmApple;
        private Label lblVersion;

        /// <summary>
        /// Button corner radius is 25 on iOS, 30 on Android and 0 elsewhere; the social sign-in row
        /// starts hidden.
        /// </summary>
        private void InitializeComponent()
        {
            T Resource<T>(string key) => (T)Application.Current.Resources[key];

            var imageSourceConverter = new FFImageLoading.Forms.ImageSourceConverter();
            double labelCaption = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
            double entryCaption = Device.GetNamedSize(NamedSize.Caption, typeof(Entry));
            int buttonCornerRadius = Device.RuntimePlatform == Device.iOS ? 25
                : Device.RuntimePlatform == Device.Android ? 30 : 0;

            this.@this = this;
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Resource<Color>("GreySkyVelnobex");

            var content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };
            Content = content;

            var guestButton = new Button
            {
                Text = "Ingresar como invitado",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(5),
                TextTransform = TextTransform.None,
                WidthRequest = 140,
                FontSize = 10,
                Style = Resource<Style>("Button-Palanquin-Bold"),
                TextColor = Resource<Color>("SkyBlueVelnobex"),
                Margin = new Thickness(20, 20, 20, 5),
                BackgroundColor = Resource<Color>("GreySkyVelnobex"),
                BorderWidth = 1,
                BorderColor = Resource<Color>("SkyBlueVelnobex"),
                CornerRadius = buttonCornerRadius,
                IsVisible = Device.RuntimePlatform == Device.iOS
            };
            guestButton.Clicked += Button_Clicked_1;
            content.Children.Add(guestButton);

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            logo = new SvgCachedImage
            {
                HeightRequest = 180,
                WidthRequest = 180,
                Source = (ImageSource)imageSourceConverter.ConvertFromInvariantString("LOGO_LOGIN"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, -30, 0, 0) : new Thickness(0)
            };
            Grid.SetRow(logo, 0);
            Grid.SetColumn(logo, 0);
            Grid.SetColumnSpan(logo, 2);
            grid.Children.Add(logo);

            var sloganLabel = new Label
            {
                LineHeight = 1,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "La mejor experiencia de compra desde tu celular.",
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 22,
                Margin = new Thickness(30, -30, 30, 0),
                Style = Resource<Style>("Label-Palanquin-Bold"),
                TextColor = Color.Black
            };
            Grid.SetRow(sloganLabel, 1);
            Grid.SetColumnSpan(sloganLabel, 2);
            grid.Children.Add(sloganLabel);

            var formStack = new StackLayout
            {
                Spacing = 5,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(30, 0, 30, 0)
            };
            Grid.SetRow(formStack, 2);
            Grid.SetColumnSpan(formStack, 2);

            var userFrame = new Frame
            {
                Padding = new Thickness(10, 5, 10, 5),
                Margin = new Thickness(0),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Resource<Color>("SkyBlueVelnobex"),
                HasShadow = false,
                CornerRadius = 10
            };
            entryUsuario = new EnhancedEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "Correo",
                CornerRadius = 30,
                FontSize = entryCaption,
                Keyboard = Keyboard.Email,
                Style = Resource<Style>("Entry-Palanquin-Regular")
            };
            entryUsuario.Focused += entryUsuario_Focused;
            entryUsuario.Unfocused += entryUsuario_Unfocused;
            userFrame.Content = entryUsuario;
            formStack.Children.Add(userFrame);

            var passwordFrame = new Frame
            {
                Padding = new Thickness(0),
                HeightRequest = 47,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Resource<Color>("SkyBlueVelnobex"),
                HasShadow = false,
                CornerRadius = 10
            };
            var passwordStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 5, 10, 5)
            };
            entrycontraseña = new EnhancedEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "Contraseña",
                CornerRadius = 30,
                IsPassword = true,
                FontSize = entryCaption,
                Style = Resource<Style>("Entry-Palanquin-Regular")
            };
            entrycontraseña.Focused += entrycontraseña_Focused;
            entrycontraseña.Unfocused += entrycontraseña_Unfocused;
            passwordStack.Children.Add(entrycontraseña);

            var showPasswordImage = new Image
            {
                Source = "ic_visible_pass",
                WidthRequest = 25,
                HeightRequest = 25
            };
            var showPasswordTap = new TapGestureRecognizer();
            showPasswordTap.Tapped += Password_Tapped;
            showPasswordImage.GestureRecognizers.Add(showPasswordTap);
            passwordStack.Children.Add(showPasswordImage);
            passwordFrame.Content = passwordStack;
            formStack.Children.Add(passwordFrame);

            var recoverStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End
            };
            var forgotLabel = new Label
            {
                Text = "¿Olvidaste la contraseña?",
                FontSize = labelCaption,
                TextColor = Resource<Color>("SkyBlueVelnobex"),
                Style = Resource<Style>("Label-Palanquin-Regular")
            };
            recoverStack.Children.Add(forgotLabel);

            var recoverLabel = new Label
            {
                Text = "Recuperar",
                FontSize = labelCaption
            };
            recoverLabel.SetDynamicResource(Label.TextColorProperty, "GreenVelnobex");
            recoverLabel.Style = Resource<Style>("Label-Palanquin-Bold");
            var recoverTap = new TapGestureRecognizer();
            recoverTap.Tapped += GetPassword_Tapped;
            recoverLabel.GestureRecognizers.Add(recoverTap);
            recoverStack.Children.Add(recoverLabel);
            formStack.Children.Add(recoverStack);
            grid.Children.Add(formStack);

            var loginScroll = new ScrollView();
            Grid.SetRow(loginScroll, 3);
            Grid.SetColumnSpan(loginScroll, 2);
            var loginStack = new StackLayout { Spacing = 8 };
            btnlogin = new Button
            {
                Text = "Iniciar Sesión",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Style = Resource<Style>("Short-Button-Velnobex")
            };
            btnlogin.Clicked += Login_Clicked;
            btnlogin.CornerRadius = buttonCornerRadius;
            loginStack.Children.Add(btnlogin);
            loginScroll.Content = loginStack;
            grid.Children.Add(loginScroll);

            var socialLabel = new Label
            {
                IsVisible = false,
                Text = "o inicia sesión con:",
                FontSize = labelCaption,
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, -10),
                TextColor = Resource<Color>("SkyBlueVelnobex"),
                Style = Resource<Style>("Label-Palanquin-Bold")
            };
            Grid.SetRow(socialLabel, 4);
            Grid.SetColumnSpan(socialLabel, 2);
            grid.Children.Add(socialLabel);

            var socialStack = new StackLayout
            {
                IsVisible = false,
                Margin = new Thickness(0, 15),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Spacing = 25
            };
            Grid.SetRow(socialStack, 5);
            Grid.SetColumn(socialStack, 0);
            Grid.SetColumnSpan(socialStack, 2);
            TouchEffect.SetColor(socialStack, Color.WhiteSmoke);

            frmApple = new Frame
            {
                IsVisible = false,
                CornerRadius = 8,
                Padding = new Thickness(0),
                HasShadow = false
            };
            frmApple.SetBinding(Commands.TapProperty, new Binding("AppleLoginCommand", source: this));
            frmApple.Content = new SvgCachedImage
            {
                HeightRequest = 60,
                WidthRequest = 60,
                Source = (ImageSource)imageSourceConverter.ConvertFromInvariantString("resource://Velnobex.Svg.apple.svg")
            };
            socialStack.Children.Add(frmApple);

            var facebookFrame = new Frame
            {
                Padding = new Thickness(0),
                CornerRadius = 8,
                WidthRequest = 60,
                HeightRequest = 60,
                HasShadow = false
            };
            facebookFrame.SetBinding(Commands.TapProperty, new Binding("FacebookLoginCommand", source: this));
            facebookFrame.Content = new SvgCachedImage
            {
                HeightRequest = 60,
                WidthRequest = 60,
                Source = (ImageSource)imageSourceConverter.ConvertFromInvariantString("resource://Velnobex.Svg.Facebook_azul.svg")
            };
            socialStack.Children.Add(facebookFrame);

            var googleFrame = new Frame
            {
                Padding = new Thickness(0),
                CornerRadius = 8,
                WidthRequest = 60,
                HeightRequest = 60,
                HasShadow = false
            };
            googleFrame.SetBinding(Commands.TapProperty, new Binding("GoogleLoginCommand", source: this));
            googleFrame.Content = new SvgCachedImage
            {
                HeightRequest = 60,
                WidthRequest = 60,
                Source = (ImageSource)imageSourceConverter.ConvertFromInvariantString("resource://Velnobex.Svg.Google_naranja.svg")
            };
            socialStack.Children.Add(googleFrame);
            grid.Children.Add(socialStack);

            var registerStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Spacing = -5,
                Padding = new Thickness(0, 10, 0, 0)
            };
            Grid.SetRow(registerStack, 6);
            Grid.SetColumnSpan(registerStack, 2);

            var noAccountLabel = new Label
            {
                Text = "¿No tienes cuenta?",
                FontSize = labelCaption,
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0),
                TextColor = Resource<Color>("SkyBlueVelnobex"),
                Style = Resource<Style>("Label-Palanquin-Bold")
            };
            registerStack.Children.Add(noAccountLabel);

            var createAccountStack = new StackLayout();
            createAccountStack.SetBinding(Commands.TapProperty, new Binding("CreateAccountCommand", source: this));
            TouchEffect.SetColor(createAccountStack, Color.White);

            var createAccountLabel = new Label
            {
                Text = "Créala ahora",
                FontSize = labelCaption,
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0)
            };
            createAccountLabel.SetDynamicResource(Label.TextColorProperty, "GreenVelnobex");
            createAccountLabel.Style = Resource<Style>("Label-Palanquin-Bold");
            createAccountLabel.TextDecorations = TextDecorations.Underline;
            createAccountStack.Children.Add(createAccountLabel);
            registerStack.Children.Add(createAccountStack);
            grid.Children.Add(registerStack);

            content.Children.Add(grid);

            lblVersion = new Label
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Text = "Versión 1.0",
                Margin = new Thickness(0, 0, 0, 8),
                TextColor = Resource<Color>("SkyBlueVelnobex"),
                Style = Resource<Style>("Label-Palanquin-Bold"),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            content.Children.Add(lblVersion);

            base.Content = content;
        }
    }
}
