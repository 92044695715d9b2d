/*
 * Builds the account-creation screen in code: a scroll view holding a title, social sign-in tiles,
 * an email form, a terms notice and the create and cancel actions. InitializeComponent wires taps
 * and clicks to the page's handlers and keeps the entries, radio button and button in fields.
 * Small static helpers frame each entry and load SVGs and application resources.
 */
namespace Velnobex.Views {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System.Runtime.CompilerServices;

    ///<summary>
     ///Página de inicio de sesión, opción crear cuenta
    ///</summary>
    public partial class CreateAccountPage : ContentPage {
        private CreateAccountPage @this;
        private Frame frmApple;
        private global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry entryCorreo;
        private global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry entryNombre;
        private global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry entryApellidos;
        private global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry entrycontraseña;
        private global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry entryNumeroTelefono;
        private global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry entryReferenceCode;
        private RadioButton rbAvisos;
        private Button btnCreateAccount;

        /// <summary>
        /// Must run before any field is read, since it creates every control the fields point to.
        /// </summary>
        private void InitializeComponent() {
            this.@this = this;
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = GetResource<Color>("GreySkyVelnobex");
            BindingContext = new Velnobex.ViewModels.LoginFacebookVM();

            Color skyBlue = GetResource<Color>("SkyBlueVelnobex");
            Color green = GetResource<Color>("GreenVelnobex");
            double entryCaptionSize = Device.GetNamedSize(NamedSize.Caption, typeof(Entry));

            var mainLayout = new StackLayout {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0d, -10d, 0d, 0d),
                Spacing = 20d
            };

            mainLayout.Children.Add(new Label {
                Text = "Crear cuenta",
                FontSize = 24d,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = GetResource<Color>("NavyBlueVelnobex"),
                Style = GetResource<Style>("Label-Palanquin-Bold")
            });

            var socialLayout = new StackLayout {
                Margin = new Thickness(0d, 15d),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Spacing = 25d
            };
            Grid.SetRow(socialLayout, 5);
            Grid.SetColumn(socialLayout, 0);
            Grid.SetColumnSpan(socialLayout, 2);
            socialLayout.SetValue(global::XamEffects.TouchEffect.ColorProperty, Color.WhiteSmoke);

            frmApple = CreateLoginFrame("AppleLoginCommand", "resource://Velnobex.Svg.apple.svg");
            frmApple.IsVisible = false;
            socialLayout.Children.Add(frmApple);

            Frame facebookFrame = CreateLoginFrame("FacebookLoginCommand", "resource://Velnobex.Svg.Facebook_azul.svg");
            facebookFrame.WidthRequest = 60d;
            facebookFrame.HeightRequest = 60d;
            socialLayout.Children.Add(facebookFrame);

            Frame googleFrame = CreateLoginFrame("GoogleLoginCommand", "resource://Velnobex.Svg.Google_naranja.svg");
            googleFrame.WidthRequest = 60d;
            googleFrame.HeightRequest = 60d;
            socialLayout.Children.Add(googleFrame);

            mainLayout.Children.Add(socialLayout);

            mainLayout.Children.Add(new Label {
                Text = "o crea tu cuenta con un correo",
                Margin = new Thickness(0d, -15d, 0d, 0d),
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = skyBlue,
                Style = GetResource<Style>("Label-Palanquin-Bold")
            });

            var formLayout = new StackLayout {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(30d, 0d, 30d, 0d),
                Spacing = 20d
            };

            entryCorreo = new global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "Correo",
                CornerRadius = 30,
                MaxLength = 50,
                FontSize = entryCaptionSize,
                Keyboard = Keyboard.Email,
                Style = GetResource<Style>("Entry-Palanquin-Regular")
            };
            formLayout.Children.Add(CreateEntryFrame(entryCorreo, new Thickness(10d, 5d, 10d, 5d), skyBlue));

