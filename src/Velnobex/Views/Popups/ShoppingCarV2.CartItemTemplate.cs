/*
 * Builds the view for one shopping-cart item in ShoppingCarV2, along with small helpers the layout
 * reuses. Layout values are bound by name to the item's properties. Every command is resolved on
 * the shoppingCar object and receives the item as its parameter, so the edit, delete, quantity and
 * detail actions all go through one place. The helpers set platform-dependent shadow and corner
 * radius and look up colors and styles, first in the page's resources and then in the
 * application's. LoadCartItemTemplate returns a plain Frame rather than a cell.
 */
using System;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
	public partial class ShoppingCarV2 : Controls.PopUpRender
	{

		/// <summary>
		/// Only Android gets a shadow on the round buttons and on the extras frame.
		/// </summary>
		private static bool PlatformHasShadow => Device.RuntimePlatform == Device.Android;

		/// <summary>
		/// iOS gets 13, Android 100 and other platforms 0. On Android, 100 is far larger than the
		/// 15 and 25 sizes passed to CreateRoundButton.
		/// </summary>
		private static float PlatformCornerRadius =>
			Device.RuntimePlatform == Device.iOS ? 13f :
			Device.RuntimePlatform == Device.Android ? 100f : 0f;

		/// <summary>
		/// The page's dictionary is tried first through TryGetValue. Otherwise the application
		/// dictionary is read by indexer, and the result is cast to T either way.
		/// </summary>
		private T FindResource<T>(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return (T)value;
			return (T)Application.Current.Resources[key];
		}

		private TapGestureRecognizer CreateTap(string commandPath)
		{
			var tap = new TapGestureRecognizer();
			// The command comes from shoppingCar, not from the item. The "." binding below passes
			// the item itself as the parameter.
			tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: shoppingCar));
			tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
			return tap;
		}

		/// <summary>
		/// The size is applied as both height and width, so the frame is square. The padding is
		/// added evenly on all four sides around the content.
		/// </summary>
		private Frame CreateRoundButton(View content, double size, double padding)
		{
			var frame = new Frame
			{
				Padding = new Thickness(padding),
				IsClippedToBounds = true,
				HeightRequest = size,
				WidthRequest = size,
				BorderColor = FindResource<Color>("GrayVelnobex"),
				HasShadow = PlatformHasShadow,
				CornerRadius = PlatformCornerRadius,
				Content = content
			};
			return frame;
		}

		private CachedImage CreateCartIcon(string source, string commandPath)
		{
			var image = new CachedImage
			{
				Source = ImageSource.FromFile(source),
				HeightRequest = 20,
				WidthRequest = 20
			};
			image.GestureRecognizers.Add(CreateTap(commandPath));
			return image;
		}

		/// <summary>
		/// Produces one line made of a bold title span followed by a bound value span, for example
		/// "Comentario : " followed by the item's comentario text. The whole label is hidden when
		/// visiblePath is false.
		/// </summary>
		private Label CreateDetailLabel(string title, string valuePath, string visiblePath)
		{
			var titleSpan = new Span
			{
				Text = title,
				TextColor = FindResource<Color>("BlackVelnobex"),
				Style = FindResource<Style>("Label-Palanquin-Bold"),
				FontSize = 11
			};

			var valueSpan = new Span
			{
				TextColor = FindResource<Color>("GrayStrong"),
				FontSize = 11
			};
			valueSpan.SetBinding(Span.TextProperty, valuePath);

			var text = new FormattedString();
			text.Spans.Add(titleSpan);
			text.Spans.Add(valueSpan);

			var label = new Label
			{
				Style = FindResource<Style>("Label-Palanquin-Regular"),
				FormattedText = text
			};
			label.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
			return label;
		}

		private Frame LoadCartItemTemplate()
		{
			// There are five rows: auto, a fixed 50 for the description, then three auto rows. The
			// columns are auto, star and auto, so the middle column takes the width left by the
			// photo and the remove button.
			var grid = new Grid();
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			// Product photo
			var photo = new Image
			{
				HeightRequest = 100,
				WidthRequest = 100,
				Aspect = Aspect.AspectFill,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			photo.SetBinding(Image.SourceProperty, "foto");
			// Both the image and its frame are bound to imgExist. Without a photo, the frame and
			// its space collapse together.
			photo.SetBinding(VisualElement.IsVisibleProperty, "imgExist");

			var photoFrame = new Frame
			{
				Padding = new Thickness(0),
				CornerRadius = 8,
				HasShadow = false,
				IsClippedToBounds = true,
				Content = photo
			};
			photoFrame.SetBinding(VisualElement.IsVisibleProperty, "imgExist");
			Grid.SetColumn(photoFrame, 0);
			Grid.SetRow(photoFrame, 0);
			Grid.SetRowSpan(photoFrame, 3);
			grid.Children.Add(photoFrame);

			// Edit button and product name
			var editIcon = new SvgCachedImage
			{
				Source = new EmbeddedResourceImageSource(new Uri("resource://Velnobex.Svg.icon_edit_green.svg")),
				HeightRequest = 85,
				WidthRequest = 85
			};
			editIcon.GestureRecognizers.Add(CreateTap("DetailCommand"));

			var editFrame = CreateRoundButton(editIcon, 15, 8);
			// The edit button appears only when IsEditable is true. Tapping its icon calls
			// DetailCommand.
			editFrame.SetBinding(VisualElement.IsVisibleProperty, "IsEditable");

			var nameLabel = new Label
			{
				VerticalOptions = LayoutOptions.StartAndExpand,
				LineHeight = 0.8,
				MaxLines = 1,
				VerticalTextAlignment = TextAlignment.Start,
				Style = FindResource<Style>("Label-Palanquin-Bold"),
				TextColor = FindResource<Color>("BlackVelnobex"),
				FontSize = 12
			};
			nameLabel.SetBinding(Label.TextProperty, "nombre");

			var header = new StackLayout { Orientation = StackOrientation.Horizontal };
			header.Children.Add(editFrame);
			header.Children.Add(nameLabel);
			Grid.SetRow(header, 0);
			Grid.SetColumn(header, 1);
			grid.Children.Add(header);

			// Remove button
			var removeIcon = new Image
			{
				Source = ImageSource.FromFile("exit"),
				HeightRequest = 11,
				WidthRequest = 11,
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			removeIcon.GestureRecognizers.Add(CreateTap("DeleteCommand"));

			var removeLayout = new StackLayout { Padding = new Thickness(6) };
			// The tap is attached both to the 11×11 icon and to the layout around it. The 6-unit
			// padding gives a larger area that also calls DeleteCommand.
			removeLayout.GestureRecognizers.Add(CreateTap("DeleteCommand"));
			removeLayout.Children.Add(removeIcon);
			Grid.SetColumn(removeLayout, 2);
			Grid.SetRow(removeLayout, 0);
			grid.Children.Add(removeLayout);

			// Description
			var descriptionLabel = new Label
			{
				LineHeight = 0.7,
				MaxLines = 3,
				LineBreakMode = LineBreakMode.TailTruncation,
				TextColor = FindResource<Color>("GrayStrong"),
				FontSize = 11,
				Style = FindResource<Style>("Label-Palanquin-Regular")
			};
			descriptionLabel.SetBinding(Label.TextProperty, "descripcion");
			Grid.SetColumn(descriptionLabel, 1);
			Grid.SetRow(descriptionLabel, 1);
			// Spanning columns 1 and 2 lets the description use the width under the name and under
			// the remove button, up to three truncated lines.
			Grid.SetColumnSpan(descriptionLabel, 2);
			grid.Children.Add(descriptionLabel);

			// Price
			var priceLabel = new Label
			{
				TextColor = FindResource<Color>("NavyBlueVelnobex"),
				Style = FindResource<Style>("Label-Palanquin-Bold"),
				FontSize = 16,
				VerticalOptions = LayoutOptions.Start,
				Margin = new Thickness(0, 0, 0, 30)
			};
			// The price and the quantity controls share row 2. The price sits at the top with a
			// 30-unit bottom margin, while the quantity row is pushed to the bottom with
			// EndAndExpand.
			priceLabel.SetBinding(Label.TextProperty, new Binding("importe", stringFormat: "{0:C}"));
			Grid.SetColumn(priceLabel, 1);
			Grid.SetRow(priceLabel, 2);
			Grid.SetColumnSpan(priceLabel, 2);
			grid.Children.Add(priceLabel);

			// Quantity controls
			var lblNumOrder = new Label
			{
				StyleId = "lblNumOrder",
				TextColor = FindResource<Color>("GreenVelnobex"),
				FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
				VerticalTextAlignment = TextAlignment.Center,
				Style = FindResource<Style>("Label-Palanquin-Bold")
			};
			lblNumOrder.SetBinding(Label.TextProperty, "cantidad");

			var quantityLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.EndAndExpand,
				Spacing = 10,
				Margin = new Thickness(0, -6, 0, 0)
			};
			// The minus and plus icons become 25-unit round buttons with no padding, around the
			// bound quantity. They call RestCommand and SumCommand.
			quantityLayout.Children.Add(CreateRoundButton(CreateCartIcon("ic_rest", "RestCommand"), 25, 0));
			quantityLayout.Children.Add(lblNumOrder);
			quantityLayout.Children.Add(CreateRoundButton(CreateCartIcon("ic_sum", "SumCommand"), 25, 0));
			Grid.SetRow(quantityLayout, 2);
			Grid.SetColumn(quantityLayout, 1);
			Grid.SetColumnSpan(quantityLayout, 2);
			grid.Children.Add(quantityLayout);

			// Combo details link
			var detailsLabel = new Label
			{
				Text = "Ver detalles",
				FontSize = 13,
				TextColor = FindResource<Color>("GreenVelnobex"),
				VerticalOptions = LayoutOptions.CenterAndExpand,
				TextDecorations = TextDecorations.Underline
			};
			detailsLabel.SetBinding(VisualElement.IsVisibleProperty, "IsCombo");
			// This link uses the XamEffects tap command instead of a gesture recognizer. It is
			// shown only when IsCombo is true.
			detailsLabel.SetBinding(XamEffects.Commands.TapProperty, new Binding("SeeDetailsCommand", source: shoppingCar));
			detailsLabel.SetBinding(XamEffects.Commands.TapParameterProperty, ".");
			Grid.SetRow(detailsLabel, 2);
			Grid.SetColumn(detailsLabel, 2);
			grid.Children.Add(detailsLabel);

			// Extras and comment
			var descriptionLayout = new StackLayout { Spacing = -1 };
			descriptionLayout.Children.Add(CreateDetailLabel("Complementos : ", "complementos", "HasComplementos"));
			descriptionLayout.Children.Add(CreateDetailLabel("Comentario : ", "comentario", "HasComentario"));

			var descriptionFrame = new Frame
			{
				BackgroundColor = Color.Transparent,
				Padding = new Thickness(1),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				IsClippedToBounds = true,
				HasShadow = PlatformHasShadow,
				Content = descriptionLayout
			};
			// The extras frame spans all three columns in row 3 and is shown when ShowDescription
			// is true. Each label inside it also hides itself through HasComplementos or
			// HasComentario.
			descriptionFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowDescription");
			Grid.SetColumn(descriptionFrame, 0);
			Grid.SetColumnSpan(descriptionFrame, 3);
			Grid.SetRow(descriptionFrame, 3);
			grid.Children.Add(descriptionFrame);

			return new Frame
			{
				Padding = new Thickness(10),
				HasShadow = false,
				BorderColor = Color.FromHex("#EFEFEF"),
				Content = grid
			};
		}
	}
}
