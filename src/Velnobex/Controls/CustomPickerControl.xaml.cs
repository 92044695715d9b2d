/*
 * Frame-based picker. A tap opens a DialogList popup that shows PickerItemsSource with
 * ItemTemplate, and the item chosen there comes back through ItemSelected into SelectedItem.
 * Setting SelectedItem binds SelectedView to the item and places the view in slContent, or removes
 * it when the selection is cleared, then raises SelectedItemEvent. ShowPlaceholder depends only on
 * whether an item is selected. ClickCommand runs the same tap handler, and a validateTap flag with
 * a two-second timer stops rapid taps from pushing several popups.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Velnobex.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamEffects;

namespace Velnobex.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomPickerControl : Frame
    {
        ICommand clickCommand;
        public ICommand ClickCommand
        {
            get { return clickCommand; }
            set
            {
                if (Equals(clickCommand, value))
                {
                    return;
                }
                clickCommand = value;
                OnPropertyChanged();
            }
        }
        public CustomPickerControl()
        {
            showPlaceholder = true;
            _PickerItemsSource = new System.Collections.ObjectModel.Collection<object>();
            _placeholder = string.Empty;

            _list = new ObservableCollection<Controls.CustomItems>()
            {
                new CustomItems(){ Text = "Red"},
                new CustomItems(){ Text = "Blue"},
                new CustomItems(){ Text = "Yellow"},
                new CustomItems(){ Text = "Green"},
                new CustomItems(){ Text = "Orange"}
            };

            // Passes this control as sender, so the command and a direct tap share the same
            // debounce flag.
            ClickCommand = new Command(() =>
            {
                TapGestureRecognizer_Tapped(this, new EventArgs());
            });
            InitializeComponent();
        }
        bool showPlaceholder;
        /// <summary>
        /// True whenever no item is selected. It has no setter, so the SelectedItem setter raises
        /// its change notification.
        /// </summary>
        public bool ShowPlaceholder => _selectedItem == null;
        /// <summary>
        /// Set when a tap is accepted and cleared by a timer two seconds later. Taps that arrive in
        /// between open no other dialog.
        /// </summary>
        public bool validateTap ;
        /// <summary>
        /// Eventos que devuelve el control
        /// </summary>
        public event Action<object> SelectedItemEvent;
        View selectedView;
         /// <summary>
         /// View shown in slContent for the selected item. If it is still null when an item is
         /// selected, a plain Label is created.
         /// </summary>
         public View SelectedView
        {
            get { return selectedView; }
            set
            {
                if (Equals(selectedView, value))
                {
                    return;
                }
                selectedView = value;
                OnPropertyChanged();
            }
        }

        DataTemplate itemTemplate;
         public DataTemplate ItemTemplate
        {
            get { return itemTemplate; }
            set
            {
                if (Equals(itemTemplate, value))
                {
                    return;
                }
                itemTemplate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Establecemos los valores para el dialogo
        /// </summary>
        IList _PickerItemsSource;
        public IList PickerItemsSource
        {
            get { return (IList)GetValue(PickerItemsSourceProperty); }
            set
            {
                if (Equals(_PickerItemsSource, value))
                {
                    return;
                }
                SetValue(PickerItemsSourceProperty, value);
                OnPropertyChanged();
            }
        }
        object _selectedItem;
        /// <summary>
        /// Selección del elemento  de la lista
        /// </summary>
        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Assigning the current item again returns early, so it raises no notification and
                // no SelectedItemEvent.
                if (Equals(_selectedItem, value))
                {
                    return;
                }
                _selectedItem = value;
                if (value != null)
                {
                    if (SelectedView == null)
                    {
                        SelectedView = new Label();
                    }

                    // The view shows the item through its BindingContext. It is added to slContent
                    // only once, even across several selections.
                    SelectedView.BindingContext = _selectedItem;
                    if (!slContent.Children.Contains(SelectedView))
                    {
                        slContent.Children.Add(SelectedView);
                    }
                }

                OnPropertyChanged();
                OnPropertyChanged(nameof(ShowPlaceholder));
         
                // Clearing the selection removes the view from slContent but keeps the
                // SelectedView instance for later selections.
                if (value == null)
                {
                    if (slContent.Children.Contains(SelectedView))
                    {
                        slContent.Children.Remove(SelectedView);
                    }

                    _selectedItem = null;
                }

                // Listeners receive the new item, or null when the selection was cleared.
                SelectedItemEvent?.Invoke(_selectedItem);
            }
        }
        string _placeholder;
        /// <summary>
        /// Placeholder Default
        /// </summary>
        public string Placeholder
        {
            get { return _placeholder; }
            set
            {
                if (string.Equals(_placeholder, value, StringComparison.Ordinal))
                {
                    return;
                }
                _placeholder = value;
                OnPropertyChanged();
            }
        }
        public ObservableCollection<CustomItems> _list;
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        { //selecciona elemento
            // Example: taps at 0 s and 1 s open one dialog, and the timer started at 0 s clears
            // the flag at 2 s. Every tap starts its own timer, and returning false stops each
            // timer after its first run.
            if (!validateTap)
            {
                validateTap = true;
                var dialog = new DialogList(ItemTemplate, PickerItemsSource, ItemSelected);
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(dialog,true);

            }
            Device.StartTimer(TimeSpan.FromSeconds(2), () =>
            {
                validateTap = false;
                return validateTap;
            });

        }

        /// <summary>
        /// Callback given to DialogList. It sends the list's selection through the SelectedItem
        /// setter, so the view and event update.
        /// </summary>
        void ItemSelected(SelectedItemChangedEventArgs e)
        {
            SelectedItem = e.SelectedItem;
        }
        public static readonly BindableProperty PickerItemsSourceProperty =
            BindableProperty.Create(nameof(PickerItemsSource), typeof(IList), typeof(CustomPickerControl));
    }
}
