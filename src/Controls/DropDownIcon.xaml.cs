/*
 * Wraps a XAML-defined picker in a Frame so that tapping the frame opens the picker. It exposes
 * two-way bindable properties for the list, selection and extra attributes, plus a command. When
 * the picker's selection changes, the control raises its own SelectedIndexChanged event and closes
 * the picker.
 */
using System;
using System.Collections;
using System.Windows.Input;
using XamEffects;
using Xamarin.Forms;

namespace Velnobex.Controls
{
    public partial class DropDownIcon : Frame
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                "ItemsSource",
                typeof(IList),
                typeof(DropDownIcon),
                null,
                BindingMode.TwoWay);

        /// <summary>
        /// The equality guard applies only to assignments through this CLR property, because
        /// bindings write ItemsSourceProperty directly through SetValue.
        /// </summary>
        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set
            {
                if (Equals(ItemsSource, value))
                    return;
                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged(nameof(ItemsSource));
            }
        }

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(
                "SelectedIndex",
                typeof(int),
                typeof(DropDownIcon),
                null,
                BindingMode.TwoWay);

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set
            {
                if (SelectedIndex == value)
                    return;
                SetValue(SelectedIndexProperty, value);
                OnPropertyChanged(nameof(SelectedIndex));
            }
        }
        /// <summary>
        /// Raised only from the picker's handler, not from the SelectedIndex setter, so setting
        /// SelectedIndex in code does not fire it.
        /// </summary>
        public event EventHandler SelectedIndexChanged;

        public static readonly BindableProperty AttributesProperty =
            BindableProperty.Create(
                "Attributes",
                typeof(object),
                typeof(DropDownIcon),
                null,
                BindingMode.TwoWay);

        public object Attributes
        {
            get => GetValue(AttributesProperty);
            set
            {
                if (Equals(Attributes, value))
                    return;
                SetValue(AttributesProperty, value);
                OnPropertyChanged(nameof(Attributes));
            }
        }

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(
                "SelectedItem",
                typeof(object),
                typeof(DropDownIcon),
                null,
                BindingMode.TwoWay);

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set
            {
                if (Equals(SelectedItem, value))
                    return;
                SetValue(SelectedItemProperty, value);
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        private ICommand direccionesCommand;
        /// <summary>
        /// Backed by a plain field rather than a BindableProperty, so unlike the other properties
        /// it cannot be the target of a XAML binding.
        /// </summary>
        public ICommand DireccionesCommand
        {
            get { return direccionesCommand; }
            set
            {
                if (Equals(direccionesCommand, value))
                    return;
                direccionesCommand = value;
                OnPropertyChanged(nameof(DireccionesCommand));
            }
        }

        /// <summary>
        /// Both tap handlers set this to true, and nothing in this class clears it.
        /// </summary>
        public bool actionClick = false;
        public DropDownIcon()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Focusing the picker is what opens its selection UI, so a tap anywhere on the frame's
        /// recognizer opens the list.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            actionClick = true;
            picker.Focus();
        }

        /// <summary>
        /// The event is re-raised with this control as sender, so subscribers see the DropDownIcon
        /// rather than the inner picker. Unfocusing afterwards closes the picker once a choice is
        /// made.
        /// </summary>
        private void picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectedIndexChanged?.Invoke(this, e);
            picker.Unfocus();
        }

        /// <summary>
        /// Records the tap without focusing the picker.
        /// </summary>
        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            actionClick = true;
        }
    }
}
