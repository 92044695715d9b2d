/*
 * Builds the rows of the category search list: a ViewCell holding a fixed search icon and a label
 * that shows the item itself.
 */
using Acr.UserDialogs;
using BarcodeScanner.XF;
using FFImageLoading.Svg.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.QrCode.Internal;

namespace Velnobex.Views.Redesign.Popups
{
    public partial class SearchPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        private DataTemplate CreateCategoryTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();

                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 12d
                };

                var icon = new SvgCachedImage
                {
                    Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Velnobex.Svg.icon_search.svg"),
                    HeightRequest = 15d,
                    WidthRequest = 15d
                };
                row.Children.Add(icon);

                var label = new Label();
                // The "." path binds the whole item, so the label shows the item's text or its
                // ToString result.
                label.SetBinding(Label.TextProperty, ".");
                label.TextColor = (Color)FindResource("BlackVelnobex");
                label.FontSize = 14d;
                label.Style = (Style)FindResource("Label-Palanquin-Bold");
                label.VerticalTextAlignment = TextAlignment.Center;
                row.Children.Add(label);

                cell.View = row;
                return cell;
            });
        }

    }
}
