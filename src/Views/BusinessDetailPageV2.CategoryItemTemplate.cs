/*
 * Supplies a code-built item template for the page's category selector, in which each item shows
 * its Categoria text over a thin underline. Style and colour lookups go through FindResource,
 * which prefers the page's own resources. Every visual change on selection comes from DataTriggers
 * on the item's IsSelected value, not from code.
 */
using Velnobex.Controls;
using Velnobex.Effects;
using Velnobex.Helpers;
using Velnobex.Services;
using Velnobex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Velnobex.Views
{
    public partial class BusinessDetailPage2 : ContentPage
    {
       
	
		public BusinessDetailPage2 ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// Looks in the page dictionary first, so a page-level key overrides the application one. A
		/// key missing from both makes the Application.Current.Resources indexer throw.
		/// </summary>
		private object FindResource (string key)
		{
			if (Resources != null && Resources.TryGetValue (key, out var value))
				return value;
			return Application.Current.Resources[key];
		}

		private DataTemplate CreateCategoryItemTemplate ()
		{
			return new DataTemplate (() =>
			{
				var layout = new StackLayout
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Spacing = 0
				};

				var label = new Label
				{
					Margin = new Thickness (10, 0),
					Style = (Style)FindResource ("Label-Palanquin-Regular"),
					TextColor = (Color)FindResource ("BlueText"),
					HorizontalTextAlignment = TextAlignment.Center
				};
				label.SetBinding (Label.TextProperty, "Categoria");

				// Selected items switch to bold navy text; unselected items keep the BlueText
				// colour set above.
				var labelSelectedTrigger = new DataTrigger (typeof (Label))
				{
					Binding = new Binding ("IsSelected"),
					Value = "True"
				};
				labelSelectedTrigger.Setters.Add (new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
				labelSelectedTrigger.Setters.Add (new Setter { Property = Label.TextColorProperty, Value = FindResource ("NavyBlueVelnobex") });
				label.Triggers.Add (labelSelectedTrigger);
				layout.Children.Add (label);

				var underline = new BoxView
				{
					HeightRequest = 1,
					BackgroundColor = (Color)FindResource ("NavyBlueVelnobex"),
					HorizontalOptions = LayoutOptions.FillAndExpand
				};

				// Together the two underline triggers give a 1-unit gray line when unselected and
				// a 2-unit line in the base navy colour when selected.
				var underlineUnselectedTrigger = new DataTrigger (typeof (BoxView))
				{
					Binding = new Binding ("IsSelected"),
					Value = "False"
				};
				underlineUnselectedTrigger.Setters.Add (new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource ("GrayVelnobex") });
				underline.Triggers.Add (underlineUnselectedTrigger);

				var underlineSelectedTrigger = new DataTrigger (typeof (BoxView))
				{
					Binding = new Binding ("IsSelected"),
					Value = "True"
				};
				underlineSelectedTrigger.Setters.Add (new Setter { Property = VisualElement.HeightRequestProperty, Value = 2d });
				underline.Triggers.Add (underlineSelectedTrigger);
				layout.Children.Add (underline);

				return layout;
			});
		}
	}
}
