/*
 * Builds, in code, the item views for two lists on the Home page: a branch entry showing a round
 * photo inside a bordered frame, and a banner entry showing a cached image inside a rounded frame.
 * Each LoadDataTemplate call returns a new view tree whose bindings resolve against the item it is
 * bound to. Tap commands instead come from the element named "home" on the owning page, so root
 * should be set before the template loads. Colors and converters come from GetStaticResource,
 * which checks the page before the application.
 */
using System.Collections.Generic;
using FFImageLoading.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using Velnobex.ViewModels.Redesign;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Redesign
{
    public partial class Home : ContentPage
    {
        private sealed partial class BranchTemplates
        {
            internal sealed class BranchItemTemplate
            {
                internal object[] parentValues;
                internal Home root;

                internal object LoadDataTemplate()
                {
                    var layout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = new Thickness(0, 3)
                    };
                    // A fresh name scope per generated row lets "imgSuc" be registered once for
                    // each item rather than clashing in a shared scope.
                    INameScope nameScope = new NameScope();
                    NameScope.SetNameScope(layout, nameScope);

                    var frame = new Frame
                    {
                        CornerRadius = 8,
                        BorderColor = (Color)GetStaticResource(root, "GrayVelnobex"),
                        Padding = new Thickness(5),
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        IsClippedToBounds = true,
                        HasShadow = Device.RuntimePlatform == Device.Android
                    };
                    // The margin is computed from the item's ScreenHeight value through the
                    // ThicknessConverterHorizontal resource, so spacing follows that bound value
                    // rather than a fixed thickness.
                    frame.SetBinding(View.MarginProperty, new Binding("ScreenHeight",
                        converter: (IValueConverter)GetStaticResource(root, "ThicknessConverterHorizontal")));

                    var tap = new TapGestureRecognizer();
                    // The command is read from the page's "home" element, while the "." binding
                    // below passes the tapped item itself as the command parameter.
                    tap.SetBinding(TapGestureRecognizer.CommandProperty,
                        new Binding("SucursalCommand", source: root?.FindByName<object>("home")));
                    tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                    frame.GestureRecognizers.Add(tap);

                    var branchImage = new CircleImage
                    {
                        StyleId = "imgSuc",
                        HeightRequest = 62,
                        Margin = new Thickness(2),
                        WidthRequest = 62,
                        Aspect = Aspect.AspectFill
                    };
                    // Registering the image under the same name as its StyleId makes it findable
                    // by name within this row's own scope.
                    nameScope.RegisterName("imgSuc", branchImage);
                    branchImage.SetBinding(Image.SourceProperty, new Binding("foto_uri"));

                    frame.Content = branchImage;
                    layout.Children.Add(frame);
                    return layout;
                }
            }
        }

        private sealed class BannerItemTemplate
        {
            internal object[] parentValues;
            internal Home root;

            internal object LoadDataTemplate()
            {
                var frame = new Frame
                {
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    CornerRadius = 10,
                    Margin = new Thickness(0),
                    IsClippedToBounds = true,
                    HasShadow = Device.RuntimePlatform == Device.Android
                };
                NameScope.SetNameScope(frame, new NameScope());

                var tap = new TapGestureRecognizer();
                // Same pattern as the branch row: the command comes from the "home" element and
                // the tapped item becomes the parameter.
                tap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("OpenBannerCommamd", source: root?.FindByName<object>("home")));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                frame.GestureRecognizers.Add(tap);

                var bannerImage = new CachedImage
                {
                    Aspect = Aspect.Fill,
                    HeightRequest = 350
                };
                // The image source is the item's fotoURL; with Aspect.Fill and a fixed 350 height,
                // the picture is stretched to fill the frame.
                bannerImage.SetBinding(CachedImage.SourceProperty, new Binding("fotoURL", BindingMode.TwoWay));

                frame.Content = bannerImage;
                return frame;
            }
        }

        /// <summary>
        /// Looks up a key the way a static resource would resolve: the page dictionary first, then
        /// the application dictionary, and a null page skips straight to the application. A key
        /// found in neither throws KeyNotFoundException, so a missing color or converter makes the
        /// whole template load fail.
        /// </summary>
        private static object GetStaticResource(Home page, string key)
        {
            object value;
            if (page?.Resources != null && page.Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

    }
}
