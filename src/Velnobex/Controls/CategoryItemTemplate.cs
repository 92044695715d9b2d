/*
 * Builds a category label bound to categoria and made bold by a trigger while the item's
 * IsSelected is true.
 */
using Velnobex.Views;
using Xamarin.Forms;

namespace Velnobex.Controls
{
    // Pestaña de categoría del menú digital; en negritas la seleccionada
    public class CategoryItemTemplate
    {
        public BusinessMenu root;

        public object LoadDataTemplate()
        {
            var label = new Label { Margin = new Thickness(20, 10) };
            label.SetBinding(Label.TextProperty, "categoria");
            // The trigger removes the bold setting again when IsSelected turns false, so the
            // item's own flag alone decides the look.
            var selected = new DataTrigger(typeof(Label)) { Binding = new Binding("IsSelected"), Value = true };
            selected.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            label.Triggers.Add(selected);
            return label;
        }
    }
}
