/*
 * Builds a list-cell template that shows one bold, left-aligned label bound to each item's
 * Categoria property inside a white stack. Its colour and style come from FindResource, which
 * looks in the page's own resources before the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velnobex.Api;
using Plugin.Geolocator.Abstractions;
using Velnobex.ViewModels;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;



namespace Velnobex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusinessDetailPage : PopupPage
    {
        private DataTemplate CreateCategoryTemplate()
        {
            // The factory runs once per created cell, so every cell gets its own stack, label and
            // resource lookups.
            return new DataTemplate(() =>
            {
                var stackCategoria = new StackLayout
                {
                    StyleId = "stackCategoria",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    IsClippedToBounds = true,
                    BackgroundColor = Color.White
                };

                var label = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(10, 0, 0, 0),
                    TextColor = (Color)FindResource("BlackVelnobex"),
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Style = (Style)FindResource("Label-Palanquin-Regular")
                };
                label.SetBinding(Label.TextProperty, "Categoria");

                stackCategoria.Children.Add(label);

                return new ViewCell { View = stackCategoria };
            });
        }

        private object FindResource(string key)
        {
            // A page-level entry with the same key overrides the application-wide one.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // A key found in neither dictionary makes this indexer throw instead of returning
            // null.
            return Application.Current.Resources[key];
        }
    }
}