            entryNombre = new global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "Nombre completo",
                CornerRadius = 30,
                MaxLength = 50,
                FontSize = entryCaptionSize,
                Style = GetResource<Style>("Entry-Palanquin-Regular")
            };
            formLayout.Children.Add(CreateEntryFrame(entryNombre, new Thickness(10d, 5d, 10d, 5d), skyBlue));

            entryApellidos = new global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "Apellidos",
                CornerRadius = 30,
                MaxLength = 50,
                FontSize = entryCaptionSize,
                Style = GetResource<Style>("Entry-Palanquin-Regular")
            };
            Frame lastNameFrame = CreateEntryFrame(entryApellidos, new Thickness(10d, 5d, 10d, 5d), skyBlue);
            lastNameFrame.IsVisible = false;
            formLayout.Children.Add(lastNameFrame);

            var passwordLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10d, 5d, 10d, 5d)
            };
            entrycontraseña = new global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "Contraseña",
                CornerRadius = 30,
                IsPassword = true,
                FontSize = entryCaptionSize,
                Style = GetResource<Style>("Entry-Palanquin-Regular")
            };
            passwordLayout.Children.Add(entrycontraseña);
            var showPasswordImage = new Image {
                Source = "ic_visible_pass",
                WidthRequest = 25d,
                HeightRequest = 25d
            };
            var showPasswordTap = new TapGestureRecognizer();
            showPasswordTap.Tapped += Password_Tapped;
            showPasswordImage.GestureRecognizers.Add(showPasswordTap);
            passwordLayout.Children.Add(showPasswordImage);
            formLayout.Children.Add(CreateEntryFrame(passwordLayout, new Thickness(0d), skyBlue));

            entryNumeroTelefono = new global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "Número telefónico",
                CornerRadius = 30,
                MaxLength = 10,
                FontSize = entryCaptionSize,
                Keyboard = Keyboard.Telephone,
                Style = GetResource<Style>("Entry-Palanquin-Regular")
            };
            formLayout.Children.Add(CreateEntryFrame(entryNumeroTelefono, new Thickness(10d, 5d, 10d, 5d), skyBlue));

            var referenceLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10d, 5d, 10d, 5d)
            };
            entryReferenceCode = new global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "Escribe tu código de referencia",
                CornerRadius = 30,
                Keyboard = Keyboard.Numeric,
                MaxLength = 7,
                FontSize = entryCaptionSize,
                Style = GetResource<Style>("Entry-Palanquin-Regular")
            };
            referenceLayout.Children.Add(entryReferenceCode);
            var qrImage = new global::FFImageLoading.Svg.Forms.SvgCachedImage {
                HeightRequest = 20d,
                WidthRequest = 20d,
                Source = SvgResource("resource://Velnobex.Svg.qrGreen.svg")
            };
            var qrTap = new TapGestureRecognizer();
            qrTap.Tapped += ReaderQR_Tapped;
            qrImage.GestureRecognizers.Add(qrTap);
            referenceLayout.Children.Add(qrImage);
            Frame referenceFrame = CreateEntryFrame(referenceLayout, new Thickness(0d), skyBlue);
            referenceFrame.IsVisible = true;
            formLayout.Children.Add(referenceFrame);

            formLayout.Children.Add(new Label {
                Text = "(Si aplica)",
                Margin = new Thickness(0d, -20d, 0d, 0d),
                IsVisible = true,
                TextColor = skyBlue,
                FontSize = 13d,
                Style = GetResource<Style>("Label-Palanquin-Regular"),
                HorizontalOptions = LayoutOptions.EndAndExpand
            });

            var termsLayout = new StackLayout {
                Margin = new Thickness(0d, -15d, 0d, 0d),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            rbAvisos = new RadioButton {
                HeightRequest = 20d,
                WidthRequest = 20d,
                TextColor = green
            };
            termsLayout.Children.Add(rbAvisos);

            var privacySpan = new Span {
                Text = " Aviso de privacidad",
                TextColor = green,
                FontSize = 10d,
                FontAttributes = FontAttributes.Bold
            };
            var privacyTap = new TapGestureRecognizer();
            privacyTap.Tapped += TapGestureRecognizer_Tapped_Privacidad;
            privacySpan.GestureRecognizers.Add(privacyTap);

            var termsSpan = new Span {
                Text = " Términos y Condiciones",
                TextColor = green,
                FontSize = 10d,
                FontAttributes = FontAttributes.Bold
            };
            var termsTap = new TapGestureRecognizer();
            termsTap.Tapped += TapGestureRecognizer_Tapped_Terminos;
            termsSpan.GestureRecognizers.Add(termsTap);

            var termsLabel = new Label {
                Margin = new Thickness(10d, 0d, 0d, 0d),
                Style = GetResource<Style>("Label-Palanquin-Regular"),
                FontSize = 11d,
                FormattedText = new FormattedString {
                    Spans = {
                        new Span { Text = "Acepto el", TextColor = skyBlue, FontSize = 10d },
                        privacySpan,
                        new Span { Text = " y", TextColor = skyBlue, FontSize = 10d },
                        termsSpan,
                        new Span { Text = " de esta aplicación.", TextColor = skyBlue, FontSize = 10d }
                    }
                }
            };
            termsLayout.Children.Add(termsLabel);
            formLayout.Children.Add(termsLayout);

            mainLayout.Children.Add(formLayout);

            var bottomLayout = new StackLayout();
            if (Device.RuntimePlatform == Device.iOS) {
                bottomLayout.Margin = new Thickness(0d, 5d, 0d, 0d);
            }
            else if (Device.RuntimePlatform == Device.Android) {
                bottomLayout.Margin = new Thickness(0d, 10d, 0d, 0d);
            }

            btnCreateAccount = new Button {
                Text = "Crear cuenta",
                CornerRadius = 30,
                Style = GetResource<Style>("Short-Button-Velnobex")
            };
            btnCreateAccount.Clicked += CreateAccont_Clicked;
            bottomLayout.Children.Add(btnCreateAccount);

            var cancelLabel = new Label {
                Text = "Cancelar",
                FontSize = 13d,
                HorizontalTextAlignment = TextAlignment.Center,
                TextDecorations = TextDecorations.Underline,
                Style = GetResource<Style>("Label-Palanquin-Regular")
            };
            var cancelTap = new TapGestureRecognizer();
            cancelTap.Tapped += Cancel_Tapped;
            cancelLabel.GestureRecognizers.Add(cancelTap);
            bottomLayout.Children.Add(cancelLabel);

            mainLayout.Children.Add(bottomLayout);

            Content = new ScrollView {
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                Content = mainLayout
            };
        }

        private Frame CreateLoginFrame(string commandPath, string svgResource) {
            var frame = new Frame {
                Padding = new Thickness(0d),
                CornerRadius = 8,
                HasShadow = false,
                Content = new global::FFImageLoading.Svg.Forms.SvgCachedImage {
                    HeightRequest = 60d,
                    WidthRequest = 60d,
                    Source = SvgResource(svgResource)
                }
            };
            // The binding source is the page itself, so commandPath must name a property of this
            // page, not of BindingContext.
            frame.SetBinding(global::XamEffects.Commands.TapProperty, new Binding(commandPath, source: this));
            return frame;
        }

        private static Frame CreateEntryFrame(View content, Thickness padding, Color borderColor) {
            return new Frame {
                Padding = padding,
                BorderColor = borderColor,
                HasShadow = false,
                CornerRadius = 10,
                Content = content
            };
        }

        private static ImageSource SvgResource(string path) {
            // Relies on FFImageLoading's converter to turn a resource path string into an image
            // source.
            return (ImageSource)new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(path);
        }

        private static T GetResource<T>(string key) {
            // The cast throws if the stored value is not a T.
            return (T)Application.Current.Resources[key];
        }
    }
}
