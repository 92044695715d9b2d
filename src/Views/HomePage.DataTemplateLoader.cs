/*
 * Builds, in code, the cell used for each row of a list on the home page. The cell is a rounded
 * card holding a three-column, five-row grid of images, labels, an animation and a button, each
 * bound to a property of the row's item. `LoadDataTemplate` resolves static resources through
 * `LookupResource` and named elements through `LookupReference`. Both lookups search
 * `parentValues` first, so that field must be assigned before any template is loaded.
 */
namespace Velnobex.Views
{
    using System.Collections.Generic;

    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    using FFImageLoading.Svg.Forms;
    using FFImageLoading.Forms;
    using Lottie.Forms;

    public partial class HomePage : ContentPage
    {
        private sealed partial class ts
        {
            /// <summary>
            /// Objects searched in array order by both lookups, where the first match wins; a null
            /// array makes their `foreach` throw `NullReferenceException`.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Every call builds a new control tree, so each row gets its own controls; the
            /// path-based bindings resolve against whatever `BindingContext` the cell receives.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                var card = new Frame();
                card.Padding = new Thickness(8d);
                card.Margin = new Thickness(10d, 5d, 10d, 5d);
                card.HorizontalOptions = LayoutOptions.FillAndExpand;
                card.CornerRadius = 5f;
                // The cast throws `InvalidCastException` if the resource under this key is not a
                // `Color`, and `LookupResource` throws `KeyNotFoundException` if the key is
                // absent.
                card.BorderColor = (Color)LookupResource("GrayVelnobex");
                card.IsClippedToBounds = true;
                // The card gets a shadow on Android only; every other platform gets `false`.
                card.HasShadow = Device.RuntimePlatform == Device.Android;

                var grid = new Grid();
                grid.RowSpacing = 2d;
                // The columns are auto width for the image, star width for the text taking what
                // remains, and a fixed 30 units for the animation.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30d) });
                // All five rows size to content; the image frames below span all five, so the
                // rows' combined height and the 100-unit image set the card's height.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var photoFrame = new Frame();
                photoFrame.Padding = new Thickness(0d, 0d, 0d, 0d);
                photoFrame.VerticalOptions = LayoutOptions.CenterAndExpand;
                photoFrame.CornerRadius = 12f;
                Grid.SetColumn(photoFrame, 0);
                Grid.SetRow(photoFrame, 0);
                Grid.SetRowSpan(photoFrame, 5);
                photoFrame.HasShadow = false;
                photoFrame.IsClippedToBounds = true;

                var photo = new SvgCachedImage();
                photo.SetBinding(CachedImage.SourceProperty, new Binding("foto_uri", BindingMode.OneWay));
                photo.HeightRequest = 100d;
                photo.WidthRequest = 100d;
                photo.DownsampleToViewSize = true;
                photo.Aspect = Aspect.AspectFill;
                photo.VerticalOptions = LayoutOptions.CenterAndExpand;
                photo.HorizontalOptions = LayoutOptions.CenterAndExpand;
                photoFrame.Content = photo;
                grid.Children.Add(photoFrame);

                // This frame sits in the same cell as `photoFrame` and is added after it, so it
                // draws on top; its bound opacity decides how much the fixed image covers the
                // photo.
                var closedFrame = new Frame();
                closedFrame.Padding = new Thickness(0d, 0d, 0d, 0d);
                closedFrame.VerticalOptions = LayoutOptions.CenterAndExpand;
                // No mode is given here, so the property's default binding mode applies, unlike
                // the explicit `OneWay` bindings elsewhere.
                closedFrame.SetBinding(VisualElement.OpacityProperty, new Binding("OpacityImage"));
                closedFrame.CornerRadius = 12f;
                Grid.SetColumn(closedFrame, 0);
                Grid.SetRow(closedFrame, 0);
                Grid.SetRowSpan(closedFrame, 5);
                closedFrame.BackgroundColor = Color.Transparent;
                closedFrame.HasShadow = false;
                closedFrame.IsClippedToBounds = true;

