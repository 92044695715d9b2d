/*
 * Builds one branch row with the photo, the name, an open or closed label and the address. The
 * negAbierto flag drives both the label text and its color, giving "Abierto" in black or "Cerrado"
 * in red. Tapping the schedule or the address walks up the parents to the BusinessTurnsPage and
 * runs its schedule or maps command.
 */
using Velnobex.Converters;
using Velnobex.Views.Redesign;
using Xamarin.Forms;

namespace Velnobex.Controls
{
    // Plantilla de las sucursales de BusinessTurnsPage: horario y ubicación usan los comandos de la página
    public class BranchItemTemplate
    {
        public object LoadDataTemplate()
        {
            var layout = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10), BackgroundColor = Color.White };

            var image = new Image { HeightRequest = 60, WidthRequest = 60, Aspect = Aspect.AspectFill };
            image.SetBinding(Image.SourceProperty, "foto");
            layout.Children.Add(image);

            var info = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            var name = new Label();
            name.SetBinding(Label.TextProperty, "sucursal");
            info.Children.Add(name);

            var schedule = new Label();
            // Both bindings read negAbierto, and a missing or non-bool value takes the false
            // branch of each converter, so it shows as closed in red.
            schedule.SetBinding(Label.TextProperty, new Binding("negAbierto", converter: new BoolToStringConverter()));
            schedule.SetBinding(Label.TextColorProperty, new Binding("negAbierto", converter: new BoolToColorConverter()));
            var scheduleTap = new TapGestureRecognizer();
            // FindPage runs at tap time because the row only gets a parent once the list places
            // it; the command receives the row's item.
            scheduleTap.Tapped += (sender, e) => FindPage(layout)?.ShowScheduleCommand?.Execute(layout.BindingContext);
            schedule.GestureRecognizers.Add(scheduleTap);
            info.Children.Add(schedule);

            var address = new Label();
            address.SetBinding(Label.TextProperty, "direccion");
            var addressTap = new TapGestureRecognizer();
            addressTap.Tapped += (sender, e) => FindPage(layout)?.OpenGoogleMapsCommand?.Execute(layout.BindingContext);
            address.GestureRecognizers.Add(addressTap);
            info.Children.Add(address);

            layout.Children.Add(info);
            return layout;
        }

        static BusinessTurnsPage FindPage(Element element)
        {
            while (element != null && !(element is BusinessTurnsPage))
                element = element.Parent;
            return element as BusinessTurnsPage;
        }
    }
}
