/*
 * Builds CreateAccountV2's sign-up form in code: email, name and password entries, a guest-code
 * row that starts hidden, privacy and terms links, and create and cancel actions. Named views are
 * registered in the page's name scope and stored in fields, with LoginFacebookVM as the binding
 * context.
 */
#pragma warning disable 1591

namespace Velnobex.Views {
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views/CreateAccountV2.xaml")]
    public partial class CreateAccountV2 : global::Xamarin.Forms.ContentPage {
        private global::Velnobex.Views.CreateAccountV2 @this;
        private global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry entryCorreo;
        private global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry entryNombre;
        private global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry entrycontraseña;
        private global::Xamarin.Forms.Button buttonCodeReference;
        private global::Xamarin.Forms.StackLayout stackCodeReference;
        private global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry entryReferenceCode;
        private global::Xamarin.Forms.RadioButton rbAvisos;
        private global::Xamarin.Forms.Button btnCreateAccount;

        private void InitializeComponent() {
            global::Xamarin.Forms.ResourceDictionary resources = global::Xamarin.Forms.Application.Current.Resources;
            global::Velnobex.ViewModels.LoginFacebookVM loginFacebookVM = new global::Velnobex.ViewModels.LoginFacebookVM();
            global::Xamarin.Forms.SwipeGestureRecognizer swipeGestureRecognizer = new global::Xamarin.Forms.SwipeGestureRecognizer();
            global::Xamarin.Forms.Label label = new global::Xamarin.Forms.Label();
            global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry enhancedEntry = new global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry();
            global::Xamarin.Forms.Frame frame = new global::Xamarin.Forms.Frame();
            global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry enhancedEntry1 = new global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry();
            global::Xamarin.Forms.Frame frame1 = new global::Xamarin.Forms.Frame();
            global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry enhancedEntry2 = new global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry();
            global::Xamarin.Forms.TapGestureRecognizer tapGestureRecognizer = new global::Xamarin.Forms.TapGestureRecognizer();
            global::Xamarin.Forms.Image image = new global::Xamarin.Forms.Image();
            global::Xamarin.Forms.StackLayout stackLayout = new global::Xamarin.Forms.StackLayout();
            global::Xamarin.Forms.Frame frame2 = new global::Xamarin.Forms.Frame();
            global::Xamarin.Forms.Button button = new global::Xamarin.Forms.Button();
            global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry enhancedEntry3 = new global::LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry();
            global::Xamarin.Forms.TapGestureRecognizer tapGestureRecognizer1 = new global::Xamarin.Forms.TapGestureRecognizer();
            global::FFImageLoading.Svg.Forms.SvgCachedImage svgCachedImage = new global::FFImageLoading.Svg.Forms.SvgCachedImage();
            global::Xamarin.Forms.StackLayout stackLayout1 = new global::Xamarin.Forms.StackLayout();
            global::Xamarin.Forms.Frame frame3 = new global::Xamarin.Forms.Frame();
            global::FFImageLoading.Svg.Forms.SvgCachedImage svgCachedImage1 = new global::FFImageLoading.Svg.Forms.SvgCachedImage();
            global::Xamarin.Forms.StackLayout stackLayout2 = new global::Xamarin.Forms.StackLayout();
            global::Xamarin.Forms.StackLayout stackLayout3 = new global::Xamarin.Forms.StackLayout();
            global::Xamarin.Forms.StackLayout stackLayout4 = new global::Xamarin.Forms.StackLayout();
            global::Xamarin.Forms.RadioButton radioButton = new global::Xamarin.Forms.RadioButton();
            global::Xamarin.Forms.Span span = new global::Xamarin.Forms.Span();
            global::Xamarin.Forms.TapGestureRecognizer tapGestureRecognizer2 = new global::Xamarin.Forms.TapGestureRecognizer();
            global::Xamarin.Forms.Span span1 = new global::Xamarin.Forms.Span();
            global::Xamarin.Forms.Span span2 = new global::Xamarin.Forms.Span();
            global::Xamarin.Forms.TapGestureRecognizer tapGestureRecognizer3 = new global::Xamarin.Forms.TapGestureRecognizer();
            global::Xamarin.Forms.Span span3 = new global::Xamarin.Forms.Span();
            global::Xamarin.Forms.Span span4 = new global::Xamarin.Forms.Span();
            global::Xamarin.Forms.FormattedString formattedString = new global::Xamarin.Forms.FormattedString();
            global::Xamarin.Forms.Label label1 = new global::Xamarin.Forms.Label();
            global::Xamarin.Forms.StackLayout stackLayout5 = new global::Xamarin.Forms.StackLayout();
            global::Xamarin.Forms.Button button1 = new global::Xamarin.Forms.Button();
            global::Xamarin.Forms.TapGestureRecognizer tapGestureRecognizer4 = new global::Xamarin.Forms.TapGestureRecognizer();
            global::Xamarin.Forms.Label label2 = new global::Xamarin.Forms.Label();
            global::Xamarin.Forms.StackLayout stackLayout6 = new global::Xamarin.Forms.StackLayout();
            global::Xamarin.Forms.StackLayout stackLayout7 = new global::Xamarin.Forms.StackLayout();
            global::Xamarin.Forms.ScrollView scrollView = new global::Xamarin.Forms.ScrollView();
            int platformCornerRadius = global::Xamarin.Forms.Device.RuntimePlatform == global::Xamarin.Forms.Device.iOS ? 23
                : global::Xamarin.Forms.Device.RuntimePlatform == global::Xamarin.Forms.Device.Android ? 30 : 0;

            global::Xamarin.Forms.Internals.INameScope nameScope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(this);
            if ((nameScope == null)) {
                nameScope = new global::Xamarin.Forms.Internals.NameScope();
            }
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("this", this);
            if ((this.StyleId == null)) {
                this.StyleId = "this";
            }
            nameScope.RegisterName("entryCorreo", enhancedEntry);
            if ((enhancedEntry.StyleId == null)) {
                enhancedEntry.StyleId = "entryCorreo";
            }
            nameScope.RegisterName("entryNombre", enhancedEntry1);
            if ((enhancedEntry1.StyleId == null)) {
                enhancedEntry1.StyleId = "entryNombre";
            }
            nameScope.RegisterName("entrycontraseña", enhancedEntry2);
            if ((enhancedEntry2.StyleId == null)) {
                enhancedEntry2.StyleId = "entrycontraseña";
            }
            nameScope.RegisterName("buttonCodeReference", button);
            if ((button.StyleId == null)) {
                button.StyleId = "buttonCodeReference";
            }
            nameScope.RegisterName("stackCodeReference", stackLayout3);
            if ((stackLayout3.StyleId == null)) {
                stackLayout3.StyleId = "stackCodeReference";
            }
            nameScope.RegisterName("entryReferenceCode", enhancedEntry3);
            if ((enhancedEntry3.StyleId == null)) {
                enhancedEntry3.StyleId = "entryReferenceCode";
            }
            nameScope.RegisterName("rbAvisos", radioButton);
            if ((radioButton.StyleId == null)) {
                radioButton.StyleId = "rbAvisos";
            }
            nameScope.RegisterName("btnCreateAccount", button1);
            if ((button1.StyleId == null)) {
                button1.StyleId = "btnCreateAccount";
            }
            this.@this = this;
            entryCorreo = enhancedEntry;
            entryNombre = enhancedEntry1;
            entrycontraseña = enhancedEntry2;
            buttonCodeReference = button;
            stackCodeReference = stackLayout3;
            entryReferenceCode = enhancedEntry3;
            rbAvisos = radioButton;
            btnCreateAccount = button1;

            this.SetValue(global::Xamarin.Forms.NavigationPage.HasNavigationBarProperty, false);
            this.BackgroundColor = (global::Xamarin.Forms.Color)resources["GreySkyVelnobex"];
            this.SetValue(global::Xamarin.Forms.BindableObject.BindingContextProperty, loginFacebookVM);
            scrollView.SetValue(global::Xamarin.Forms.ScrollView.VerticalScrollBarVisibilityProperty, global::Xamarin.Forms.ScrollBarVisibility.Always);
            swipeGestureRecognizer.Swiped += new global::System.EventHandler<global::Xamarin.Forms.SwipedEventArgs>(this.SwipeGestureRecognizer_Swiped);
            swipeGestureRecognizer.SetValue(global::Xamarin.Forms.SwipeGestureRecognizer.DirectionProperty, global::Xamarin.Forms.SwipeDirection.Right);
            scrollView.GestureRecognizers.Add(swipeGestureRecognizer);
            stackLayout7.SetValue(global::Xamarin.Forms.StackLayout.SpacingProperty, 10.0);
            stackLayout7.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);

