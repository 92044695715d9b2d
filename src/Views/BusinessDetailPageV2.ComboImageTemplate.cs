/*
 * Builds the template for each combo or banner item as a rounded frame that crops a cached picture
 * taken from the item's foto value. Tapping the picture runs the page's GetComboCommand, passing
 * it the tapped item.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace Velnobex.Views
{
    public partial class BusinessDetailPage2 : ContentPage
    {
        //plantilla de imagen de combo / banner
        DataTemplate CreateComboImageTemplate()
        {
            return new DataTemplate(() =>
            {
                var frame = new Frame();
                frame.Padding = 0;
                frame.CornerRadius = 10;
                frame.Margin = new Thickness(10);
                frame.HorizontalOptions = LayoutOptions.FillAndExpand;
                // Clipping keeps the AspectFill picture inside the frame's rounded bounds.
                frame.IsClippedToBounds = true;
                frame.HasShadow = false;

                var cachedImage = new CachedImage();
                cachedImage.SetBinding(CachedImage.SourceProperty, new Binding("foto"));
                cachedImage.Aspect = Aspect.AspectFill;
                cachedImage.HeightRequest = 100;
                cachedImage.WidthRequest = 180;

                var tapGestureRecognizer = new TapGestureRecognizer();
                // The source is the page, not the item, so the command is looked up on the page.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("GetComboCommand", source: this));
                // "." passes the whole bound item as the command parameter.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                cachedImage.GestureRecognizers.Add(tapGestureRecognizer);

                frame.Content = cachedImage;

                return frame;
            });
        }
    }
}
