/*
 * Builds the coupon views. CreateCouponTypeView shows the bound "tipoCuponDescripcion" as a bold
 * heading above a layout bound to "Informacion". Through BindableLayout, every element of that
 * collection gets its own view from CreateInformationItemView, which is an embedded SVG icon
 * beside the element's "descripcion". Colors and styles come from FindResource, which checks the
 * page dictionary before the application's.
 */
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
	[XamlFilePath("Views/Popups/PopUpPromotions.xaml")]
	public partial class PopUpPromotions : Rg.Plugins.Popup.Pages.PopupPage
	{
		private View CreateCouponTypeView()
		{
			var couponTypeLabel = new Label
			{
				FontSize = 16d,
				Margin = new Thickness(0d, 0d, 0d, 0d),
				FontAttributes = FontAttributes.Bold,
				TextColor = (Color)FindResource("GrayOxfordVelnobex"),
				Style = (Style)FindResource("Label-Palanquin-Bold")
			};
			couponTypeLabel.SetBinding(Label.TextProperty, "tipoCuponDescripcion");

			var informationLayout = new StackLayout();
			// The bound collection replaces the layout's children. An empty or null "Informacion"
			// leaves no item views under the heading.
			informationLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Informacion");
			// Each generated item view takes one collection element as its binding context, so
			// "descripcion" below resolves per element.
			BindableLayout.SetItemTemplate(informationLayout, new DataTemplate(CreateInformationItemView));

			var layout = new StackLayout { Spacing = 0d };
			layout.Children.Add(couponTypeLabel);
			layout.Children.Add(informationLayout);
			return layout;
		}

		private View CreateInformationItemView()
		{
			var icon = new SvgCachedImage
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Velnobex.Svg.paloma.svg"),
				HeightRequest = 15d,
				WidthRequest = 15d
			};

			// A LineHeight below 1 tightens the spacing between wrapped lines of a long
			// description.
			var descriptionLabel = new Label
			{
				LineHeight = 0.7,
				TextColor = (Color)FindResource("GrayStrong"),
				Style = (Style)FindResource("Label-Palanquin-Regular"),
				FontSize = 14d
			};
			descriptionLabel.SetBinding(Label.TextProperty, "descripcion");

			var layout = new StackLayout { Orientation = StackOrientation.Horizontal };
			layout.Children.Add(icon);
			layout.Children.Add(descriptionLabel);
			return layout;
		}

		/// <summary>
		/// If the page lacks the key, this reads the application dictionary by indexer instead of
		/// returning null, so the key is expected to exist there.
		/// </summary>
		private object FindResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			return Application.Current.Resources[key];
		}
	}
}
