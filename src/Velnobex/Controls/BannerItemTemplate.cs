/*
 * Builds a banner frame whose image comes from fotoURL; tapping it runs BannerActionCommand of the
 * enclosing BusinessTurnsPage with the banner's item.
 */
using Velnobex.Views.Redesign;
using Xamarin.Forms;

namespace Velnobex.Controls
{
    // Plantilla de los banners de BusinessTurnsPage: al tocarlo ejecuta BannerActionCommand de la página
    public class BannerItemTemplate
    {
        public object LoadDataTemplate()
        {
            var frame = new Frame { Padding = new Thickness(0), IsClippedToBounds = true };
            var tap = new TapGestureRecognizer();
            // The page is looked up when the tap happens, because the frame has no parent when it
            // is built; if no page is found or its command is null, the tap does nothing.
            tap.Tapped += (sender, e) => FindPage(frame)?.BannerActionCommand?.Execute(frame.BindingContext);
            frame.GestureRecognizers.Add(tap);

            var image = new Image { Aspect = Aspect.Fill, HeightRequest = 350 };
            image.SetBinding(Image.SourceProperty, "fotoURL");
            frame.Content = image;
            return frame;
        }

        static BusinessTurnsPage FindPage(Element element)
        {
            while (element != null && !(element is BusinessTurnsPage))
                element = element.Parent;
            return element as BusinessTurnsPage;
        }
    }
}
