/*
 * Backs a search-results popup shown over the app. The constructor builds its view model from a
 * coordinate pair and an optional commercial-activity id, and the event handlers forward filter,
 * list-switch and selection actions to that view model. Picking a product or a branch goes through
 * OpenSucursal, which shows a loader and downloads the branch data. It then opens either the
 * branch's digital menu as a popup or the branch page on the main navigation stack. The nested
 * ResultItemTemplate builds one result card in code, resolving styles and named elements through
 * its parentValues chain.
 */
using System.Collections.Generic;
using ImageCircle.Forms.Plugin.Abstractions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Velnobex.ViewModels.Redesign;
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.Views.Popups;

namespace Velnobex.Views.Redesign.Popups
{
    public partial class ResultSearchPage : PopupPage
    {
        /// <summary>
        /// Kept so the event handlers can change view-model state and read the search coordinates
        /// later in OpenSucursal.
        /// </summary>
        ResultSearchVM vm;

        public ResultSearchPage(decimal latitud, decimal longitud, int? id_actividad_comercial = null)
        {
            InitializeComponent();
            // The decimal coordinates are narrowed to double for the view model, and the same
            // instance serves as the binding context for the XAML.
            BindingContext = vm = new ResultSearchVM((double)latitud, (double)longitud, id_actividad_comercial);
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Closes this popup with animation and no other cleanup.
            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // Only a rightward swipe dismisses the page; swipes in other directions are ignored.
            if (e.Direction == SwipeDirection.Right)
                await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        private void CleanFilter_Tapped(object sender, EventArgs e)
        {
            // Clears the search text by setting the view-model property, so anything bound to
            // Filtro updates.
            vm.Filtro = string.Empty;
        }

        // Cambia entre la lista de productos y la de negocios
        private void Switch_List(object sender, EventArgs e)
        {
            // After the toggle ShowSucursals is always the opposite of ShowProducts, so exactly
            // one of the two lists is visible at a time.
            vm.ShowProducts = !vm.ShowProducts;
            vm.ShowSucursals = !vm.ShowProducts;
        }

        private void Coincidences_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The pattern match skips a null selection, such as the one raised when an item is
            // deselected, and any item that is not a BusquedaCoincidencias.
            if (e.SelectedItem is BusquedaCoincidencias coincidencia)
                vm.FindConincidenceCommand.Execute(coincidencia);
        }

        private void Product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first selected item is used, and a product opens the branch that sells it
            // through its id_sucursal. No menu code is passed, so the digital-menu branch in
            // OpenSucursal is never taken from here.
            if (e.CurrentSelection.FirstOrDefault() is ProductosSearchResponse producto)
                OpenSucursal(producto.id_sucursal);
        }

