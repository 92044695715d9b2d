/*
 * Builds the name cards shown in this popup. LoadItemTemplate wraps CreateItemView in a
 * DataTemplate, so a new card is created for each templated item. Each card is a rounded Frame
 * that holds a label bound to "Nombre". The bold style is optional: FindStaticResource searches
 * the page resources, then the application resources, and returns null when neither has the key.
 * Cards get a shadow on Android and a gray border on iOS.
 */
namespace Velnobex.Views.Favors {
    using System.Xml.Serialization;
    using FFImageLoading;
    using FFImageLoading.Extensions;
    using FFImageLoading.Forms;
    using Rg.Plugins.Popup.Pages;
    using Velnobex.Services;
    using Velnobex.ViewModels;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.GoogleMaps;
    using Xamarin.Forms.PancakeView;
    using Xamarin.Forms.Xaml;

	public partial class ResumeFavor : PopupPage
	{
	 
        public  ResumeFavor()
        {
           InitializeComponent();
        }

        private Xamarin.Forms.DataTemplate LoadItemTemplate()
        {
            // CreateItemView is passed as a method group, so the DataTemplate calls it again every
            // time it needs a new card view.
            return new Xamarin.Forms.DataTemplate(CreateItemView);
        }

        private object CreateItemView()
        {
            var nameLabel = new Xamarin.Forms.Label
            {
                VerticalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
                Padding = new Xamarin.Forms.Thickness(5),
                FontSize = 12,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand
            };
            nameLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "Nombre");
            var style = FindStaticResource("Label-Palanquin-Bold") as Xamarin.Forms.Style;
            // A missing key, or a value that is not a Style, leaves the label with its own font
            // size and layout settings instead of failing.
            if (style != null)
            {
                nameLabel.Style = style;
            }

            var row = new Xamarin.Forms.StackLayout
            {
                Orientation = Xamarin.Forms.StackOrientation.Horizontal
            };
            row.Children.Add(nameLabel);

            // On any platform other than iOS or Android, both flags are false, so the card has no
            // shadow and a default border color.
            var isIos = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS;
            var isAndroid = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android;

            var card = new Xamarin.Forms.Frame
            {
                CornerRadius = 10f,
                Padding = new Xamarin.Forms.Thickness(10, 3, 3, 3),
                HeightRequest = 40,
                HasShadow = isAndroid,
                BorderColor = isIos ? Xamarin.Forms.Color.Gray : Xamarin.Forms.Color.Default,
                Content = row
            };
            return card;
        }

        /// <summary>
        /// The lookup order is page first, then application, then null. A null Resources dictionary
        /// or a null Application.Current is skipped rather than dereferenced.
        /// </summary>
        private object FindStaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value;
            }
            var app = Xamarin.Forms.Application.Current;
            if (app != null && app.Resources != null && app.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }
	}
}
