/*
 * Shows a popup page whose content binds to a new MyOrdersVM set as its binding context. It can
 * also build an item template for segment tabs, where each item shows its Name with an underline
 * and the item's IsSelected value switches both between selected and unselected looks. Styles and
 * colours come from FindResource, which looks in the page's own resources before the
 * application's.
 */
using Rg.Plugins.Popup.Pages;
using Velnobex.Models;
using Velnobex.Resources;
using Velnobex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class MyOrdersPage : PopupPage
    {
        public MyOrdersPage()
        {
            InitializeComponent();
            // Bindings declared in the XAML resolve against this view model once it is assigned
            // here.
            BindingContext = new MyOrdersVM();
		}

        private DataTemplate CreateSegmentItemTemplate()
        {
            // The factory runs for each item, so every segment gets its own label, underline and
            // triggers.
            return new DataTemplate(() =>
            {
                // Negative spacing overlaps the two children by 8 units, pulling the underline up
                // toward the title text.
                var container = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = -8
                };

                var title = new Label
                {
                    Margin = new Thickness(20, 10),
                    Style = (Style)FindResource("Label-Palanquin-Bold"),
                    TextColor = (Color)FindResource("BlueText"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                title.SetBinding(Label.TextProperty, "Name");

                // A selected item's title turns bold and navy; otherwise it keeps the blue text
                // colour set above.
                var selectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                selectedTrigger.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
                selectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindResource("NavyBlueVelnobex") });
                title.Triggers.Add(selectedTrigger);
                container.Children.Add(title);

                var underline = new BoxView
                {
                    HeightRequest = 1,
                    BackgroundColor = (Color)FindResource("NavyBlueVelnobex"),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // The underline is navy by default, and this trigger greys it for unselected
                // items, so only the selected segment keeps a navy line.
                var unselectedTrigger = new DataTrigger(typeof(BoxView))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "False"
                };
                unselectedTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource("GrayVelnobex") });
                underline.Triggers.Add(unselectedTrigger);
                container.Children.Add(underline);

                return container;
            });
        }

        private object FindResource(string key)
        {
            // A key absent from the page's dictionary falls through to the application-wide
            // resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
	}
}
