/*
 * Builds the data template for list group headers, where each header is a bold label bound to the
 * group's Categoria value on a gray strip, with colors looked up by key.
 */
using Plugin.Media;
using System.Text.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamEffects;
using Xamarin.Essentials;
using Velnobex.Models;
using Velnobex.ViewModels;
using Xamarin.Forms.Internals;
using ZXing.QrCode.Internal;
using Xamarin.Forms.GoogleMaps;
using Rg.Plugins.Popup.Extensions;
using System.Text.Json.Serialization;
using System.Net.Http;
using Rg.Plugins.Popup.Contracts;
using Plugin.Media.Abstractions;

namespace Velnobex.Views
{
    public partial class BusinessDetailPage2 : ContentPage
    {

		private DataTemplate CreateCategoryHeaderTemplate ()
		{
			// The factory runs for each header cell created, so every header gets its own label
			// and layout.
			return new DataTemplate (() =>
			{
				var label = new Label
				{
					Padding = new Thickness (15, 10, 15, 0),
					Margin = new Thickness (0, 20, 0, 0),
					FontSize = 15,
					FontAttributes = FontAttributes.Bold,
					TextColor = (Color)FindStaticResource ("NavyBlueVelnobex")
				};
				// The path resolves against each group's binding context.
				label.SetBinding (Label.TextProperty, "Categoria");

				var layout = new StackLayout
				{
					BackgroundColor = (Color)FindStaticResource ("BackgroundGrayVelnobex")
				};
				layout.Children.Add (label);

				return new ViewCell { View = layout };
			});
		}

		private object FindStaticResource (string key)
		{
			// Page resources take precedence over application resources. When neither holds the
			// key, Color.Default keeps the template's Color casts from failing.
			if (Resources != null && Resources.TryGetValue (key, out var value))
				return value;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue (key, out value))
				return value;
			return Color.Default;
		}
	}
}
