/*
 * Drives a product-detail popup. For each complement group it builds an expander that holds radio
 * buttons or checkboxes. The chosen options are kept in ListComplementosSelecteds, and a running
 * price is kept in precioModificado and shown through the view model's Precio string. The favorite
 * toggle calls CoreController while a loader popup is on screen, and on success it updates the
 * heart icon, isFavorite and _productoDetalle.esFavorito together. Cart totals are recomputed from
 * the local product, combo and discount collections. Closing removes the first ProductDetailPage
 * found in the PopupNavigation stack.
 */
using Acr.UserDialogs;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Timer = System.Timers.Timer;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velnobex.ViewModels;
using Velnobex.Views.Popups;
using Type = Velnobex.Views.Popups.Type;

namespace Velnobex.Views
{
    public partial class ProductDetailPage : PopupPage
    {
        #region Favorites
        /// <summary>
        /// Removes the product from the user's favorites. It runs only while App.isPageOpen is
        /// false, so calls are ignored while that flag is set. A 404 from the server counts the
        /// same as success, so a product that is already missing from favorites still ends up with
        /// the empty heart and esFavorito false.
        /// </summary>
        private async void DeleteToFavorite()
        {
            if (!App.isPageOpen)
            {
                PopupPage loader = Methods.Loader();
                await PopupNavigation.Instance.PushAsync(loader, true);
                App.isPageOpen = true;

                App.isPageOpen = false;
                // The favorite is identified by the product ID plus the current user's ID, both
                // passed to the server call.
                var transaction = await CoreController.EliminarFavorite(_productoDetalle.id_producto, AppEnvironment.MiUsuario.id_usuario);
                if (transaction.IsSuccess())
                {
                    // Both the outer transaction and the inner result must succeed (or the inner
                    // result must be a 404) before the local favorite state is cleared.
                    if (transaction.Result.IsSuccess() || transaction.Result.StatusCode == 404)
                    {
                        PopupNavigation.Instance.RemovePageAsync(loader, true);
                        IconFav.Text = Application.Current.Resources["MB_HEART_EMPTY"].ToString();
                        isFavorite = false;
                        _productoDetalle.esFavorito = false;
                    }
                    else
                    {
                        // The error alert is pushed before the loader is removed, so the alert
                        // sits above the loader until that removal runs.
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema con el servidor", Type.Error), true);
                        PopupNavigation.Instance.RemovePageAsync(loader, true);
                    }
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema con el servidor", Type.Error), true);
                    PopupNavigation.Instance.RemovePageAsync(loader, true);
                }
            }
        }
        /// <summary>
        /// Adds the product to favorites together with the currently selected complements. If the
        /// server answers with status code 1505, the heart is filled and no complements are saved.
        /// Otherwise the selected complement IDs are saved, and if that save fails,
        /// DeleteToFavorite is called, so the favorite is not left behind without its complements.
        /// </summary>
        private async void AddToFavorite()
        {
            PopupPage loader = Methods.Loader();
            await PopupNavigation.Instance.PushAsync(loader, true);
            try
            {
                // The favorite key is the user, product and branch (id_sucursal) taken from the
                // loaded product detail.
                ProductoFavorito productoFavorito = new ProductoFavorito
                {
                    id_cliente = AppEnvironment.MiUsuario.id_usuario,
                    id_producto = _productoDetalle.id_producto,
                    id_sucursal = _productoDetalle.id_sucursal
                };
                var transaction = await CoreController.AddToFavorites(productoFavorito);
                if (transaction.IsSuccess())
                {
                    if (transaction.Result.StatusCode == 1505)
                    {
                        IconFav.Text = Application.Current.Resources["MB_HEART_FILL"].ToString();
                        isFavorite = true;
                        _productoDetalle.esFavorito = true;
                    }
                    else
                    {
                        List<long> ids = new List<long>();
                        // The saved IDs are the option IDs (IDComplementoResp), not the group IDs.
                        // For example, two checked options with IDComplementoResp 7 and 9 send [7,
                        // 9].
                        ListComplementosSelecteds.ForEach(c => ids.Add(c.IDComplementoResp));
                        var transactionSaveComple = await CoreController.SaveComplementsFavorites(productoFavorito.id_producto, ids);
                        if (transactionSaveComple.IsSuccess())
                        {
                            if (transactionSaveComple.Result.Result)
                            {
                                IconFav.Text = Application.Current.Resources["MB_HEART_FILL"].ToString();
                                isFavorite = true;
                                _productoDetalle.esFavorito = true;
                            } else
                            {
                                // DeleteToFavorite pushes its own loader and is not awaited, so
                                // this method goes on to remove its own loader at once.
                                DeleteToFavorite();
                            }
                        } else
                        {
                            DeleteToFavorite();
                        }
                    }

                    // The loader is removed on both the complement and the 1505 paths once the
                    // outer transaction has succeeded.
                    PopupNavigation.Instance.RemovePageAsync(loader, true);
                }
                else
                {
                    PopupNavigation.Instance.RemovePageAsync(loader, true);
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error, Inténtelo de nuevo", Type.Error), true);
                }


            }
            catch (Exception)
            {
                // Any exception only removes the loader; no alert is shown and the favorite state
                // is left unchanged.
                PopupNavigation.Instance.RemovePageAsync(loader, true);
            }


        }
        #endregion Favorites
        #region GestureEvents
        /// <summary>
        /// Closes the detail popup by searching the popup stack for the first page of this type,
        /// which is not necessarily this instance. If no such page is found, nothing happens.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var currentPage = PopupNavigation.Instance.PopupStack.FirstOrDefault(page => page.GetType() == typeof(ProductDetailPage));
            if (currentPage != null)
            {
                await PopupNavigation.Instance.RemovePageAsync(currentPage, true);
            }
        }
        protected override bool OnBackButtonPressed()
        {
            TapGestureRecognizer_Tapped(null, null);
            // The hardware back press closes the popup through the same path as the tap gesture,
            // and the method returns the negation of the base result.
            return !base.OnBackButtonPressed();
        }
        #endregion GestureEvents
        #region Logic
        /// <summary>
        /// Returns true only when every mandatory (obligatorio) group has at least one selected
        /// entry whose idComplemento equals the group's ID. When there are no mandatory groups, it
        /// returns true.
        /// </summary>
        bool ValidateComplementos()
        {
            foreach (var itemComplemento in _DetailsProductVM.ComplementosProductos.Where(x => x.obligatorio).ToList())
            {
                if (ListComplementosSelecteds.Find(x => x.idComplemento == itemComplemento.ID) == null)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Recomputes the cart badge from the local collections. The item count adds product
        /// cantidad, combo Cantidad and discount Cantidad. The total adds product import, combo
        /// price times quantity, and for each discount the sum of its products' precioDescuento
        /// times cantidad, multiplied by the discount quantity. Example: one product with import 50
        /// and cantidad 1, a combo of 30 with quantity 2, and a discount holding products 10×1 and
        /// 5×2 with quantity 1 give a count of 4 and a total of 50 + 60 + 20 = 130.
        /// </summary>
        async void UpdateTotalesCarrito()
        {
            try
            {
                var productos = ProductoDAO.Instance.Collection.FindAll().ToList();
                var combos = ComboShoppingCarDAO.Instance.Collection.FindAll().ToList();
                var descuentos = DescuentoShoppingCarDAO.Instance.Collection.FindAll().ToList();
                lblCantidad.Text = $"{productos.Sum(x=>x.cantidad) + combos.Sum(x => x.Cantidad) + descuentos.Sum(x => x.Cantidad)}";
                // The "C" format uses the current culture's currency symbol and decimals.
                lblTotal.Text = (productos.Sum(x => x.import) + combos.Sum(x => x.precioCombo * x.Cantidad) + descuentos.Sum(x => x.Productos.Sum( a => a.precioDescuento* a.cantidad) * x.Cantidad)).ToString("C");
            }
            catch(Exception ex) { await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ProductDetailPage.xaml.cs", "SetProductsValue")); }
        }
        /// <summary>
        /// Clearing App.isPageOpen each time the page appears lets DeleteToFavorite run again.
        /// </summary>
        protected override void OnAppearing()
        {
            App.isPageOpen = false;
            base.OnAppearing();
        }
        #endregion Logic
        #region UI
        /// <summary>
        /// Adds one expander per complement group to stlComplementos in view-model order, each
        /// starting expanded. A failure while building stops adding the remaining groups.
        /// </summary>
        private void CreateExpaderElement()
        {
            try
            {
                foreach (var itemComplemento in _DetailsProductVM.ComplementosProductos)
                {
                    var expander = new Expander
                    {
                        ExpandAnimationEasing = Easing.SpringOut,
                        CollapseAnimationEasing = Easing.SpringIn,
                        IsExpanded = true,
                        Header = CreateHeaderExpander(itemComplemento),
                        Content = CreateContentExpander(itemComplemento)
                    };
                    stlComplementos.Children.Add(expander);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Builds a one-row header, 30 units high, with three auto-width columns: the group name,
        /// the TextMaximo hint and the arrow icon.
        /// </summary>
        View CreateHeaderExpander(ProductoComplementos productoComplementos)
        {
            var header = new Grid();
            header.RowDefinitions.Add(new RowDefinition
            {
                Height = 30
            });
            header.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto
            });
            header.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto
            });
            header.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto
            });

            // Mandatory groups get a trailing asterisk, so a required group named "Salsa" shows as
            // "Salsa*".
            var NombreComplemento = productoComplementos.obligatorio ? $"{productoComplementos.nombre}*" : productoComplementos.nombre;

            var lblNameComplements = new Label
            {
                TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"],
                Style = (Style)Application.Current.Resources["Label-Palanquin-Bold"],
                FontSize = 16,
                Text = NombreComplemento
            };
            var lblHintComplements = new Label
            {
                TextColor = Color.FromHex("#3A506B"),
                Style = (Style)Application.Current.Resources["Label-Palanquin-Regular"],
                FontSize = 12,
                Opacity = 0.5,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = productoComplementos.TextMaximo
            };

            // The arrow starts rotated to -90. The two triggers below change it to 90 when the
            // parent expander opens and back to -90 when it closes.
            var IconExpand = new FFImageLoading.Svg.Forms.SvgCachedImage
            {
                Source = "resource://Velnobex.Svg.svg_leff.svg",
                HeightRequest = 8,
                WidthRequest = 8,
                Rotation = -90
            };
            IconExpand.Triggers.Add(GetTriggerExpander());
            IconExpand.Triggers.Add(GetTriggerUnExpand());
            // The name label has no position given, so it goes to row 0, column 0.
            header.Children.Add(lblNameComplements);
            header.Children.Add(lblHintComplements, 1, 0);
            header.Children.Add(IconExpand, 2, 0);

            return header;
        }
        /// <summary>
        /// Stacks one row per option in the group. IsRadio takes precedence over IsCheck, and when
        /// neither is set the option gets no row.
        /// </summary>
        View CreateContentExpander(ProductoComplementos productoComplementos)
        {
            var layoutContent = new StackLayout
            {
                Spacing = 0
            };
            foreach (var itemRadio in productoComplementos.relComplementosListas)
            {
                itemRadio.Nombre.Trim();
                if (productoComplementos.IsRadio)
                    layoutContent.Children.Add(CreateRadioButtons(itemRadio, productoComplementos.IsRadio));
                else if (productoComplementos.IsCheck)
                    layoutContent.Children.Add(CreateCheckBox(itemRadio, productoComplementos.IsCheck));
            }
            return layoutContent;
        }
        /// <summary>
        /// Builds one radio row of button, name and cost. Radios that share the option's GroupName
        /// exclude each other, which is what makes a radio group single-choice.
        /// </summary>
        View CreateRadioButtons(ProductoComplementos.RelComplementosLista relComplementosLista, bool IsRadio)
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(9, 0, 0, 0),
                IsVisible = IsRadio,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var radio = new RadioButton
            {
                TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"],
                BorderColor = (Color)Application.Current.Resources["NavyBlueVelnobex"],
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsChecked = relComplementosLista.IsCheckedRadio,
                GroupName = relComplementosLista.GroupName,
                BackgroundColor = Color.Transparent
            };
            RenderMarginRadio(radio);
            radio.CheckedChanged += Radio_CheckedChanged;
            // CommandParameter carries the option object so that Radio_CheckedChanged can cast it
            // back from the sender.
            radio.CommandParameter = relComplementosLista;
            var lblNameComplemento = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Text = relComplementosLista.Nombre,
                TextColor = Color.FromHex("#3A506B"),
                FontSize = 14,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = (Style)Application.Current.Resources["Label-Palanquin-Regular"]
            };
            var lblCostComplements = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Text = relComplementosLista.TextCosto,
                TextColor = Color.FromHex("#3A506B"),
                FontSize = 14,
                Style = (Style)Application.Current.Resources["Label-Palanquin-Bold"],
                Opacity = 0.5,
                Margin = new Thickness(2, 0, 0, 0)
            };

            layout.Children.Add(radio);
            layout.Children.Add(lblNameComplemento);
            layout.Children.Add(lblCostComplements);

            return layout;
        }
        /// <summary>
        /// Builds one checkbox row of box, name and cost. CheckBox has no CommandParameter, so the
        /// option is stored on a TapGestureRecognizer attached as the box's first recognizer.
        /// </summary>
        View CreateCheckBox(ProductoComplementos.RelComplementosLista relComplementosLista, bool IsCheck)
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(4, 0, 0, 0),
                IsVisible = IsCheck
            };

            var check = new CheckBox
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = (Color)Application.Current.Resources["NavyBlueVelnobex"],
                IsChecked = relComplementosLista.IsChecked
            };
            check.CheckedChanged += Check_CheckedChanged;
            var tap = new TapGestureRecognizer();
            tap.CommandParameter = relComplementosLista;
            // Check_CheckedChanged reads GestureRecognizers[0], so this recognizer has to stay the
            // first one on the checkbox.
            check.GestureRecognizers.Add(tap);

            var lblNameComplemento = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Text = relComplementosLista.Nombre,
                TextColor = Color.FromHex("#3A506B"),
                FontSize = 14,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = (Style)Application.Current.Resources["Label-Palanquin-Regular"]
            };
            var lblCostComplements = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Text = relComplementosLista.TextCosto,
                TextColor = Color.FromHex("#3A506B"),
                FontSize = 14,
                Style = (Style)Application.Current.Resources["Label-Palanquin-Bold"],
                Opacity = 0.5,
                Margin = new Thickness(2, 0, 0, 0)
            };

            layout.Children.Add(check);
            layout.Children.Add(lblNameComplemento);
            layout.Children.Add(lblCostComplements);

            return layout;
        }
        /// <summary>
        /// The binding looks for the nearest Expander ancestor (level 1) of the icon and watches
        /// its IsExpanded property.
        /// </summary>
        DataTrigger GetTriggerExpander()
        {
            return new DataTrigger(typeof(FFImageLoading.Svg.Forms.SvgCachedImage))
            {
                Binding = new Binding()
                {
                    Source = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Expander), 1),
                    Path = $"IsExpanded"
                },
                Value = true,
                Setters = {
                    new Setter {
                        Property = VisualElement.RotationProperty,
                        Value = 90
                    }
                }
            };
        }
        /// <summary>
        /// This is the collapsed counterpart of GetTriggerExpander and restores the starting -90
        /// rotation.
        /// </summary>
        DataTrigger GetTriggerUnExpand()
        {
            return new DataTrigger(typeof(FFImageLoading.Svg.Forms.SvgCachedImage))
            {
                Binding = new Binding()
                {
                    Source = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Expander), 1),
                    Path = $"IsExpanded"
                },
                Value = false,
                Setters = {
                    new Setter {
                        Property = VisualElement.RotationProperty,
                        Value = -90
                    }
                }
            };
        }
        /// <summary>
        /// Only iOS gets the extra 2-unit top and bottom margin on each radio. Other platforms keep
        /// the default.
        /// </summary>
        void RenderMarginRadio(RadioButton radio)
        {
            if(Device.RuntimePlatform == "iOS")
            {
                radio.Margin = new Thickness(0, 2, 0, 2);
            }
        }
        #endregion UI
        #region Handler

        /// <summary>
        /// Handles a checkbox toggle. Unchecking removes the option and clears ArriveLimit.
        /// Checking counts the entries already selected in the same group against that group's
        /// max_opciones. At the limit it shows a warning and unchecks the box. Below the limit it
        /// adds a new entry and adds costo × cantidad to the price. Example: with max_opciones 2
        /// and two options already chosen, a third is rejected; an accepted option costing 5 with
        /// cantidad 3 adds 15.
        /// </summary>
        async void Check_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // The option comes from the CommandParameter of the first gesture recognizer set up in
            // CreateCheckBox.
            ProductoComplementos.RelComplementosLista complementoSelected = (ProductoComplementos.RelComplementosLista)((TapGestureRecognizer)((CheckBox)sender).GestureRecognizers[0]).CommandParameter;
            if (complementoSelected != null)
            {
                if (!e.Value)
                {
                    RemoveComplementUnSelected(complementoSelected);
                    ArriveLimit = false;
                    return;
                }

                // The group is found by matching its ID to the option's id_lista_complemento.
                var max_opciones = _DetailsProductVM.ComplementosProductos.Find(x => x.ID == complementoSelected.id_lista_complemento).max_opciones;

                if (ListComplementosSelecteds.Where(x => x.idComplemento == complementoSelected.id_lista_complemento).Count() >= max_opciones)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Has llegado al número máximo permitido para este complemento", Type.Warning), true);
                    ((CheckBox)sender).IsChecked = false;
                    ArriveLimit = true;
                    return;
                }

                // Each selection gets a new GUID as its local ID and is flagged nuevo. The
                // idComplemento field links it to its group, and IDComplementoResp links it to the
                // option.
                ListComplementosSelecteds.Add(new ProductoComplementos.ListComplementosSelected
                {
                    _ID = Guid.NewGuid().ToString(),
                    IDComplementoResp = complementoSelected.ID,
                    IDProducto = _productoDetalle.id_producto,
                    idComplemento = complementoSelected.id_lista_complemento,
                    costo = complementoSelected.costo,
                    Nombre = complementoSelected.Nombre,
                    nuevo = true
                });
                precioModificado += complementoSelected.costo * cantidad;
                _DetailsProductVM.Precio = precioModificado.ToString("C");
                // The whole selection list is passed on after every change, not just the new
                // entry.
                InsertComplement(ListComplementosSelecteds);
            }
        }
        /// <summary>
        /// Handles a radio toggle. On check it first totals the costs already selected in the same
        /// group, then adds the new option. The price subtracts that total times cantidad and adds
        /// the new cost times cantidad. Example: with an option of 10 already chosen, picking one
        /// of 15 at cantidad 2 gives -20 + 30, a net change of +10.
        /// </summary>
        void Radio_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var complementoSelected = (ProductoComplementos.RelComplementosLista)((RadioButton)sender).CommandParameter;
            if (complementoSelected != null)
            {
                if (!e.Value)
                {
                    // An unchecked radio removes its option; no price work is done here beyond
                    // what RemoveComplementUnSelected does.
                    RemoveComplementUnSelected(complementoSelected);
                    return;
                }

                decimal costoRestar = ListComplementosSelecteds.Where(x => x.idComplemento == complementoSelected.id_lista_complemento).Sum(x => x.costo);

                ListComplementosSelecteds.Add(new ProductoComplementos.ListComplementosSelected
                {
                    _ID = Guid.NewGuid().ToString(),
                    IDComplementoResp = complementoSelected.ID,
                    IDProducto = _productoDetalle.id_producto,
                    idComplemento = complementoSelected.id_lista_complemento,
                    costo = complementoSelected.costo,
                    Nombre = complementoSelected.Nombre,
                    nuevo = true
                });
                precioModificado -= costoRestar * cantidad;
                precioModificado += complementoSelected.costo * cantidad;
                _DetailsProductVM.Precio = precioModificado.ToString("C");
                InsertComplement(ListComplementosSelecteds);
            }
        }

        /// <summary>
        /// Finds the selected entry whose IDComplementoResp equals the option's ID. If there is
        /// none, nothing changes, including the price. Otherwise it removes the entry, subtracts
        /// costo × cantidad, and removes the matching item from complementos by
        /// id_complemento_resp.
        /// </summary>
        void RemoveComplementUnSelected(ProductoComplementos.RelComplementosLista complementoUnselected)
        {
            try
            {
                var complementUnselected = ListComplementosSelecteds.Find(x => x.IDComplementoResp == complementoUnselected.ID);
                if (complementUnselected == null)
                    return;

                ListComplementosSelecteds.Remove(complementUnselected);
                precioModificado -= complementoUnselected.costo * cantidad;
                _DetailsProductVM.Precio = precioModificado.ToString("C");
                // The complementos list is matched by id_complemento_resp, the same option ID that
                // was used for the selection list.
                complementos.Remove(complementos.Find(comp => comp.id_complemento_resp == complementoUnselected.ID));
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Only a right swipe on iOS closes the popup. Other directions and platforms are ignored.
        /// </summary>
        private async void SwipeGestureRecognizer_Swiped_1(object sender, SwipedEventArgs e)
        {
            if (e.Direction == SwipeDirection.Right)
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    var currentPage = PopupNavigation.Instance.PopupStack.FirstOrDefault(page => page.GetType() == typeof(ProductDetailPage));
                    if (currentPage != null)
                    {
                        await PopupNavigation.Instance.RemovePageAsync(currentPage, true);
                    }
                }
            }
        }

        /// <summary>
        /// Guest users see the PopUpInvitado popup instead of any favorite change. Everyone else
        /// toggles based on the local isFavorite flag.
        /// </summary>
        private void IconFav_Clicked(object sender, EventArgs e)
        {
            if (AppEnvironment.UserInvitado)
            {
                PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                return;
            }
            if (!isFavorite)
                AddToFavorite();
            else
                DeleteToFavorite();
        }

        #endregion Handler
        /// <summary>
        /// On iOS each focus of the comments entry moves the page content up by another 130 units.
        /// Because the offset is subtracted each time, repeated focus events add up.
        /// </summary>
        private void entryComentarios_Focused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
                Content.TranslationY -= 130;
        }
    }
}
