/*
 * Builds the branch logo template: a 63 by 63 circular image of foto_uri inside a bordered frame.
 * A tap on the frame runs the page's SucursalCommand with the item, and its margin comes from
 * ScreenHeight through ThicknessConverter, both resources found by FindStaticResource.
 */
using System.Collections.Concurrent;
using ImageCircle.Forms.Plugin.Abstractions;
using Lottie.Forms;
using Velnobex.Behaviors;
using Velnobex.Controls;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.ViewModels;
using Velnobex.ViewModels.Redesign;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace Velnobex.Views.Redesign
{
	public partial class Home : ContentPage
	{

		private DataTemplate CreateSucursalTemplate()
		{
			return new DataTemplate(() =>
			{
				var imgSuc = new CircleImage
				{
					StyleId = "imgSuc",
					HeightRequest = 63,
					Margin = new Thickness(2),
					WidthRequest = 63,
					Aspect = Aspect.AspectFill
				};
				imgSuc.SetBinding(Image.SourceProperty, "foto_uri");

				var tap = new TapGestureRecognizer();
				tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SucursalCommand", source: this));
				tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

				// The frame has a shadow only on Android.
				var frame = new Frame
				{
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					CornerRadius = 8,
					BorderColor = (Color)FindStaticResource("GrayVelnobex"),
					Padding = new Thickness(5),
					VerticalOptions = LayoutOptions.CenterAndExpand,
					IsClippedToBounds = true,
					HasShadow = Device.RuntimePlatform == Device.Android,
					Content = imgSuc
				};
				frame.SetBinding(View.MarginProperty, new Binding("ScreenHeight", converter: (IValueConverter)FindStaticResource("ThicknessConverter")));
				frame.GestureRecognizers.Add(tap);

				var layout = new StackLayout
				{
					Padding = new Thickness(0, 3),
					Orientation = StackOrientation.Horizontal
				};
				layout.Children.Add(frame);
				return layout;
			});
		}

		/// <summary>
		/// Page resources win over application resources; a key found in neither gives null.
		/// </summary>
		private object FindStaticResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}
	}
}
