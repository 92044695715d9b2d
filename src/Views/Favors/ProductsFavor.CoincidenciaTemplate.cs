/*
 * Builds the row template for a list of name matches. Each row shows the item's "nombre" next to a
 * small arrow image turned by -45 degrees. Tapping the row runs SelectedCoincidenciaCommand from
 * the object in `products` and passes it the tapped item. The label style is looked up first in
 * the page's resources and then in the application's.
 */
using LeoJHarris.FormsPlugin.Abstractions;
using Velnobex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Favors
{
    public partial class ProductsFavor : ContentPage
    {

        private DataTemplate CreateCoincidenciaTemplate()
        {
            return new DataTemplate(() =>
            {
                var tapCoincidencia = new TapGestureRecognizer();
                // The command is resolved on `products`, not on the row's binding context. The
                // parameter on the next line binds "." so the command receives the row's own item.
                tapCoincidencia.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectedCoincidenciaCommand", source: products));
                tapCoincidencia.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                object labelStyle;
                // If neither dictionary has the key, or Application.Current is null, labelStyle
                // stays null. The `as Style` below then yields null and the label keeps its
                // default look. A value that is not a Style gives the same result.
                if (!Resources.TryGetValue("Label-Palanquin-Regular", out labelStyle) && Application.Current != null)
                    Application.Current.Resources.TryGetValue("Label-Palanquin-Regular", out labelStyle);

                var lblNombre = new Label
                {
                    Style = labelStyle as Style
                };
                lblNombre.SetBinding(Label.TextProperty, new Binding("nombre"));

                var imgArrow = new Image
                {
                    Source = "arrowAutoComplete.png",
                    Rotation = -45,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    IsVisible = true,
                    HeightRequest = 20,
                    WidthRequest = 20,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                var row = new StackLayout
                {
                    Margin = new Thickness(10, 5, 10, 0),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                row.Children.Add(lblNombre);
                row.Children.Add(imgArrow);

                var container = new StackLayout();
                // The recognizer sits on the outer container rather than on `row`, so the tap area
                // covers both the label and the arrow.
                container.GestureRecognizers.Add(tapCoincidencia);
                container.Children.Add(row);

                return container;
            });
        }
    }
}
