/*
 * Builds a list-row template in code: a rounded Frame holding a three-column Grid with either an
 * icon label or a bound image, then a bound name and a bound quantity. Styles and the icon text
 * come from FindResource, which searches the elements in parentValues before the application
 * resources. The card gets its own name scope so the image can be looked up by name.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Velnobex.Views.Favors
{
    public partial class ResumeFavor : Rg.Plugins.Popup.Pages.PopupPage
    {
        private sealed partial class ang
        {
            /// <summary>
            /// Elements searched in array order for resources; it must be filled before
            /// LoadDataTemplate runs, because FindResource iterates it.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Each call returns a new, independent card, and its bindings resolve against whatever
            /// BindingContext the card later receives.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var card = new Frame();
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(card, nameScope);

                var grid = new Grid();
                // The first column is fixed at 30, matching the 30x30 image, and the other two
                // columns size to their content.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // The icon label and the image share column 0, and the VisibleIcon and
                // VisibleImage bindings decide which one shows.
                var iconLabel = new Label();
                Grid.SetColumn(iconLabel, 0);
                iconLabel.Text = (string)FindResource("pictureOutline");
                iconLabel.FontFamily = "fontelloFavores";
                iconLabel.TextColor = Color.Gray;
                iconLabel.SetBinding(VisualElement.IsVisibleProperty, "VisibleIcon");
                iconLabel.FontSize = 25;
                iconLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                grid.Children.Add(iconLabel);

                var imageSelected = new Image();
                Grid.SetColumn(imageSelected, 0);
                imageSelected.SetBinding(Image.SourceProperty, "FotoSource");
                imageSelected.SetBinding(VisualElement.IsVisibleProperty, "VisibleImage");
                imageSelected.HeightRequest = 30;
                imageSelected.WidthRequest = 30;
                imageSelected.VerticalOptions = LayoutOptions.CenterAndExpand;
                grid.Children.Add(imageSelected);

                var nameLabel = new Label();
                Grid.SetColumn(nameLabel, 1);
                nameLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                nameLabel.LineBreakMode = LineBreakMode.TailTruncation;
                nameLabel.Padding = new Thickness(5);
                nameLabel.SetBinding(Label.TextProperty, "Nombre");
                nameLabel.FontSize = 12;
                nameLabel.Style = (Style)FindResource("Label-Palanquin-Bold");
                grid.Children.Add(nameLabel);

                var quantityLabel = new Label();
                Grid.SetColumn(quantityLabel, 2);
                quantityLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                quantityLabel.LineBreakMode = LineBreakMode.TailTruncation;
                // The left margin of -10 pulls the quantity toward the name, offsetting the name
                // label's padding of 5.
                quantityLabel.Margin = new Thickness(-10, 0, 0, 0);
                quantityLabel.Padding = new Thickness(0, 5, 0, 5);
                quantityLabel.SetBinding(Label.TextProperty, "cantidadUI");
                quantityLabel.FontSize = 12;
                quantityLabel.TextColor = Color.Black;
                quantityLabel.Style = (Style)FindResource("Label-Palanquin-Bold");
                grid.Children.Add(quantityLabel);

                // Registering the image in the card's scope lets FindByName on the card return it;
                // StyleId is filled in only if nothing set it already.
                nameScope.RegisterName("imageSelected", imageSelected);
                if (imageSelected.StyleId == null)
                {
                    imageSelected.StyleId = "imageSelected";
                }

                card.Padding = new Thickness(10, 0, 0, 0);
                card.Margin = new Thickness(0);
                card.CornerRadius = 10f;
                card.HeightRequest = 40;
                // Android gets a shadow and iOS gets a gray border; other platforms get neither.
                card.HasShadow = Device.RuntimePlatform == Device.Android;
                card.BorderColor = Device.RuntimePlatform == Device.iOS ? Color.Gray : default(Color);
                card.Content = grid;
                return card;
            }

            private object FindResource(string key)
            {
                // The first parent whose Resources holds the key wins, and the application
                // dictionary is the fallback, with no handling here for a key missing there too.
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value))
                    {
                        return value;
                    }
                }
                return Application.Current.Resources[key];
            }
        }
    }
}
