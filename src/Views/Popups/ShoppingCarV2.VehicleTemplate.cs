/*
 * Builds the item template for vehicle choices: each item becomes a fixed-size rounded frame
 * holding a horizontal row of an SVG icon, a time label and a cost label. The frame's look and
 * every label's text and color are bound to properties of the item, and the cost label takes a
 * bold style from page or application resources when one exists.
 */
using System;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Velnobex.Controls;
using Xamarin.Forms;

namespace Velnobex.Views.Popups
{
    public partial class ShoppingCarV2 : PopUpRender
    {
        public   delegate   void   UpdateProductos(Guid id_socio,Guid id_sucursal);

        private DataTemplate CreateVehiculoTemplate()
        {
            // The factory runs once for each view the list creates, so each item gets its own
            // controls, and the bindings resolve against that item's BindingContext.
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    Padding = new Thickness(0),
                    HeightRequest = 30,
                    WidthRequest = 130,
                    HasShadow = false,
                    CornerRadius = 5
                };
                // Enabled state, opacity, background and border color all come from the item, so
                // the item decides how selectable each vehicle looks.
                frame.SetBinding(VisualElement.IsEnabledProperty, "EnabledVehiculo");
                frame.SetBinding(VisualElement.OpacityProperty, "OpacityVehiculo");
                frame.SetBinding(VisualElement.BackgroundColorProperty, "BackGroundFrameVehiculo");
                frame.SetBinding(Frame.BorderColorProperty, "BorderColorFrameVehiculo");

                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                var icono = new SvgCachedImage
                {
                    HeightRequest = 25,
                    WidthRequest = 25,
                    HorizontalOptions = LayoutOptions.Start
                };
                // Binding paths are case-sensitive, so the item must expose a property named
                // exactly "icon".
                icono.SetBinding(CachedImage.SourceProperty, "icon");
                stack.Children.Add(icono);

                var tiempo = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 9
                };
                tiempo.SetBinding(Label.TextProperty, "Tiempo");
                tiempo.SetBinding(Label.TextColorProperty, "TextColorTiempoVehiculo");
                stack.Children.Add(tiempo);

                var costo = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    FontSize = 9
                };
                costo.SetBinding(Label.TextProperty, "CostoInterfaz");
                costo.SetBinding(Label.TextColorProperty, "TextColorCostoVehiculo");
                object estilo;
                // The page's resources are checked before the application's, and the null check
                // covers the case where no Application exists. If neither has the key, the label
                // keeps its default style. A resource under that key that is not a Style makes the
                // cast throw.
                if (Resources.TryGetValue("Label-Palanquin-Bold", out estilo)
                    || (Application.Current != null && Application.Current.Resources.TryGetValue("Label-Palanquin-Bold", out estilo)))
                {
                    costo.Style = (Style)estilo;
                }
                stack.Children.Add(costo);

                frame.Content = stack;
                return frame;
            });
        }
    }

}
