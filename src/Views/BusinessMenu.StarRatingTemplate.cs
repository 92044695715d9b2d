/*
 * Gives BusinessMenu its OnAppearing override, which only runs the base behaviour, and the star
 * item template used by the business card's rating strip.
 */
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Pages;
using System.Diagnostics.CodeAnalysis;
using Velnobex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views
{

    public partial class BusinessMenu : PopupPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();

            
        }

        /// <summary>
        /// Static because it needs no page state or resources; each item becomes a 15×15 image
        /// whose source binds one-way to the item's star.
        /// </summary>
        private static DataTemplate CreateStarTemplate()
        {
            return new DataTemplate(() =>
            {
                var starRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 10d
                };

                var starImage = new Image
                {
                    HeightRequest = 15d,
                    WidthRequest = 15d
                };
                starImage.SetBinding(Image.SourceProperty, new Binding("star", BindingMode.OneWay));

                starRow.Children.Add(starImage);
                return starRow;
            });
        }
    }
}
