/*
 * Defines BusinessMenu's category tab template and the resource lookup that the page's templates
 * share. Each tab is a caption-sized label bound to categoria above an underline. DataTriggers on
 * the item's bool IsSelected switch the label and underline styling.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Velnobex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views
{
	public partial class BusinessMenu : PopupPage
	{
		/// <summary>
		/// Unselected tabs show BlueText over a 1-unit gray underline. Selected tabs show bold navy
		/// text over a 2-unit navy underline, because the selected trigger changes only the height
		/// and leaves the base navy background.
		/// </summary>
		private DataTemplate CreateCategoryTemplate()
		{
			return new DataTemplate(() =>
			{
				var layout = new StackLayout
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Spacing = 0d
				};

				var categoryLabel = new Label
				{
					Margin = new Thickness(10d, 0d),
					FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
					Style = (Style)FindResource("Label-Palanquin-Regular"),
					TextColor = (Color)FindResource("BlueText"),
					HorizontalTextAlignment = TextAlignment.Center
				};
				categoryLabel.SetBinding(Label.TextProperty, "categoria");

				var labelSelectedTrigger = new DataTrigger(typeof(Label))
				{
					Binding = new Binding("IsSelected"),
					Value = true
				};
				labelSelectedTrigger.Setters.Add(new Setter
				{
					Property = Label.FontAttributesProperty,
					Value = FontAttributes.Bold
				});
				labelSelectedTrigger.Setters.Add(new Setter
				{
					Property = Label.TextColorProperty,
					Value = FindResource("NavyBlueVelnobex")
				});
				categoryLabel.Triggers.Add(labelSelectedTrigger);
				layout.Children.Add(categoryLabel);

				var underline = new BoxView
				{
					HeightRequest = 1d,
					BackgroundColor = (Color)FindResource("NavyBlueVelnobex"),
					HorizontalOptions = LayoutOptions.FillAndExpand
				};

				var underlineUnselectedTrigger = new DataTrigger(typeof(BoxView))
				{
					Binding = new Binding("IsSelected"),
					Value = false
				};
				underlineUnselectedTrigger.Setters.Add(new Setter
				{
					Property = VisualElement.BackgroundColorProperty,
					Value = FindResource("GrayVelnobex")
				});
				underline.Triggers.Add(underlineUnselectedTrigger);

				var underlineSelectedTrigger = new DataTrigger(typeof(BoxView))
				{
					Binding = new Binding("IsSelected"),
					Value = true
				};
				underlineSelectedTrigger.Setters.Add(new Setter
				{
					Property = VisualElement.HeightRequestProperty,
					Value = 2d
				});
				underline.Triggers.Add(underlineSelectedTrigger);
				layout.Children.Add(underline);

				return layout;
			});
		}

		/// <summary>
		/// Checks the page dictionary, then the application dictionary, and returns null instead of
		/// throwing when neither holds the key. Callers that cast the result to Color rely on the
		/// key being present.
		/// </summary>
		private object FindResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			// The null-conditional guards the lookup when there is no current application.
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}
	}
}