                var closedImage = new Image();
                // This source is a fixed file name, not bound, so every row shows the same overlay
                // image.
                closedImage.Source = ImageSource.FromFile("close");
                closedImage.HeightRequest = 100d;
                closedImage.WidthRequest = 100d;
                closedImage.Aspect = Aspect.AspectFill;
                closedImage.VerticalOptions = LayoutOptions.CenterAndExpand;
                closedImage.HorizontalOptions = LayoutOptions.CenterAndExpand;
                closedFrame.Content = closedImage;
                grid.Children.Add(closedFrame);

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, new Binding("sucursal", BindingMode.OneWay));
                Grid.SetColumn(nameLabel, 1);
                nameLabel.HeightRequest = 12d;
                Grid.SetRow(nameLabel, 0);
                // The width request, together with the single line and tail truncation, keeps long
                // text from wrapping into the rows below.
                nameLabel.WidthRequest = 220d;
                nameLabel.MaxLines = 1;
                nameLabel.LineBreakMode = LineBreakMode.TailTruncation;
                nameLabel.FontSize = 15d;
                nameLabel.TextColor = (Color)LookupResource("NavyBlueVelnobex");
                nameLabel.Style = (Style)LookupResource("Label-Palanquin-Bold");
                nameLabel.VerticalTextAlignment = TextAlignment.Center;
                grid.Children.Add(nameLabel);

                var animation = new AnimationView();
                animation.SetBinding(AnimationView.AnimationProperty, new Binding("AnimationNegocio", BindingMode.OneWay));
                Grid.SetColumn(animation, 2);
                // `AutoPlay` and `Loop` make whatever animation the binding supplies start on its
                // own and repeat.
                animation.AutoPlay = true;
                animation.Loop = true;
                Grid.SetRow(animation, 0);
                animation.HorizontalOptions = LayoutOptions.EndAndExpand;
                animation.HeightRequest = 40d;
                animation.WidthRequest = 40d;
                grid.Children.Add(animation);

                var addressLabel = new Label();
                addressLabel.SetBinding(Label.TextProperty, new Binding("direccion", BindingMode.OneWay));
                Grid.SetColumn(addressLabel, 1);
                Grid.SetRow(addressLabel, 1);
                addressLabel.MaxLines = 1;
                addressLabel.LineBreakMode = LineBreakMode.TailTruncation;
                // Spanning columns 1 and 2 lets this row use the space under the animation.
                Grid.SetColumnSpan(addressLabel, 2);
                addressLabel.FontSize = 11d;
                addressLabel.Opacity = 0.5;
                addressLabel.TextColor = (Color)LookupResource("NavyBlueVelnobex");
                addressLabel.Style = (Style)LookupResource("Label-Palanquin-Regular");
                addressLabel.VerticalTextAlignment = TextAlignment.Start;
                grid.Children.Add(addressLabel);

                var preparationLabel = new Label();
                preparationLabel.SetBinding(Label.TextProperty, new Binding("tiempoPreparacion", BindingMode.OneWay));
                Grid.SetColumn(preparationLabel, 1);
                Grid.SetRow(preparationLabel, 2);
                Grid.SetColumnSpan(preparationLabel, 2);
                preparationLabel.FontSize = 11d;
                // The negative top margin pulls the label up against the row above, on top of the
                // grid's 2-unit `RowSpacing`.
                preparationLabel.Margin = new Thickness(0d, -5d, 0d, 0d);
                preparationLabel.Opacity = 0.5;
                preparationLabel.TextColor = (Color)LookupResource("NavyBlueVelnobex");
                preparationLabel.Style = (Style)LookupResource("Label-Palanquin-Regular");
                grid.Children.Add(preparationLabel);

                var ratingLayout = new StackLayout();
                ratingLayout.Padding = new Thickness(0d);
                Grid.SetColumn(ratingLayout, 1);
                Grid.SetColumnSpan(ratingLayout, 2);
                ratingLayout.Margin = new Thickness(0d, -2d, 0d, 0d);
                Grid.SetRow(ratingLayout, 3);
                ratingLayout.Orientation = StackOrientation.Horizontal;
                ratingLayout.Spacing = 1d;

                // Each star image binds to its own item property, so the item chooses every star's
                // image; the array order sets the left-to-right order.
                foreach (var starPath in new[] { "star1", "star2", "star3", "star4", "star5" })
                {
                    var star = new Image();
                    star.SetBinding(Image.SourceProperty, new Binding(starPath, BindingMode.OneWay));
                    star.HeightRequest = 15d;
                    star.WidthRequest = 15d;
                    star.VerticalOptions = LayoutOptions.CenterAndExpand;
                    ratingLayout.Children.Add(star);
                }

