/*
 * Shows a popup page for a business's details. Tapping the schedule image opens a schedule popup
 * when the branch has weekly hours, or shows a toast when it has none. A category item template is
 * also built in code, and its frame and label restyle themselves whenever the bound item's
 * IsSelected is true. Colors and styles are looked up on the page first, then in the application.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Velnobex.Controls;
using Velnobex.Models;
using Velnobex.Resources;
using Velnobex.ViewModels;
using Velnobex.Views.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views
{
    public partial class BusinessDetailPage : PopupPage
    {
        async void ImgHorario_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // A null list and an empty list both lead to the toast instead of a popup.
                if (vm.Sucursal.HorarioSemanal != null && vm.Sucursal.HorarioSemanal.Count > 0)
                {
                    // Only pushes when no schedule popup is already on the stack, so repeated taps
                    // open one copy.
                    if (PopupNavigation.Instance.PopupStack.FirstOrDefault(x => x.GetType() == typeof(HorarioSucursal)) == null)
                    {
                        // The popup gets a fresh Sucursal carrying just the weekly hours and the
                        // sucursal value.
                        await PopupNavigation.Instance.PushAsync(new HorarioSucursal(new Sucursal { HorarioSemanal = vm.Sucursal.HorarioSemanal, sucursal = vm.Sucursal.sucursal }));
                    }
                }
                else
                {
                    Clases.Methods.Toast(AppResources.SinHorario);
                }
            }
            catch (Exception) {}
        }

        object FindLayoutResource(string key)
        {
            // Page-level resources win over application resources with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        DataTemplate CreateCategoriaItemTemplate()
        {
            // The factory runs once per rendered item, so each item gets its own frame, label and
            // triggers.
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    CornerRadius = 10,
                    Padding = new Thickness(3),
                    HasShadow = false
                };

                var frameTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                // While IsSelected is true, the frame background becomes the NavyBlueVelnobex
                // resource.
                frameTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = FindLayoutResource("NavyBlueVelnobex")
                });
                frame.Triggers.Add(frameTrigger);

                var label = new Label();
                label.SetBinding(Label.TextProperty, "Categoria");
                label.Style = (Style)FindLayoutResource("Label-Palanquin-Regular");
                label.TextColor = (Color)FindLayoutResource("BlueText");
                label.HorizontalTextAlignment = TextAlignment.Center;
                label.Margin = new Thickness(1.5, -2, 1.5, 0);
                label.VerticalTextAlignment = TextAlignment.Center;
                label.VerticalOptions = LayoutOptions.CenterAndExpand;

                // A separate trigger is needed because a trigger's setters only change the element
                // that owns it.
                var labelTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                // A selected item's text turns bold and white, replacing the BlueText color.
                labelTrigger.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
                labelTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.White });
                label.Triggers.Add(labelTrigger);

                frame.Content = label;
                return frame;
            });
        }
    }
}
