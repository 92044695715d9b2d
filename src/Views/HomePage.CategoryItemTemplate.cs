/*
 * Builds one category item's controls in code: a padded outer stack holding a rounded frame with
 * an icon, a looping animation and a label, each bound to the item's properties. Taps and
 * animation clicks go to the page's CategoriaSelectedCommand, with the item itself as the
 * parameter. The page and the label style are found by searching parentValues, so that array
 * should be filled before LoadDataTemplate runs.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Lottie.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Velnobex.Views
{
    public partial class HomePage : ContentPage
    {
        private sealed partial class tr
        {
            /// <summary>
            /// Objects searched in array order by both lookup helpers; when null, FindReference
            /// returns null and FindStaticResource checks only the application's resources.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Builds a new tree on every call, so each item gets its own controls and name scope,
            /// and bindings resolve against that item's BindingContext.
            /// </summary>
            internal object LoadDataTemplate() // <DataTemplate>, Views/HomePage.xaml: 241:50
            {
                var stackCategoria = new StackLayout
                {
                    Padding = new Thickness(5)
                };
                // The shadow is only enabled on Android; on other platforms the frame is drawn
                // flat.
                var frameCategoria = new Frame
                {
                    Padding = new Thickness(0),
                    CornerRadius = 10,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HeightRequest = 120,
                    WidthRequest = 80,
                    HasShadow = Device.RuntimePlatform == Device.Android
                };

                // Gives each item its own scope, so repeated items can register the same names
                // without colliding.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(stackCategoria, nameScope);
                nameScope.RegisterName("stackCategoria", stackCategoria);
                // Fills StyleId only when it is empty, so a value that is already set is kept.
                if (stackCategoria.StyleId == null)
                    stackCategoria.StyleId = "stackCategoria";
                nameScope.RegisterName("frameCategoria", frameCategoria);
                if (frameCategoria.StyleId == null)
                    frameCategoria.StyleId = "frameCategoria";

                frameCategoria.SetBinding(VisualElement.BackgroundColorProperty, "colorItem");

                // Both command bindings below use the page as their source, not the item, so the
                // page is looked up first.
                var page = FindReference("this");

                var contentStack = new StackLayout
                {
                    Padding = new Thickness(3, 13),
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                var tapCategoria = new TapGestureRecognizer();
                // The "." parameter passes the whole bound item, so the page command receives the
                // tapped category.
                tapCategoria.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("CategoriaSelectedCommand", source: page));
                tapCategoria.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                contentStack.GestureRecognizers.Add(tapCategoria);

                var icon = new SvgCachedImage
                {
                    HeightRequest = 28,
                    WidthRequest = 28
                };
                // OneTime reads iconUI once, so later changes to it do not refresh the image;
                // VisibleIcon and VisibleAnimation decide which of the two visuals shows.
                icon.SetBinding(CachedImage.SourceProperty, new Binding("iconUI", BindingMode.OneTime));
                icon.SetBinding(VisualElement.IsVisibleProperty, "VisibleIcon");
                contentStack.Children.Add(icon);

                // The negative margins trim its height from 45 down to 45 − 7 − 10 = 28 units,
                // matching the icon's height.
                var animation = new AnimationView
                {
                    HeightRequest = 45,
                    Margin = new Thickness(0, -7, 0, -10),
                    WidthRequest = 45
                };
                animation.SetValue(AnimationView.AnimationProperty, "anim_qr2.json");
                animation.SetValue(AnimationView.AutoPlayProperty, true);
                animation.SetBinding(AnimationView.ClickedCommandProperty, new Binding("CategoriaSelectedCommand", source: page));
                animation.SetValue(AnimationView.LoopProperty, true);
                animation.SetBinding(VisualElement.IsVisibleProperty, "VisibleAnimation");
                var tapAnimation = new TapGestureRecognizer();
                tapAnimation.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                animation.GestureRecognizers.Add(tapAnimation);
                contentStack.Children.Add(animation);

                // The style is cast with "as", so it stays null if the key is missing or is not a
                // Style.
                var labelGiro = new Label
                {
                    TextColor = Color.White,
                    FontSize = 10,
                    Style = FindStaticResource("Label-Palanquin-Bold") as Style
                };
                labelGiro.SetBinding(Label.TextProperty, new Binding("giro", BindingMode.OneTime));
                contentStack.Children.Add(labelGiro);

                frameCategoria.Content = contentStack;
                stackCategoria.Children.Add(frameCategoria);
                return stackCategoria;
            }

            /// <summary>
            /// Returns the first match from the name scopes of the BindableObject entries; other
            /// entries and entries without a scope are skipped.
            /// </summary>
            private object FindReference(string name)
            {
                if (parentValues == null)
                    return null;
                foreach (var value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
                        var scope = NameScope.GetNameScope(bindable);
                        var found = scope?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }

            /// <summary>
            /// The first VisualElement whose resources contain the key wins, in array order.
            /// </summary>
            private object FindStaticResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var value in parentValues)
                    {
                        if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
                            return resource;
                    }
                }
                // Falls back to application-wide resources and returns null when the key is found
                // nowhere.
                var application = Application.Current;
                if (application?.Resources != null && application.Resources.TryGetValue(key, out var appResource))
                    return appResource;
                return null;
            }
        }
    }
}
