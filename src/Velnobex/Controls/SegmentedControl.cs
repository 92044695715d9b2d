/*
 * Shows a horizontal, scrollable row with one view per item of ItemsSource, each built from
 * ItemTemplate and bound to its item. A tap sets ItemSelected to that item. The change callback
 * then uses reflection to flip each item's indicator property and raises SelectedItemChanged with
 * the item and its index. Changing ItemsSource or ItemTemplate rebuilds the whole row.
 */
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Velnobex.Controls
{
    public class SegmentedControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SegmentedControl), null, propertyChanged: (bindable, oldValue, newValue) => ((SegmentedControl)bindable).LoadItems());

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SegmentedControl), null, propertyChanged: (bindable, oldValue, newValue) => ((SegmentedControl)bindable).LoadItems());

        /// <summary>
        /// Renaming the indicator re-marks the items against the current selection, so the new
        /// property is set at once.
        /// </summary>
        public static readonly BindableProperty SelectionIndicatorProperty =
            BindableProperty.Create(nameof(SelectionIndicator), typeof(string), typeof(SegmentedControl), null, propertyChanged: (bindable, oldValue, newValue) => ((SegmentedControl)bindable).MarkSelected(((SegmentedControl)bindable).ItemSelected));

        public static readonly BindableProperty ItemSelectedProperty =
            BindableProperty.Create(nameof(ItemSelected), typeof(object), typeof(SegmentedControl), null, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((SegmentedControl)bindable).OnItemSelectedChanged(newValue));

        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        // Nombre de la propiedad booleana de cada elemento que indica si está seleccionado
        public string SelectionIndicator
        {
            get => (string)GetValue(SelectionIndicatorProperty);
            set => SetValue(SelectionIndicatorProperty, value);
        }

        public object ItemSelected
        {
            get => GetValue(ItemSelectedProperty);
            set => SetValue(ItemSelectedProperty, value);
        }

        readonly StackLayout items;

        public SegmentedControl()
        {
            items = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
            Content = new ScrollView { Orientation = ScrollOrientation.Horizontal, HorizontalScrollBarVisibility = ScrollBarVisibility.Never, Content = items };
        }

        void LoadItems()
        {
            // The old views are removed first, so a null source or template leaves the row empty.
            items.Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
                return;
            foreach (var item in ItemsSource)
            {
                var view = ItemTemplate.CreateContent() as View;
                // Template content that is not a View is skipped, so the row can hold fewer views
                // than the source has items.
                if (view == null)
                    continue;
                view.BindingContext = item;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => ItemSelected = item;
                view.GestureRecognizers.Add(tap);
                items.Children.Add(view);
            }
            // A selection that is missing from the new items is replaced by the first item, which
            // runs OnItemSelectedChanged to mark the items and raise the event. An empty source
            // gives null, and if the selection was already null no event fires. A selection that
            // is kept is only re-marked.
            if (ItemSelected == null || !ItemsSource.Cast<object>().Contains(ItemSelected))
                ItemSelected = ItemsSource.Cast<object>().FirstOrDefault();
            else
                MarkSelected(ItemSelected);
        }

        void OnItemSelectedChanged(object newValue)
        {
            MarkSelected(newValue);
            // IndexOf matches with Equals, so with duplicate items the first match wins; a
            // selection not in the source, or a null source, gives -1.
            var index = ItemsSource == null ? -1 : ItemsSource.Cast<object>().ToList().IndexOf(newValue);
            SelectedItemChanged?.Invoke(this, new SelectedItemChangedEventArgs(newValue, index));
        }

        void MarkSelected(object selected)
        {
            if (ItemsSource == null || string.IsNullOrEmpty(SelectionIndicator))
                return;
            foreach (var item in ItemsSource)
            {
                var property = item?.GetType().GetProperty(SelectionIndicator);
                // Items without a public, writable bool property of that name are skipped. With
                // items A, B and C and selection B, B's flag becomes true and the flags of A and C
                // become false.
                if (property != null && property.PropertyType == typeof(bool) && property.CanWrite)
                    property.SetValue(item, Equals(item, selected));
            }
        }
    }
}