                var ratingLabel = new Label();
                ratingLabel.SetBinding(Label.TextProperty, new Binding("calificacionText", BindingMode.OneWay));
                ratingLabel.FontSize = 11d;
                ratingLabel.TextColor = (Color)LookupResource("NavyBlueVelnobex");
                ratingLabel.Style = (Style)LookupResource("Label-Palanquin-Regular");
                ratingLabel.VerticalTextAlignment = TextAlignment.Center;
                // The rating text is added after the five stars, so it appears to their right in
                // the horizontal stack.
                ratingLayout.Children.Add(ratingLabel);
                grid.Children.Add(ratingLayout);

                var distanceLayout = new StackLayout();
                Grid.SetColumn(distanceLayout, 1);
                Grid.SetColumnSpan(distanceLayout, 2);
                Grid.SetRow(distanceLayout, 4);
                distanceLayout.Orientation = StackOrientation.Horizontal;

                var distanceLabel = new Label();
                // The format string wraps the raw value; for example, a `distancia` of 2.5
                // displays as "Distancia 2.5 km".
                distanceLabel.SetBinding(Label.TextProperty, new Binding("distancia", BindingMode.OneWay, stringFormat: "Distancia {0} km"));
                distanceLabel.FontSize = 11d;
                distanceLabel.Opacity = 0.5;
                distanceLabel.VerticalTextAlignment = TextAlignment.Start;
                distanceLabel.Margin = new Thickness(0d, -5d, 0d, 0d);
                distanceLabel.TextColor = (Color)LookupResource("NavyBlueVelnobex");
                distanceLabel.Style = (Style)LookupResource("Label-Palanquin-Regular");
                distanceLayout.Children.Add(distanceLabel);

                var viewButton = new Button();
                viewButton.Text = "Ver";
                viewButton.Padding = new Thickness(-1d);
                viewButton.FontSize = 11d;
                viewButton.WidthRequest = 80d;
                viewButton.HeightRequest = 28d;
                viewButton.TextColor = Color.White;
                // The command comes from the element named "this", found through
                // `LookupReference`, rather than from the row item, so one command serves all
                // rows.
                viewButton.SetBinding(Button.CommandProperty, new Binding("InfoSucursalCommand", source: LookupReference("this")));
                // The "." path passes the row's own `BindingContext`, the item, as the command
                // parameter.
                viewButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                viewButton.BackgroundColor = (Color)LookupResource("GreenVelnobex");
                // `EndAndExpand` pushes the button to the far end of the horizontal stack, away
                // from the distance label.
                viewButton.HorizontalOptions = LayoutOptions.EndAndExpand;

                // The radius depends on the platform: 18 on Android, 15 on iOS, and 0 anywhere
                // else.
                int cornerRadius = 0;
                if (Device.RuntimePlatform == Device.Android)
                    cornerRadius = 18;
                else if (Device.RuntimePlatform == Device.iOS)
                    cornerRadius = 15;
                viewButton.CornerRadius = cornerRadius;

                distanceLayout.Children.Add(viewButton);
                grid.Children.Add(distanceLayout);

                // The tree is assembled bottom-up: the grid goes into the card, the card into the
                // cell, and the cell is returned as `object`.
                card.Content = grid;
                cell.View = card;
                return cell;
            }

            /// <summary>
            /// Only entries that are `VisualElement`s are checked, each through its own
            /// `Resources`; others are skipped. For example, a key defined only at application
            /// level passes through the loop without a match and is returned from
            /// `Application.Current`.
            /// </summary>
            private object LookupResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value))
                        return value;
                }

                // When there is no current application, or it lacks the key, the method falls
                // through to the exception instead of returning null.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;

                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Entries that are not `BindableObject`s, or that have no name scope (the `?.` yields
            /// null), are skipped. The first element found under the name is returned; if none is
            /// found, the method returns null rather than throwing.
            /// </summary>
            private object LookupReference(string name)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        var scope = NameScope.GetNameScope(bindable);
                        var found = scope?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }

                return null;
            }
        }
    }
}
