using FFImageLoading.Forms;
using Velnobex.ViewModels;
using Velnobex.ViewModels.Redesign;
using XamEffects;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;

namespace Velnobex.Views.Redesign
{
    public partial class Home : ContentPage
    {
        private object CreateActivityGroupTemplate()
        {
            var group = new StackLayout
            {
                Spacing = 3,
                Margin = new Thickness(10, 6, 10, 6),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The whole card hides when the bound group's VisibleSucursales is false.
            group.SetBinding(VisualElement.IsVisibleProperty, "VisibleSucursales");

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0, 10, 0)
            };

            var activityLabel = new Label();
            activityLabel.SetBinding(Label.TextProperty, "Actividad");
            activityLabel.Style = (Style)GetStaticResource("Label-Palanquin-Bold");
            activityLabel.TextColor = (Color)GetStaticResource("BlackVelnobex");
            activityLabel.FontSize = 16;
            activityLabel.VerticalTextAlignment = TextAlignment.End;
            header.Children.Add(activityLabel);

            var viewAllFrame = new Frame
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0, 6, 0, 6),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            viewAllFrame.SetBinding(VisualElement.IsVisibleProperty, "AvailableViewAll");
            viewAllFrame.BorderColor = (Color)GetStaticResource("GrayVelnobex");
            // Platform-specific corner radius: 12 on iOS, 15 on Android and 0 on any other
            // platform. A shadow is drawn only on Android.
            viewAllFrame.CornerRadius = Device.RuntimePlatform == Device.iOS ? 12f
                : Device.RuntimePlatform == Device.Android ? 15f : 0f;
            viewAllFrame.HasShadow = Device.RuntimePlatform == Device.Android;

            var viewAllContent = new StackLayout();
            viewAllContent.SetValue(TouchEffect.ColorProperty, Color.Gray);
            // The command comes from the page (source: this), but the parameter "." is the current
            // group item, so ViewAllCommand receives the group that was tapped.
            viewAllContent.SetBinding(Commands.TapProperty, new Binding("ViewAllCommand", source: this));
            viewAllContent.SetBinding(Commands.TapParameterProperty, ".");

            var viewAllLabel = new Label
            {
                Margin = new Thickness(10, 0, 10, 0),
                Text = "Ver todos",
                FontSize = 13
            };
            viewAllLabel.TextColor = (Color)GetStaticResource("GreenVelnobex");
            viewAllLabel.Style = (Style)GetStaticResource("Label-Palanquin-Bold");
            viewAllContent.Children.Add(viewAllLabel);

            viewAllFrame.Content = viewAllContent;
            header.Children.Add(viewAllFrame);
            group.Children.Add(header);

            var scroll = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Margin = new Thickness(5, 0, 5, 0)
            };

            var branches = new StackLayout();
            branches.SetBinding(BindableLayout.ItemsSourceProperty, "Sucursales");
            branches.Orientation = StackOrientation.Horizontal;
            branches.Margin = new Thickness(5, 0, 5, 0);
            // Each entry in Sucursales gets its own view from CreateBranchTemplate, and the
            // entries are laid side by side inside the horizontal scroll.
            BindableLayout.SetItemTemplate(branches, new DataTemplate(CreateBranchTemplate));

            scroll.Content = branches;
            group.Children.Add(scroll);
            return group;
        }

        private object CreateBranchTemplate()
        {
            // Hands this page to the branch template through root. The result of LoadDataTemplate
            // becomes the item's view.
            return new BranchTemplates.BranchItemTemplate { root = this }.LoadDataTemplate();
        }

        private object GetStaticResource(string key)
        {
            // The page's own Resources take precedence. If they are null or lack the key, the
            // lookup falls back to Application.Current.Resources, whose indexer throws when the
            // key is missing there too. Callers cast the result, so a resource of the wrong type
            // fails at the cast.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
