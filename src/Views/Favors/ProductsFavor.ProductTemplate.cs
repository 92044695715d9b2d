/*
 * Builds one product row in code: a rounded frame holding a four-column grid with an icon or
 * picture, the product name, and edit and delete buttons. Row properties bind to the item's
 * binding context. The two button commands bind to an object named "products", and the glyph texts
 * come from resources; both are found by searching parentValues in order. parentValues must
 * therefore be set before LoadDataTemplate runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Velnobex.Views.Favors
{
	public partial class ProductsFavor : ContentPage {
		private sealed partial class ProductTemplate {
			/// <summary>
			/// Enclosing objects searched first to last by both lookup helpers; the first match
			/// wins.
			/// </summary>
			internal object[] parentValues;
			internal object LoadDataTemplate () {
				var frame = new Frame ();
				var grid = new Grid ();
				var iconLabel = new Label ();
				var imageSelected = new Image ();
				var nameLabel = new Label ();
				var editButton = new Button ();
				var deleteButton = new Button ();

				// Each call attaches a fresh scope to its own frame, so every row can register
				// "imageSelected" without clashing with the other rows.
				INameScope nameScope = new NameScope ();
				NameScope.SetNameScope (frame, nameScope);
				nameScope.RegisterName ("imageSelected", imageSelected);
				// Defaults StyleId to the registered name, but only when it is unset.
				if (imageSelected.StyleId == null)
					imageSelected.StyleId = "imageSelected";

				frame.Padding = new Thickness (10, 0, 0, 0);
				frame.Margin = new Thickness (0, 5, 0, 0);
				frame.SetBinding (VisualElement.OpacityProperty, "OpacityFrame");
				frame.CornerRadius = 10f;
				frame.HeightRequest = 40d;
				// Android gets a shadow, iOS gets a gray border, and other platforms keep the
				// default border colour.
				frame.HasShadow = Device.RuntimePlatform == Device.Android;
				frame.BorderColor = Device.RuntimePlatform == Device.iOS ? Color.Gray : default (Color);

				grid.HorizontalOptions = LayoutOptions.FillAndExpand;
				// Three fixed 30-unit columns hold the picture and the two buttons; the star
				// column gives the name whatever width remains.
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = 30 });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = 30 });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = 30 });

				// The icon and the picture share column 0; the VisibleIcon and VisibleImage
				// bindings decide which one shows.
				Grid.SetColumn (iconLabel, 0);
				iconLabel.Text = (string)FindResource ("pictureOutline");
				iconLabel.FontFamily = "fontelloFavores";
				iconLabel.TextColor = Color.Gray;
				iconLabel.SetBinding (VisualElement.IsVisibleProperty, "VisibleIcon");
				iconLabel.FontSize = 25d;
				iconLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
				grid.Children.Add (iconLabel);

				Grid.SetColumn (imageSelected, 0);
				imageSelected.SetBinding (Image.SourceProperty, "FotoSource");
				imageSelected.SetBinding (VisualElement.IsVisibleProperty, "VisibleImage");
				imageSelected.HeightRequest = 30d;
				imageSelected.WidthRequest = 30d;
				imageSelected.VerticalOptions = LayoutOptions.CenterAndExpand;
				grid.Children.Add (imageSelected);

				Grid.SetColumn (nameLabel, 1);
				nameLabel.LineBreakMode = LineBreakMode.TailTruncation;
				nameLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
				nameLabel.MaxLines = 1;
				nameLabel.Padding = new Thickness (0);
				nameLabel.SetBinding (Label.TextProperty, "NombreUI");
				nameLabel.FontSize = 12d;
				nameLabel.TextColor = Color.Black;
				grid.Children.Add (nameLabel);

				editButton.Text = (string)FindResource ("edit");
				editButton.FontSize = 20d;
				Grid.SetColumn (editButton, 2);
				editButton.SetBinding (VisualElement.IsEnabledProperty, "EnabledFrame");
				// The command comes from the element named "products", not from the row's item;
				// "." passes the row's item itself as the parameter.
				editButton.SetBinding (Button.CommandProperty, new Binding ("EditProductCommand", source: FindReference ("products")));
				editButton.SetBinding (Button.CommandParameterProperty, ".");
				editButton.FontFamily = "fontelloFavores";
				editButton.TextColor = Color.Gray;
				editButton.CornerRadius = 100;
				editButton.BackgroundColor = Color.White;
				editButton.WidthRequest = 30d;
				editButton.VerticalOptions = LayoutOptions.CenterAndExpand;
				editButton.HeightRequest = 30d;
				editButton.Padding = new Thickness (0);
				grid.Children.Add (editButton);

				deleteButton.Text = (string)FindResource ("trash");
				deleteButton.FontSize = 20d;
				Grid.SetColumn (deleteButton, 3);
				deleteButton.SetBinding (VisualElement.IsEnabledProperty, "EnabledFrame");
				deleteButton.SetBinding (Button.CommandProperty, new Binding ("DeleteProductCommand", source: FindReference ("products")));
				deleteButton.SetBinding (Button.CommandParameterProperty, ".");
				deleteButton.FontFamily = "fontelloFavores";
				deleteButton.TextColor = Color.Gray;
				deleteButton.CornerRadius = 100;
				deleteButton.BackgroundColor = Color.White;
				deleteButton.WidthRequest = 30d;
				deleteButton.VerticalOptions = LayoutOptions.CenterAndExpand;
				deleteButton.HeightRequest = 30d;
				deleteButton.Padding = new Thickness (0);
				grid.Children.Add (deleteButton);

				frame.Content = grid;
				return frame;
			}

			/// <summary>
			/// Checks each VisualElement's own Resources in parentValues order, then falls back to
			/// the application dictionary, whose indexer throws if the key is missing.
			/// </summary>
			object FindResource (string key) {
				foreach (var parent in parentValues) {
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue (key, out var value))
						return value;
				}
				return Application.Current.Resources[key];
			}

			/// <summary>
			/// Parents without a name scope are skipped; the method returns null when no scope
			/// holds the name.
			/// </summary>
			object FindReference (string name) {
				foreach (var parent in parentValues) {
					if (parent is BindableObject bindable) {
						var found = NameScope.GetNameScope (bindable)?.FindByName (name);
						if (found != null)
							return found;
					}
				}
				return null;
			}
		}
	}
}
