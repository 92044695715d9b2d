/*
 * Builds the DataTemplate for the order cards in MyOrdersPage. Each cell is a Frame holding a
 * three-row grid: a photo spanning every row on the left, then name and date, then order number,
 * description and a rating link, then an action button and the total. Every field is bound by name
 * to the item's properties. The two taps, QualifyCommand and TimelineCommand, are bound to the
 * page with the item as their parameter. Colors and styles are read from
 * Application.Current.Resources when each cell is created, so a later change to those resources
 * only affects cells created after it.
 */
using NodaTime;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Velnobex.Models;
using Velnobex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
	public partial class MyOrdersPage : PopupPage
	{
		private DataTemplate CreateMyVisits()
		{
			// The factory runs once for each cell the list creates. Each cell gets its own view
			// tree and takes its binding context from the item it displays.
			DataTemplate dataTemplate = new DataTemplate(() =>
			{
				// The first column is fixed at 100 units so it holds the 100×100 photo. The second
				// is fixed at 150 and the third takes the remaining width.
				var grid = new Xamarin.Forms.Grid
				{
					RowSpacing = 5,
					RowDefinitions =
					{
						new RowDefinition{ Height = new GridLength(1, GridUnitType.Auto)},
						new RowDefinition{ Height = new GridLength(1, GridUnitType.Auto)},
						new RowDefinition{ Height = new GridLength(1, GridUnitType.Auto)}
					},
					ColumnDefinitions =
					{
						new ColumnDefinition{Width = new GridLength(100) },
						new ColumnDefinition{ Width = new GridLength(150) },
						new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
					}
				};

				var card = new Frame
				{
					Padding = new Thickness(10),
					Margin = new Thickness(0),
					BorderColor = (Color)Application.Current.Resources["GrayVelnobex"],
					CornerRadius = 5,
					HasShadow = false,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};

				// AspectFill crops the photo to fill the square. The frame around it clips the
				// photo to its 5-unit rounded corners.
				var img_foto = new FFImageLoading.Forms.CachedImage()
				{
					HeightRequest = 100,
					WidthRequest = 100,
					Aspect = Aspect.AspectFill,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.CenterAndExpand
				};
				img_foto.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("foto"));

				var firstImage = new Frame
				{
					Padding = new Thickness(0, 0, 0, 0),
					Content = img_foto,
					CornerRadius = 5,
					HasShadow = false,
					IsClippedToBounds = true
				};
				Grid.SetColumn(firstImage, 0);
				Grid.SetRow(firstImage, 0);
				// Spanning all three rows keeps the photo beside the whole text block instead of
				// only the first line.
				Grid.SetRowSpan(firstImage, 3);

				var gridNombre = new Xamarin.Forms.Grid();
				Grid.SetColumn(gridNombre, 1);
				Grid.SetRow(gridNombre, 0);
				Grid.SetColumnSpan(gridNombre, 3);

				// The name and the date share one grid cell. The name's 30-unit right margin
				// matches the date's 30-unit width, so a long name is truncated before it runs
				// under the date.
				var txt_nombre = new Label()
				{
					MaxLines = 1,
					LineBreakMode = LineBreakMode.TailTruncation,
					FontSize = 14,
					Margin = new Thickness(0, 0, 30, 0),
					TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"],
					VerticalTextAlignment = TextAlignment.Center,
					Style = (Style)Application.Current.Resources["Label-Palanquin-Bold"]
				};
				txt_nombre.SetBinding(Label.TextProperty, new Binding("sucursal", mode: BindingMode.TwoWay));

				gridNombre.Children.Add(txt_nombre);

				var txt_fecha = new Label()
				{
					FontSize = 11,
					WidthRequest = 30,
					TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"],
					HorizontalOptions = LayoutOptions.EndAndExpand,
					Style = (Style)Application.Current.Resources["Label-Palanquin-Regular"],
				};
				// Only the two-digit day and month are shown, with no year, in the width reserved
				// on the right.
				txt_fecha.SetBinding(Label.TextProperty, new Binding("fechaCreacion", stringFormat: "{0:dd/MM}"));

				gridNombre.Children.Add(txt_fecha);

				var gridCalificado = new StackLayout()
				{
					Orientation = StackOrientation.Horizontal
				};
				Grid.SetColumn(gridCalificado, 1);
				Grid.SetRow(gridCalificado, 1);
				Grid.SetColumnSpan(gridCalificado, 3);

				var stackPedido = new StackLayout()
				{
					Spacing = 3
				};

				var txt_pedido = new Label()
				{
					Margin = new Thickness(0, -8, 0, 0),
					FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
					TextColor = (Color)Application.Current.Resources["GrayOxfordVelnobex"],
					Style = (Style)Application.Current.Resources["Label-Palanquin-Bold"]
				};
				// For an order whose ID is 42, this shows "Pedido 42".
				txt_pedido.SetBinding(Label.TextProperty, new Binding("ID", stringFormat: "Pedido {0}"));

				stackPedido.Children.Add(txt_pedido);

				// The negative top margins here and on the order number pull both lines up, so the
				// text sits tightly under the name row.
				var txt_descripcion = new Label()
				{
					FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
					LineBreakMode = LineBreakMode.TailTruncation,
					Margin = new Thickness(0, -6, 0, 0),
					WidthRequest = 160,
					MaxLines = 1,
					TextColor = (Color)Application.Current.Resources["GrayOxfordVelnobex"],
					Style = (Style)Application.Current.Resources["Label-Palanquin-Regular"]
				};
				txt_descripcion.SetBinding(Label.TextProperty, new Binding("descripcion", mode: BindingMode.TwoWay));

				stackPedido.Children.Add(txt_descripcion);

				gridCalificado.Children.Add(stackPedido);

				var lblCalificar = new Label()
				{
					Text = "Calificar",
					HorizontalOptions = LayoutOptions.EndAndExpand,
					FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
					TextColor = (Color)Application.Current.Resources["GreenVelnobex"],
					HorizontalTextAlignment = TextAlignment.End,
					Style = (Style)Application.Current.Resources["Label-Palanquin-Regular"],
				};
				// The rating link is visible only when the item's IsPast is true.
				lblCalificar.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPast"));

				var tapCalificar = new TapGestureRecognizer
				{
					NumberOfTapsRequired = 1
				};
				// With source set to this, the command is resolved on the page instead of on the
				// item. The "." binding passes the whole item as the parameter, so the page knows
				// which order was tapped.
				tapCalificar.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("QualifyCommand", source: this));
				tapCalificar.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

				lblCalificar.GestureRecognizers.Add(tapCalificar);

				gridCalificado.Children.Add(lblCalificar);

				grid.Children.Add(firstImage);
				grid.Children.Add(gridNombre);
				grid.Children.Add(gridCalificado);

				var gridShare = new StackLayout()
				{
					VerticalOptions = LayoutOptions.EndAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Orientation = StackOrientation.Horizontal
				};
				Grid.SetColumn(gridShare, 1);
				Grid.SetRow(gridShare, 2);
				Grid.SetColumnSpan(gridShare, 3);

				var btnVisit = new Button
				{
					FontSize = 10,
					Padding = new Thickness(0),
					TextColor = Color.White,
					HeightRequest = 30,
					WidthRequest = 100,
					BackgroundColor = (Color)Application.Current.Resources["GreenVelnobex"],
					VerticalOptions = LayoutOptions.EndAndExpand,
					CornerRadius = Device.RuntimePlatform == Device.iOS ? 15 : Device.RuntimePlatform == Device.Android ? 18 : 0
				};
				// The button text comes from the item's Text property, so each order can label its
				// own action.
				btnVisit.SetBinding(Button.TextProperty, new Binding("Text", mode: BindingMode.TwoWay));
				btnVisit.SetBinding(Button.CommandProperty, new Binding("TimelineCommand", source: this));
				btnVisit.SetBinding(Button.CommandParameterProperty, new Binding("."));

				gridShare.Children.Add(btnVisit);

				var txt_total = new Label()
				{
					FontSize = 12,
					TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"],
					Style = (Style)Application.Current.Resources["Label-Palanquin-Bold"],
					HorizontalOptions = LayoutOptions.EndAndExpand,
					HorizontalTextAlignment = TextAlignment.End
				};
				// The total is formatted as currency using the current culture's symbol and
				// decimal rules.
				txt_total.SetBinding(Label.TextProperty, new Binding("total", stringFormat: "{0:C}"));

				gridShare.Children.Add(txt_total);
				grid.Children.Add(gridShare);

				card.Content = grid;

				// Wrapping the card in a ViewCell is what lets a list-based control use this
				// template.
				return new ViewCell()
				{
					View = card
				};
			});

			return dataTemplate;
		}
	}
}
