/*
 * Combines a prefix picker and a phone-number entry into one PhoneInfo, exposed through a two-way
 * bindable property. The picker takes its items from Prefijos on the inherited binding context and
 * shows each item's prefijo. Every change of selection or text builds a new PhoneInfo, so a bound
 * view model receives a new object each time.
 */
using System.Collections;
using System.Linq;
using Velnobex.ViewModels.Phone;
using Xamarin.Forms;

namespace Velnobex.Controls
{
    public class PhoneControl : ContentView
    {
        public static readonly BindableProperty PhoneDataProperty =
            BindableProperty.Create(nameof(PhoneData), typeof(PhoneInfo), typeof(PhoneControl), null, BindingMode.TwoWay);

        public PhoneInfo PhoneData
        {
            get => (PhoneInfo)GetValue(PhoneDataProperty);
            set => SetValue(PhoneDataProperty, value);
        }

        readonly Picker picker;
        readonly Entry entry;

        // Prefijo del país (de los prefijos del view model) y número de teléfono
        public PhoneControl()
        {
            picker = new Picker { ItemDisplayBinding = new Binding("prefijo") };
            picker.SetBinding(Picker.ItemsSourceProperty, "Prefijos");
            picker.PropertyChanged += (sender, e) =>
            {
                // When the items arrive and nothing is selected yet, the first prefix is chosen; a
                // null or empty source leaves SelectedIndex at -1.
                if (e.PropertyName == Picker.ItemsSourceProperty.PropertyName && picker.SelectedIndex < 0 && (picker.ItemsSource?.Cast<object>().Any() ?? false))
                    picker.SelectedIndex = 0;
            };
            picker.SelectedIndexChanged += (sender, e) => UpdatePhoneData();
            entry = new Entry { Keyboard = Keyboard.Telephone, Placeholder = "Número de teléfono", HorizontalOptions = LayoutOptions.FillAndExpand };
            entry.TextChanged += (sender, e) => UpdatePhoneData();
            var layout = new StackLayout { Orientation = StackOrientation.Horizontal };
            layout.Children.Add(picker);
            layout.Children.Add(entry);
            Content = layout;
        }

        void UpdatePhoneData()
        {
            // Prefijo is null when nothing is selected or when the selected item is not a
            // PrefijosTelefonicos.
            PhoneData = new PhoneInfo
            {
                PhoneNumber = entry.Text,
                Prefijo = picker.SelectedItem as RequestPhoneViewModel.PrefijosTelefonicos
            };
        }
    }
}
