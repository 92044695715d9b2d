/*
 * Builds in code the branch cell that serves as a list item template. Each call creates a fresh
 * ViewCell whose views bind to the current item's properties, such as foto, sucursal, direccion,
 * five star images and distancia. The root page is the source for the Ver button's command, and
 * the item itself is passed as the parameter.
 */
using FFImageLoading.Svg.Forms;
using Lottie.Forms;
using Xamarin.Forms;

namespace Velnobex.Views.Popups
{
    public partial class CategoriesPage
    {
        // Celda de sucursal de la lista (plantilla de lstSuc en CategoriesPage.xaml)
        private sealed class SucursalItemTemplate
        {
            /// <summary>
            /// The Ver button's command binding uses this page as its source, so it has to be set
            /// before LoadDataTemplate runs.
            /// </summary>
            internal CategoriesPage root;
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var foto = new SvgCachedImage();
                foto.SetBinding(SvgCachedImage.SourceProperty, "foto");

                var cerrado = new Image { Source = "close" };
                // The close icon's opacity follows OpacityImage, so the item decides how visible
                // it is.
                cerrado.SetBinding(VisualElement.OpacityProperty, "OpacityImage");

                var sucursal = new Label();
                sucursal.SetBinding(Label.TextProperty, "sucursal");

                var animacion = new AnimationView { Loop = true, AutoPlay = true };
                animacion.SetBinding(AnimationView.AnimationProperty, "AnimationNegocio");

                var direccion = new Label();
                direccion.SetBinding(Label.TextProperty, "direccion");

                var tiempo = new Label();
                tiempo.SetBinding(Label.TextProperty, "TiempoPreparacionUI");

                var calificacion = new StackLayout { Orientation = StackOrientation.Horizontal };
                // Each star image binds to the item property of the same name, star1 through
                // star5.
                foreach (var star in new[] { "star1", "star2", "star3", "star4", "star5" })
                {
                    var image = new Image();
                    image.SetBinding(Image.SourceProperty, star);
                    calificacion.Children.Add(image);
                }
                var calificacionText = new Label();
                calificacionText.SetBinding(Label.TextProperty, "calificacionText");
                calificacion.Children.Add(calificacionText);

                var distancia = new Label();
                // The format wraps the value, e.g. 2.5 shows as "Distancia 2.5 km".
                distancia.SetBinding(Label.TextProperty, "distancia", stringFormat: "Distancia {0} km");

                var ver = new Button { Text = "Ver" };
                ver.SetBinding(Button.CommandProperty, new Binding("ViewDetailCommand", source: root));
                // "." binds the parameter to the whole item, so ViewDetailCommand receives the
                // branch row itself.
                ver.SetBinding(Button.CommandParameterProperty, ".");

                var pie = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { distancia, ver } };

                // The views stack vertically in this order, with distance and the button sharing
                // the horizontal footer.
                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Children = { foto, cerrado, sucursal, animacion, direccion, tiempo, calificacion, pie }
                    }
                };
            }
        }
    }
}
