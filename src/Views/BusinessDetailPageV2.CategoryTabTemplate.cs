/*
 * Builds each tab of a category strip in code: a centered label showing the item's "Categoria"
 * above a thin line, both restyled by data triggers on the item's "IsSelected". Selected tabs get
 * a bold navy label and a 2-unit navy line; unselected ones keep the base label color and a 1-unit
 * gray line. Colors and styles are looked up by key, first in the page's resources, then in the
 * application's.
 */
using Xamarin.Forms;

namespace Velnobex.Views
{
    public partial class BusinessDetailPage2 : global::Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Each read returns a new DataTemplate, and the factory runs once for every item it
        /// renders.
        /// </summary>
        private DataTemplate CategoryTabTemplate => new DataTemplate(CreateCategoryTab);

        private object CreateCategoryTab()
        {
            var tab = new StackLayout
            {
                Padding = new Thickness(10d, 0d),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0d
            };

            var categoryLabel = new Label
            {
                Style = (Style)FindTemplateResource("Label-Palanquin-Regular"),
                TextColor = (Color)FindTemplateResource("BlueText"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            categoryLabel.SetBinding(Label.TextProperty, new Binding("Categoria"));

            // Setters apply only while the binding matches the value; when it stops matching, the
            // label returns to its base style and color.
            var selectedLabelTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsSelected"),
                Value = "True"
            };
            selectedLabelTrigger.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            selectedLabelTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindTemplateResource("NavyBlueVelnobex") });
            categoryLabel.Triggers.Add(selectedLabelTrigger);
            tab.Children.Add(categoryLabel);

            var underline = new BoxView
            {
                HeightRequest = 1d,
                BackgroundColor = (Color)FindTemplateResource("NavyBlueVelnobex"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // The line's base is navy at height 1, so the false trigger supplies the gray and the
            // true trigger only thickens it.
            var unselectedLineTrigger = new DataTrigger(typeof(BoxView))
            {
                Binding = new Binding("IsSelected"),
                Value = "False"
            };
            unselectedLineTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindTemplateResource("GrayVelnobex") });
            underline.Triggers.Add(unselectedLineTrigger);

            var selectedLineTrigger = new DataTrigger(typeof(BoxView))
            {
                Binding = new Binding("IsSelected"),
                Value = "True"
            };
            selectedLineTrigger.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 2d });
            underline.Triggers.Add(selectedLineTrigger);
            tab.Children.Add(underline);

            return tab;
        }

        /// <summary>
        /// A key in neither dictionary makes the application indexer throw.
        /// </summary>
        private object FindTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
