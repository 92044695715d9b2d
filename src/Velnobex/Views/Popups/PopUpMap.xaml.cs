/*
 * Builds, in code, the item template for a popup's address list, where each row shows a pin image
 * beside two bound text lines. Colours and styles are looked up through FindResource, which
 * prefers the page's own resources and falls back to the application's. The page also declares a
 * bindable ICommand property.
 */
using FFImageLoading.Forms;
using LeoJHarris.FormsPlugin.Abstractions;
using Lottie.Forms;
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.ViewModels;
using Velnobex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamEffects;
using Xamarin.Forms.GoogleMaps;

namespace Velnobex.Views.Popups
{
    public partial class PopUpMap : PopupPage
    {
        /// <summary>
        /// Registered with a null default and two-way default binding, so changes can flow back to
        /// a bound source.
        /// </summary>
        public static readonly BindableProperty FocusOriginCommandProperty =
            BindableProperty.Create("FocusOriginCommand", typeof(ICommand), typeof(SearchPlacePage), default(ICommand), BindingMode.TwoWay);




        /// <summary>
        /// The lambda runs once for each cell the list creates, so every cell gets its own controls
        /// and resource lookups.
        /// </summary>
        private DataTemplate CreateDireccionItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Added without a column, so the image sits in column 0, the fixed 25-unit column
                // sized to match it.
                grid.Children.Add(new Image
                {
                    Source = ImageSource.FromFile("PIN_MAP.png"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 25,
                    HeightRequest = 25
                });

                var textos = new StackLayout { Spacing = 0 };
                Grid.SetColumn(textos, 1);

                var mainText = new Label
                {
                    LineBreakMode = LineBreakMode.MiddleTruncation,
                    TextColor = (Color)FindResource("NavyBlueVelnobex"),
                    Style = (Style)FindResource("Label-Palanquin-Bold")
                };
                // Paths resolve against each item's binding context, so items need a
                // StructuredFormatting object with MainText and SecondaryText.
                mainText.SetBinding(Label.TextProperty, "StructuredFormatting.MainText");
                textos.Children.Add(mainText);

                var secondaryText = new Label
                {
                    LineBreakMode = LineBreakMode.MiddleTruncation,
                    TextColor = (Color)FindResource("NavyBlueVelnobex"),
                    Style = (Style)FindResource("Label-Palanquin-Regular")
                };
                secondaryText.SetBinding(Label.TextProperty, "StructuredFormatting.SecondaryText");
                textos.Children.Add(secondaryText);

                grid.Children.Add(textos);

                // Left padding of 15 indents the row from the cell edge.
                var contenedor = new StackLayout { Padding = new Thickness(15, 0, 0, 0) };
                contenedor.Children.Add(grid);

                return new ViewCell { View = contenedor };
            });
        }

        private object FindResource(string key)
        {
            // A key in the page's resources wins over an application-level key of the same name.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
