/*
 * Builds the item template for the delivery vehicle list: a small rounded frame holding an SVG
 * icon, a time label and a cost label. Enabled state, opacity, colors and text are bound to the
 * item, and a tap runs VehiculosCommand on shoppingCar with the item as its parameter.
 */
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups.ToolTips
{
    public partial class CarritoTutorial : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// The factory runs once per displayed item, so each row gets its own frame, gesture and
        /// labels.
        /// </summary>
        private DataTemplate CreateVehiculoTemplate()
        {
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    Padding = new Thickness(0),
                    HeightRequest = 30d,
                    WidthRequest = 130d,
                    HasShadow = false,
                    CornerRadius = 5f
                };
                frame.SetBinding(VisualElement.IsEnabledProperty, new Binding("EnabledVehiculo"));
                frame.SetBinding(VisualElement.OpacityProperty, new Binding("OpacityVehiculo"));
                frame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackGroundFrameVehiculo"));
                frame.SetBinding(Frame.BorderColorProperty, new Binding("BorderColorFrameVehiculo"));

                var tapGesture = new TapGestureRecognizer();
                // The command comes from shoppingCar as an explicit source, while the "."
                // parameter binding passes the row's own item, so one command serves every row.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("VehiculosCommand", source: shoppingCar));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                frame.GestureRecognizers.Add(tapGesture);

                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                var icon = new SvgCachedImage
                {
                    HeightRequest = 25d,
                    WidthRequest = 25d,
                    HorizontalOptions = LayoutOptions.Start
                };
                icon.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("icon"));
                stack.Children.Add(icon);

                var tiempoLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 9d
                };
                tiempoLabel.SetBinding(Label.TextProperty, new Binding("Tiempo"));
                tiempoLabel.SetBinding(Label.TextColorProperty, new Binding("TextColorTiempoVehiculo"));
                stack.Children.Add(tiempoLabel);

                var costoLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    FontSize = 9d
                };
                costoLabel.SetBinding(Label.TextProperty, new Binding("Sucursal.VehiculosDeEntrega.CostoInterfaz"));
                costoLabel.SetBinding(Label.TextColorProperty, new Binding("TextColorCostoVehiculo"));
                object labelStyle;
                // The style is looked up in the page resources first, then in the application's;
                // if neither has it, labelStyle stays null and the label gets no style.
                if (!Resources.TryGetValue("Label-Palanquin-Bold", out labelStyle))
                {
                    Application.Current.Resources.TryGetValue("Label-Palanquin-Bold", out labelStyle);
                }
                costoLabel.Style = (Style)labelStyle;
                stack.Children.Add(costoLabel);

                frame.Content = stack;
                return frame;
            });
        }
    }
}
