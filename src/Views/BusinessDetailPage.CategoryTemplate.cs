/*
 * Builds the category chip template for BusinessDetailPage: a rounded Frame containing a centered
 * label bound to categoria. Two data triggers watch IsSelected, so a selected chip switches to a
 * navy background with bold white text. When IsSelected changes, the triggers return the chip to
 * its default look. Resources are found through FindStaticResource, which checks the page's
 * dictionary first and then the application's.
 */
using Velnobex.Helpers;
using Rg.Plugins.Popup.Pages;
using Velnobex.ViewModels;
using Velnobex.Services;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views
{
	public partial class BusinessDetailPage : PopupPage
	{
		private DataTemplate CreateCategoryTemplate()
		{
			return new DataTemplate(() =>
			{
				var frame = new Frame
				{
					CornerRadius = 10f,
					Padding = new Thickness(0)
				};

				// The trigger fires when the bound IsSelected value matches "True". Its setter is
				// undone automatically once the value changes.
				var frameSelectedTrigger = new DataTrigger(typeof(Frame))
				{
					Binding = new Binding("IsSelected"),
					Value = "True"
				};
				frameSelectedTrigger.Setters.Add(new Setter
				{
					Property = VisualElement.BackgroundColorProperty,
					Value = FindStaticResource("NavyBlueVelnobex")
				});
				frame.Triggers.Add(frameSelectedTrigger);

				var label = new Label
				{
					Style = (Style)FindStaticResource("Label-Palanquin-Regular"),
					TextColor = (Color)FindStaticResource("BlueText"),
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center
				};
				label.SetBinding(Label.TextProperty, "categoria");

				var labelSelectedTrigger = new DataTrigger(typeof(Label))
				{
					Binding = new Binding("IsSelected"),
					Value = "True"
				};
				labelSelectedTrigger.Setters.Add(new Setter
				{
					Property = Label.FontAttributesProperty,
					Value = FontAttributes.Bold
				});
				labelSelectedTrigger.Setters.Add(new Setter
				{
					Property = Label.TextColorProperty,
					Value = Color.White
				});
				label.Triggers.Add(labelSelectedTrigger);

				frame.Content = label;
				return frame;
			});
		}

		/// <summary>
		/// Returns the first match, from the page first and then from the application, or null when
		/// neither dictionary has the key.
		/// </summary>
		private object FindStaticResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}
	}
}