            label.SetValue(global::Xamarin.Forms.Label.TextProperty, "Crear cuenta");
            label.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, 24.0);
            label.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.StartAndExpand);
            label.SetValue(global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.Center);
            label.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0, 0, 0, 60));
            label.TextColor = (global::Xamarin.Forms.Color)resources["NavyBlueVelnobex"];
            label.Style = (global::Xamarin.Forms.Style)resources["Label-Palanquin-Bold"];
            stackLayout7.Children.Add(label);

            stackLayout4.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
            stackLayout4.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(30, 0, 30, 0));
            stackLayout4.SetValue(global::Xamarin.Forms.StackLayout.SpacingProperty, 10.0);

            frame.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(10, 5, 10, 5));
            frame.BorderColor = (global::Xamarin.Forms.Color)resources["SkyBlueVelnobex"];
            frame.SetValue(global::Xamarin.Forms.Frame.HasShadowProperty, false);
            frame.SetValue(global::Xamarin.Forms.Frame.CornerRadiusProperty, 10f);
            enhancedEntry.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
            enhancedEntry.SetValue(global::Xamarin.Forms.Entry.PlaceholderProperty, "Correo electrónico");
            enhancedEntry.CornerRadius = 30;
            enhancedEntry.SetValue(global::Xamarin.Forms.InputView.MaxLengthProperty, 50);
            enhancedEntry.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 40.0);
            enhancedEntry.SetValue(global::Xamarin.Forms.Entry.FontSizeProperty, global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Caption, typeof(global::Xamarin.Forms.Entry)));
            enhancedEntry.SetValue(global::Xamarin.Forms.InputView.KeyboardProperty, global::Xamarin.Forms.Keyboard.Email);
            enhancedEntry.Style = (global::Xamarin.Forms.Style)resources["Entry-Palanquin-Regular"];
            frame.SetValue(global::Xamarin.Forms.ContentView.ContentProperty, enhancedEntry);
            stackLayout4.Children.Add(frame);

            frame1.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(10, 5, 10, 5));
            frame1.BorderColor = (global::Xamarin.Forms.Color)resources["SkyBlueVelnobex"];
            frame1.SetValue(global::Xamarin.Forms.Frame.HasShadowProperty, false);
            frame1.SetValue(global::Xamarin.Forms.Frame.CornerRadiusProperty, 10f);
            enhancedEntry1.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
            enhancedEntry1.SetValue(global::Xamarin.Forms.Entry.PlaceholderProperty, "Nombre completo");
            enhancedEntry1.CornerRadius = 38;
            enhancedEntry1.SetValue(global::Xamarin.Forms.InputView.MaxLengthProperty, 50);
            enhancedEntry1.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 40.0);
            enhancedEntry1.SetValue(global::Xamarin.Forms.Entry.FontSizeProperty, global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Caption, typeof(global::Xamarin.Forms.Entry)));
            enhancedEntry1.Style = (global::Xamarin.Forms.Style)resources["Entry-Palanquin-Regular"];
            frame1.SetValue(global::Xamarin.Forms.ContentView.ContentProperty, enhancedEntry1);
            stackLayout4.Children.Add(frame1);

            frame2.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(0, 0, 0, 0));
            frame2.BorderColor = (global::Xamarin.Forms.Color)resources["SkyBlueVelnobex"];
            frame2.SetValue(global::Xamarin.Forms.Frame.HasShadowProperty, false);
            frame2.SetValue(global::Xamarin.Forms.Frame.CornerRadiusProperty, 10f);
            stackLayout.SetValue(global::Xamarin.Forms.StackLayout.OrientationProperty, global::Xamarin.Forms.StackOrientation.Horizontal);
            stackLayout.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(10, 5, 10, 5));
            enhancedEntry2.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
            enhancedEntry2.SetValue(global::Xamarin.Forms.Entry.PlaceholderProperty, "Contraseña");
            enhancedEntry2.CornerRadius = 38;
            enhancedEntry2.SetValue(global::Xamarin.Forms.Entry.IsPasswordProperty, true);
            enhancedEntry2.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 40.0);
            enhancedEntry2.SetValue(global::Xamarin.Forms.Entry.FontSizeProperty, global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Caption, typeof(global::Xamarin.Forms.Entry)));
            enhancedEntry2.Style = (global::Xamarin.Forms.Style)resources["Entry-Palanquin-Regular"];
            stackLayout.Children.Add(enhancedEntry2);
            image.SetValue(global::Xamarin.Forms.Image.SourceProperty, global::Xamarin.Forms.ImageSource.FromFile("ic_visible_pass"));
            image.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 25.0);
            image.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 25.0);
            tapGestureRecognizer.Tapped += new global::System.EventHandler(this.Password_Tapped);
            image.GestureRecognizers.Add(tapGestureRecognizer);
            stackLayout.Children.Add(image);
            frame2.SetValue(global::Xamarin.Forms.ContentView.ContentProperty, stackLayout);
            stackLayout4.Children.Add(frame2);

            button.SetValue(global::Xamarin.Forms.Button.TextProperty, "Tengo un código de invitado");
            button.TextColor = (global::Xamarin.Forms.Color)resources["GreenVelnobex"];
            button.BackgroundColor = (global::Xamarin.Forms.Color)resources["GreySkyVelnobex"];
            button.BorderColor = (global::Xamarin.Forms.Color)resources["GreenVelnobex"];
            button.Style = (global::Xamarin.Forms.Style)resources["Button-Palanquin-Bold"];
            button.SetValue(global::Xamarin.Forms.Button.BorderWidthProperty, 1.0);
            button.SetValue(global::Xamarin.Forms.Button.PaddingProperty, new global::Xamarin.Forms.Thickness(20, 0, 20, 0));
            button.SetValue(global::Xamarin.Forms.Button.FontSizeProperty, 13.0);
            button.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 250.0);
            button.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0, 10, 0, 0));
            button.SetValue(global::Xamarin.Forms.Button.TextTransformProperty, global::Xamarin.Forms.TextTransform.None);
            button.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
            button.Clicked += new global::System.EventHandler(this.ShowInputCode_Clicked);
            button.SetValue(global::Xamarin.Forms.Button.CornerRadiusProperty, platformCornerRadius);
            stackLayout4.Children.Add(button);

            stackLayout3.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
            stackLayout3.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(30, 18, 0, 0));
            stackLayout3.SetValue(global::Xamarin.Forms.StackLayout.SpacingProperty, 15.0);
            stackLayout3.SetValue(global::Xamarin.Forms.StackLayout.OrientationProperty, global::Xamarin.Forms.StackOrientation.Horizontal);
            stackLayout3.SetValue(global::Xamarin.Forms.VisualElement.IsVisibleProperty, false);

            frame3.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(0, 0, 0, 0));
            frame3.BorderColor = (global::Xamarin.Forms.Color)resources["SkyBlueVelnobex"];
            frame3.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
            frame3.SetValue(global::Xamarin.Forms.Frame.HasShadowProperty, false);
            frame3.SetValue(global::Xamarin.Forms.Frame.CornerRadiusProperty, 10f);
            stackLayout1.SetValue(global::Xamarin.Forms.StackLayout.OrientationProperty, global::Xamarin.Forms.StackOrientation.Horizontal);
            stackLayout1.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(10, 5, 10, 5));
            stackLayout1.SetValue(global::Xamarin.Forms.StackLayout.SpacingProperty, 0.0);
            enhancedEntry3.SetValue(global::Xamarin.Forms.Entry.PlaceholderProperty, "Escribe tu código de invitado");
            enhancedEntry3.CornerRadius = 30;
            enhancedEntry3.SetValue(global::Xamarin.Forms.InputView.KeyboardProperty, global::Xamarin.Forms.Keyboard.Numeric);
            enhancedEntry3.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 35.0);
            enhancedEntry3.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 210.0);
            enhancedEntry3.SetValue(global::Xamarin.Forms.InputView.MaxLengthProperty, 7);
            enhancedEntry3.SetValue(global::Xamarin.Forms.Entry.FontSizeProperty, global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Caption, typeof(global::Xamarin.Forms.Entry)));
            enhancedEntry3.Style = (global::Xamarin.Forms.Style)resources["Entry-Palanquin-Regular"];
            stackLayout1.Children.Add(enhancedEntry3);
            svgCachedImage.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 15.0);
            svgCachedImage.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 15.0);
            svgCachedImage.SetValue(global::FFImageLoading.Forms.CachedImage.SourceProperty, new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Velnobex.Svg.qrGreen.svg"));
            tapGestureRecognizer1.Tapped += new global::System.EventHandler(this.ReaderQR_Tapped);
            svgCachedImage.GestureRecognizers.Add(tapGestureRecognizer1);
            stackLayout1.Children.Add(svgCachedImage);
            frame3.SetValue(global::Xamarin.Forms.ContentView.ContentProperty, stackLayout1);
            stackLayout3.Children.Add(frame3);

            stackLayout2.SetValue(global::XamEffects.TouchEffect.ColorProperty, global::Xamarin.Forms.Color.White);
            stackLayout2.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);
            stackLayout2.SetBinding(global::XamEffects.Commands.TapProperty, new global::Xamarin.Forms.Binding("OpenHelpCommand", source: this));
            svgCachedImage1.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
            svgCachedImage1.SetValue(global::FFImageLoading.Forms.CachedImage.SourceProperty, new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Velnobex.Svg.info.svg"));
            svgCachedImage1.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 20.0);
            svgCachedImage1.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 20.0);
            stackLayout2.Children.Add(svgCachedImage1);
            stackLayout3.Children.Add(stackLayout2);
            stackLayout4.Children.Add(stackLayout3);
            stackLayout7.Children.Add(stackLayout4);

            stackLayout5.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(30, 40, 30, 0));
            stackLayout5.SetValue(global::Xamarin.Forms.StackLayout.OrientationProperty, global::Xamarin.Forms.StackOrientation.Horizontal);
            stackLayout5.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
            radioButton.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 20.0);
            radioButton.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 20.0);
            radioButton.TextColor = (global::Xamarin.Forms.Color)resources["GreenVelnobex"];
            stackLayout5.Children.Add(radioButton);

            label1.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(10, 0, 0, 0));
            label1.Style = (global::Xamarin.Forms.Style)resources["Label-Palanquin-Regular"];
            label1.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, 11.0);
            span.SetValue(global::Xamarin.Forms.Span.TextProperty, "Acepto el");
            span.TextColor = (global::Xamarin.Forms.Color)resources["SkyBlueVelnobex"];
            span.SetValue(global::Xamarin.Forms.Span.FontSizeProperty, 10.0);
            formattedString.Spans.Add(span);
            span1.SetValue(global::Xamarin.Forms.Span.TextProperty, " Aviso de privacidad");
            span1.TextColor = (global::Xamarin.Forms.Color)resources["GreenVelnobex"];
            span1.SetValue(global::Xamarin.Forms.Span.FontSizeProperty, 10.0);
            span1.SetValue(global::Xamarin.Forms.Span.FontAttributesProperty, global::Xamarin.Forms.FontAttributes.Bold);
            tapGestureRecognizer2.Tapped += new global::System.EventHandler(this.TapGestureRecognizer_Tapped_Privacidad);
            span1.GestureRecognizers.Add(tapGestureRecognizer2);
            formattedString.Spans.Add(span1);
            span2.SetValue(global::Xamarin.Forms.Span.TextProperty, " y");
            span2.TextColor = (global::Xamarin.Forms.Color)resources["SkyBlueVelnobex"];
            span2.SetValue(global::Xamarin.Forms.Span.FontSizeProperty, 10.0);
            formattedString.Spans.Add(span2);
            span3.SetValue(global::Xamarin.Forms.Span.TextProperty, " Términos y Condiciones");
            span3.TextColor = (global::Xamarin.Forms.Color)resources["GreenVelnobex"];
            span3.SetValue(global::Xamarin.Forms.Span.FontSizeProperty, 10.0);
            span3.SetValue(global::Xamarin.Forms.Span.FontAttributesProperty, global::Xamarin.Forms.FontAttributes.Bold);
            tapGestureRecognizer3.Tapped += new global::System.EventHandler(this.TapGestureRecognizer_Tapped_Terminos);
            span3.GestureRecognizers.Add(tapGestureRecognizer3);
            formattedString.Spans.Add(span3);
            span4.SetValue(global::Xamarin.Forms.Span.TextProperty, " de esta aplicación.");
            span4.TextColor = (global::Xamarin.Forms.Color)resources["SkyBlueVelnobex"];
            span4.SetValue(global::Xamarin.Forms.Span.FontSizeProperty, 10.0);
            formattedString.Spans.Add(span4);
            label1.SetValue(global::Xamarin.Forms.Label.FormattedTextProperty, formattedString);
            stackLayout5.Children.Add(label1);
            stackLayout7.Children.Add(stackLayout5);

            stackLayout6.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
            stackLayout6.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(30, 30, 30, 0));
            button1.SetValue(global::Xamarin.Forms.Button.TextProperty, "Crear cuenta");
            button1.Style = (global::Xamarin.Forms.Style)resources["Short-Button-Velnobex"];
            button1.Clicked += new global::System.EventHandler(this.btnCreateAccount_Clicked);
            button1.SetValue(global::Xamarin.Forms.Button.CornerRadiusProperty, platformCornerRadius);
            stackLayout6.Children.Add(button1);
            label2.SetValue(global::Xamarin.Forms.Label.TextProperty, "Cancelar");
            label2.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, 13.0);
            label2.SetValue(global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.Center);
            label2.SetValue(global::Xamarin.Forms.Label.TextDecorationsProperty, global::Xamarin.Forms.TextDecorations.Underline);
            label2.Style = (global::Xamarin.Forms.Style)resources["Label-Palanquin-Regular"];
            tapGestureRecognizer4.Tapped += new global::System.EventHandler(this.Cancel_Tapped);
            label2.GestureRecognizers.Add(tapGestureRecognizer4);
            stackLayout6.Children.Add(label2);
            stackLayout7.Children.Add(stackLayout6);

            scrollView.Content = stackLayout7;
            this.SetValue(global::Xamarin.Forms.ContentPage.ContentProperty, scrollView);
        }
    }
}
