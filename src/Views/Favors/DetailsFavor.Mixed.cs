/*
 * Builds in code the list-item template for this popup's favors: a rounded, transparent, bordered
 * frame holding a horizontal row with one bold black label bound to each item's "nombre". The
 * style and border color are looked up by key, first in the page's resources, then in the
 * application's.
 */
using Rg.Plugins.Popup.Extensions;
using Velnobex.Helpers;
using Velnobex.Models.Favors;
using Velnobex.Models.General;
using Velnobex.Pages.Datos_Bancarios;
using Velnobex.Services.Controllers.Favors;
using Velnobex.Services.Controllers.General;
using Velnobex.Services.Json;
using Velnobex.Views.Contacts;
using Velnobex.Views.General;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telsalia.Correos_y_Direcciones;

namespace Velnobex.Views.Favors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailsFavor : Rg.Plugins.Popup.Pages.PopupPage
    {
        private DataTemplate CreateFavorItemTemplate()
        {
            // The factory runs once per created item, so every item gets its own frame, row and
            // label.
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    Margin = new Thickness(2),
                    CornerRadius = 10f,
                    Padding = new Thickness(10, 10, 10, 10),
                    BackgroundColor = Color.Transparent,
                    BorderColor = (Color)GetTemplateResource("GrayOxfordVelnobex")
                };

                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };

                var nameLabel = new Label
                {
                    Style = (Style)GetTemplateResource("Label-Palanquin-Bold"),
                    TextColor = Color.Black
                };
                nameLabel.SetBinding(Label.TextProperty, "nombre");

                row.Children.Add(nameLabel);
                frame.Content = row;
                return frame;
            });
        }

        private object GetTemplateResource(string key)
        {
            // Page resources win; on a miss, the application dictionary's indexer throws if the
            // key is absent there too.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
