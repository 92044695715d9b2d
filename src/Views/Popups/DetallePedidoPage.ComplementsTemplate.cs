/*
 * Builds the template for one complement group in an order detail. It shows a bold navy line
 * "Titulo:" above a regular navy line "  -  ComplementosString.". Colors and styles come from
 * FindResource, which prefers the page's own dictionary and otherwise reads the application's.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    public partial class DetallePedidoPage : PopupPage
    {
        private DataTemplate CreateComplementoTemplate()
        {
            return new DataTemplate(() =>
            {
                // The negative spacing pulls the second label up against the title so the two read
                // as one block.
                var layout = new StackLayout { Spacing = -3d };

                var tituloLabel = new Label();
                // For example, a Titulo of "Salsas" is shown as "Salsas:".
                tituloLabel.SetBinding(Label.TextProperty, new Binding("Titulo", stringFormat: "{0}:"));
                tituloLabel.FontSize = 13d;
                // The direct casts expect the key to hold a value of that exact type. A null or
                // differently typed value throws when the template builds a view.
                tituloLabel.TextColor = (Color)FindResource("NavyBlueVelnobex");
                tituloLabel.Style = (Style)FindResource("Label-Palanquin-Bold");
                layout.Children.Add(tituloLabel);

                var complementosLabel = new Label();
                complementosLabel.SetBinding(Label.TextProperty, new Binding("ComplementosString", stringFormat: "  -  {0}."));
                complementosLabel.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
                complementosLabel.TextColor = (Color)FindResource("NavyBlueVelnobex");
                complementosLabel.Style = (Style)FindResource("Label-Palanquin-Regular");
                layout.Children.Add(complementosLabel);

                return layout;
            });
        }

        /// <summary>
        /// This does not fall back to null. When the page lacks the key, the application dictionary
        /// is read with its indexer, so the key is expected to exist there.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }

}
