/*
 * Builds a product row with an 80 by 80 photo beside the name, description and price, each bound
 * by property name to the item.
 */
using Velnobex.Views;
using Xamarin.Forms;

namespace Velnobex.Controls
{
    // Producto del menú digital: foto, nombre, descripción y precio
    public class ProductItemTemplate
    {
        public BusinessMenu root;

        public object LoadDataTemplate()
        {
            var layout = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(8) };
            var photo = new Image { HeightRequest = 80, WidthRequest = 80, Aspect = Aspect.AspectFill };
            photo.SetBinding(Image.SourceProperty, "foto");
            layout.Children.Add(photo);

            var info = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            var name = new Label();
            name.SetBinding(Label.TextProperty, "nombre");
            info.Children.Add(name);
            var description = new Label();
            description.SetBinding(Label.TextProperty, "descripcion");
            info.Children.Add(description);
            var price = new Label();
            // The {0:C} format uses the current culture's currency, so 12.5 shows as $12.50 under
            // en-US, while a string precio is shown as it is.
            price.SetBinding(Label.TextProperty, new Binding("precio", stringFormat: "{0:C}"));
            info.Children.Add(price);
            layout.Children.Add(info);
            return layout;
        }
    }
}