        private void Sucursal_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.CurrentSelection.FirstOrDefault() is SucursalSearchResponse sucursal)
                OpenSucursal(sucursal.ID, sucursal.menuDigital ? sucursal.codigoVinculacion : null);
        }

        // Abre la página del negocio del resultado seleccionado
        private async void OpenSucursal(Guid idSucursal, string codigoMenu = null)
        {
            // The loader is pushed before any request and removed on every path: inside the menu
            // branch before its early return, or at the end of the method after success, failure
            // or a caught exception.
            var loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader, true);
                var transSucursal = await InformacionController.GetSucursalInfo(idSucursal);
                // The menu route is taken only when a menu code exists, the branch info download
                // succeeded and the branch has zero products. A branch with products, or a failed
                // info call, falls through to the distance request below.
                if (codigoMenu != null && transSucursal.IsSuccess() && transSucursal.Result.Productos.Count.Equals(0))
                {
                    // Como Home: sin productos y con menú digital se abre su menú
                    var transMenu = await InformacionController.GetMenu(codigoMenu);
                    // Both the outer transaction and the inner result must report success, and
                    // MenuInfo must be present. Otherwise the user sees an error dialog instead of
                    // the menu.
                    if (transMenu.IsSuccess() && transMenu.Result.IsSuccess() && transMenu.Result.Result.MenuInfo != null)
                        await PopupNavigation.Instance.PushAsync(new BusinessMenu(transMenu.Result.Result), true);
                    else
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("La sucursal seleccionada no cuenta con menú digital ni productos disponibles", Views.Popups.Type.Error, false), true);
                    // Removed here because the return skips the removal at the end of the method.
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                    return;
                }
                // Distance is computed from the coordinates held by the view model to the chosen
                // branch and is passed to NegocioPage alongside the branch info.
                var tran = await InformacionController.GetDistanceBySuc(vm.Latitud, vm.Longitud, idSucursal);
                // Both requests must succeed before navigating. If either fails, the popup stays
                // open and an error dialog is pushed on top of it.
                if (transSucursal.IsSuccess() && tran.IsSuccess())
                {
                    // The popup is removed first so it does not stay layered above the branch page
                    // pushed onto the main navigation stack.
                    await PopupNavigation.Instance.RemovePageAsync(this, true);
                    await Application.Current.MainPage.Navigation.PushAsync(new NegocioPage(transSucursal.Result, tran.Result.Result));
                }
                else
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al descargar los datos de la sucursal, reintenta más tarde", Views.Popups.Type.Error, false), true);
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the file and method name and are not rethrown.
                // Execution continues to the loader removal, so the user gets no dialog in this
                // case.
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ResultSearchPage.xaml.cs", nameof(OpenSucursal)));
            }
            await PopupNavigation.Instance.RemovePageAsync(loader, true);
        }

        private sealed partial class ResultItemTemplate
        {
            /// <summary>
            /// Ancestor objects searched in array order by FindResource and FindReference. Entries
            /// may be visual elements, resource dictionaries or other bindable objects.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Builds the card for one result: a rounded frame holding a three-column grid. Column
            /// 0 holds the photo, column 1 the text and column 2 the status and the "Ver" button.
            /// Bindings are resolved against the item in the card's binding context.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var card = new Frame
                {
                    Padding = new Thickness(8),
                    HasShadow = false,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    CornerRadius = 5f,
                    BorderColor = (Color)FindResource("GrayVelnobex"),
                    IsClippedToBounds = true
                };

                // The columns are a fixed 115-unit photo column, a star column for text and an
                // auto column for the status and button. The three auto rows are followed by a
                // fixed 30-unit row for the distance.
                var grid = new Grid { VerticalOptions = LayoutOptions.CenterAndExpand };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(115) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });

                var photoFrame = new Frame
                {
                    Padding = new Thickness(0),
                    CornerRadius = 12f,
                    HasShadow = false,
                    IsClippedToBounds = true,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(photoFrame, 0);
                Grid.SetRow(photoFrame, 0);
                // Spanning all four rows keeps the photo vertically centred against the whole text
                // block.
                Grid.SetRowSpan(photoFrame, 4);
                var photo = new CircleImage
                {
                    HeightRequest = 100,
                    WidthRequest = 100,
                    Aspect = Aspect.AspectFill,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // OneTime bindings read the value once when the card is bound, so later changes to
                // foto on the item are not reflected.
                photo.SetBinding(Image.SourceProperty, new Binding("foto", BindingMode.OneTime));
                photoFrame.Content = photo;
                grid.Children.Add(photoFrame);

                var closedFrame = new Frame
                {
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    CornerRadius = 12f,
                    BackgroundColor = Color.Transparent,
                    HasShadow = false,
                    IsClippedToBounds = true
                };
                // This frame sits in the same cell as the photo, and its opacity follows
                // OpacityImage. This lets the "close" image cover the photo to a degree set per
                // item.
                closedFrame.SetBinding(VisualElement.OpacityProperty, new Binding("OpacityImage"));
                Grid.SetColumn(closedFrame, 0);
                Grid.SetRow(closedFrame, 0);
                Grid.SetRowSpan(closedFrame, 4);
                closedFrame.Content = new Image
                {
                    Source = "close",
                    HeightRequest = 100,
                    WidthRequest = 100,
                    Aspect = Aspect.AspectFill,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                grid.Children.Add(closedFrame);

                var nameLabel = new Label
                {
                    WidthRequest = 220,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 15,
                    TextColor = (Color)FindResource("NavyBlueVelnobex"),
                    Style = (Style)FindResource("Label-Palanquin-Bold"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                // MaxLines 1 with tail truncation keeps long branch names within the 220-unit
                // width.
                nameLabel.SetBinding(Label.TextProperty, new Binding("sucursal", BindingMode.OneTime));
                Grid.SetColumn(nameLabel, 1);
                Grid.SetRow(nameLabel, 0);
                grid.Children.Add(nameLabel);

                var scheduleLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 5,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetColumn(scheduleLayout, 2);
                Grid.SetRow(scheduleLayout, 0);
                scheduleLayout.SetValue(XamEffects.TouchEffect.ColorProperty, Color.White);
                // The tap command comes from the element named "searchPage" found through
                // FindReference, not from the item. The item itself is passed as the parameter
                // through the "." binding.
                scheduleLayout.SetBinding(XamEffects.Commands.TapProperty, new Binding("ShowScheduleCommand", source: FindReference("searchPage")));
                scheduleLayout.SetBinding(XamEffects.Commands.TapParameterProperty, new Binding("."));

                var calendarLabel = new Label
                {
                    FontFamily = "Iconcalendar",
                    Text = (string)FindResource("Calendar"),
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The icon colour and the status text below both derive from the same abierta flag
                // through the resource converters, so they always agree.
                calendarLabel.SetBinding(Label.TextColorProperty, new Binding("abierta", converter: (IValueConverter)FindResource("BoolToColorConverter")));
                scheduleLayout.Children.Add(calendarLabel);

                var statusLabel = new Label
                {
                    Style = (Style)FindResource("Label-Palanquin-Bold"),
                    TextDecorations = TextDecorations.Underline
                };
                statusLabel.SetBinding(Label.TextProperty, new Binding("abierta", converter: (IValueConverter)FindResource("BoolToStringConverter")));
                statusLabel.SetBinding(Label.TextColorProperty, new Binding("abierta", converter: (IValueConverter)FindResource("BoolToColorConverter")));
                statusLabel.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
                statusLabel.VerticalTextAlignment = TextAlignment.Center;
                scheduleLayout.Children.Add(statusLabel);
                grid.Children.Add(scheduleLayout);

                var preparationLabel = new Label
                {
                    FontSize = 11,
                    Opacity = 0.5,
                    MaxLines = 1,
                    TextColor = (Color)FindResource("NavyBlueVelnobex"),
                    Style = (Style)FindResource("Label-Palanquin-Regular")
                };
                // Spans columns 1 and 2 because row 1 has nothing in the status column.
                preparationLabel.SetBinding(Label.TextProperty, new Binding("TiempoPreparacionUI", BindingMode.OneTime));
                Grid.SetColumn(preparationLabel, 1);
                Grid.SetRow(preparationLabel, 1);
                Grid.SetColumnSpan(preparationLabel, 2);
                grid.Children.Add(preparationLabel);

                var ratingLayout = new StackLayout
                {
                    Padding = new Thickness(0),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 1
                };
                Grid.SetColumn(ratingLayout, 1);
                Grid.SetRow(ratingLayout, 2);
                // Creates five glyph labels, each bound to its own property star1 to star5 on the
                // item. The item therefore decides which glyph each star shows, and no star is
                // computed here.
                foreach (var starPath in new[] { "star1", "star2", "star3", "star4", "star5" })
                {
                    var star = new Label
                    {
                        FontFamily = (string)FindResource("FontelloMarcaBlanca"),
                        TextColor = (Color)FindResource("GreenVelnobex"),
                        HeightRequest = 15,
                        WidthRequest = 15,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                    star.SetBinding(Label.TextProperty, new Binding(starPath, BindingMode.OneTime));
                    ratingLayout.Children.Add(star);
                }
                var ratingLabel = new Label
                {
                    FontSize = 11,
                    TextColor = (Color)FindResource("NavyBlueVelnobex"),
                    Style = (Style)FindResource("Label-Palanquin-Regular"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The score is wrapped in parentheses; for example, calificacion 4.5 is shown as
                // "(4.5)".
                ratingLabel.SetBinding(Label.TextProperty, new Binding("calificacion", BindingMode.OneTime, stringFormat: "({0})"));
                ratingLayout.Children.Add(ratingLabel);
                grid.Children.Add(ratingLayout);

                var distanceLabel = new Label
                {
                    FontSize = 11,
                    Opacity = 0.5,
                    VerticalTextAlignment = TextAlignment.Start,
                    TextColor = (Color)FindResource("NavyBlueVelnobex"),
                    Style = (Style)FindResource("Label-Palanquin-Regular")
                };
                // For example, distancia 2.3 is displayed as "Distancia 2.3 km".
                distanceLabel.SetBinding(Label.TextProperty, new Binding("distancia", BindingMode.OneTime, stringFormat: "Distancia {0} km"));
                Grid.SetColumn(distanceLabel, 1);
                Grid.SetRow(distanceLabel, 3);
                grid.Children.Add(distanceLabel);

                var viewButton = new Button
                {
                    Text = "Ver",
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(-1),
                    FontSize = 11,
                    WidthRequest = 80,
                    HeightRequest = 28,
                    TextColor = Color.White,
                    BackgroundColor = (Color)FindResource("GreenVelnobex"),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    CornerRadius = Device.RuntimePlatform == Device.Android ? 18 : Device.RuntimePlatform == Device.iOS ? 15 : 0
                };
                Grid.SetColumn(viewButton, 2);
                Grid.SetRow(viewButton, 2);
                // Spans rows 2 and 3 so the button sits beside both the rating and the distance.
                Grid.SetRowSpan(viewButton, 2);
                // Like the schedule tap, the command is taken from the named page element and
                // receives the whole result item.
                viewButton.SetBinding(Button.CommandProperty, new Binding("ViewSucursalCommand", source: FindReference("searchPage")));
                viewButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                grid.Children.Add(viewButton);

                card.Content = grid;
                return card;
            }

            /// <summary>
            /// Checks each parent's own resources, or the parent itself when it is a
            /// ResourceDictionary, and then the application resources. The first match wins, so a
            /// parent entry overrides an application-wide one with the same key.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                    if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var entry))
                        return entry;
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                // A missing key throws instead of returning null, which stops the whole card from
                // being built. The casts at the call sites also throw if a value has a different
                // type.
                throw new KeyNotFoundException($"Resource '{key}' not found");
            }

            /// <summary>
            /// Returns the first non-null match for the name across the parents' name scopes. It
            /// returns null when no parent has a scope or none contains the name.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        var value = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (value != null)
                            return value;
                    }
                }
                return null;
            }
        }
    }
}
