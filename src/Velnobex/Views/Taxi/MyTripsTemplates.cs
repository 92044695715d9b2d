/*
 * Builds in code the two item templates of the MyTrips page: one for each tab of the selector and
 * one for each trip. Each LoadDataTemplate call makes a fresh tree of views. Text and visibility
 * bindings read the item that becomes its binding context, and the command bindings read the
 * MyTrips instance held in root and pass the item itself as the parameter. So root must be set
 * before any call, and items must carry the property names bound here.
 */
using Xamarin.Forms;

namespace Velnobex.Views.Taxi
{
    public partial class MyTrips
    {
        // Pestaña del selector (En curso, Pasados, Programados, Cancelados)
        private sealed class SegmentItemTemplate
        {
            internal object[] parentValues;
            /// <summary>
            /// Read while LoadDataTemplate builds the command bindings, so it must be assigned
            /// before that call.
            /// </summary>
            internal MyTrips root;

            /// <summary>
            /// Returns a plain StackLayout, not a cell; the one-pixel BoxView under the name is
            /// visible only while the item's IsSelected is true.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var layout = new StackLayout { Spacing = 0 };

                var name = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand };
                name.SetBinding(Label.TextProperty, new Binding("Name"));
                layout.Children.Add(name);

                var line = new BoxView { HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand };
                line.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
                layout.Children.Add(line);

                return layout;
            }
        }

        // Viaje de la lista: datos del taxi y acciones (seguir/detalle, cancelar, abrir detalle)
        private sealed class TripItemTemplate
        {
            internal object[] parentValues;
            internal MyTrips root;

            /// <summary>
            /// Lays out a grid of three auto-sized rows and two equal columns: title and hour on
            /// row 0, the detail lines across both columns on row 1, and button, cancel label and
            /// total on row 2, all wrapped in a ViewCell.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid { Margin = new Thickness(0, 0, 0, 10) };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var title = new Label();
                title.SetBinding(Label.TextProperty, new Binding("Title"));
                grid.Children.Add(title);

                var hour = new Label { HorizontalTextAlignment = TextAlignment.End, HorizontalOptions = LayoutOptions.EndAndExpand };
                hour.SetBinding(Label.TextProperty, new Binding("Hora"));
                Grid.SetColumn(hour, 1);
                grid.Children.Add(hour);

                var details = new StackLayout();
                // Lines given a visibility path are shown only when that flag on the trip is true.
                details.Children.Add(Row("Motivo:", "MotivoCancel", "VisibleMotivo"));
                details.Children.Add(Row("Fecha y hora:", "FechaP", "VisibleFechaP"));
                details.Children.Add(Row("Origen:", "DireccionOrigen", null));
                details.Children.Add(Row("Destino:", "DireccionDestino", null));
                details.Children.Add(Row("Conductor:", "NombreConductor", "VisibleConductor"));
                details.Children.Add(Row("Placas:", "PlacasTaxi", "VisiblePlacas"));
                details.Children.Add(Row("Tiempo aproximado:", "TiempoAprox", "VisibleTiempo"));
                Grid.SetRow(details, 1);
                Grid.SetColumnSpan(details, 2);
                grid.Children.Add(details);

                var button = new Button { HorizontalOptions = LayoutOptions.Start };
                // source: root takes the command from the page while Binding(".") passes the trip
                // as parameter; with root null here, the path would be looked up on the trip
                // instead.
                button.SetBinding(Button.CommandProperty, new Binding("ButtonCommand", source: root));
                button.SetBinding(Button.CommandParameterProperty, new Binding("."));
                button.SetBinding(Button.TextProperty, new Binding("TextoButton"));
                button.SetBinding(VisualElement.IsVisibleProperty, new Binding("VisibleButton"));
                Grid.SetRow(button, 2);
                grid.Children.Add(button);

                var cancel = new Label { Text = "Cancelar viaje" };
                cancel.SetBinding(VisualElement.IsVisibleProperty, new Binding("VisibleCancelTaxi"));
                var cancelTap = new TapGestureRecognizer();
                cancelTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("CancelTripCommand", source: root));
                cancelTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                cancel.GestureRecognizers.Add(cancelTap);
                // Sits in column 0 of row 2 like the button, so VisibleButton and
                // VisibleCancelTaxi decide which of the two is seen.
                Grid.SetRow(cancel, 2);
                grid.Children.Add(cancel);

                var total = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.EndAndExpand };
                total.Children.Add(new Label { Text = "TOTAL:" });
                var totalValue = new Label();
                totalValue.SetBinding(Label.TextProperty, new Binding("Total"));
                total.Children.Add(totalValue);
                Grid.SetRow(total, 2);
                Grid.SetColumn(total, 1);
                grid.Children.Add(total);

                // A tap anywhere on the grid runs OpenDetailsCommand on root with the trip as
                // parameter.
                var openTap = new TapGestureRecognizer();
                openTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("OpenDetailsCommand", source: root));
                openTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(openTap);

                return new ViewCell { View = grid };
            }

            /// <summary>
            /// Builds one caption-and-value line; with a null visiblePath no visibility binding is
            /// set and the line stays visible, as for Origen and Destino.
            /// </summary>
            static StackLayout Row(string caption, string path, string visiblePath)
            {
                var row = new StackLayout { Orientation = StackOrientation.Horizontal };
                if (visiblePath != null)
                    row.SetBinding(VisualElement.IsVisibleProperty, new Binding(visiblePath));
                row.Children.Add(new Label { Text = caption });
                var value = new Label();
                value.SetBinding(Label.TextProperty, new Binding(path));
                row.Children.Add(value);
                return row;
            }
        }
    }
}
