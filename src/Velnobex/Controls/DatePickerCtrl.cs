/*
 * DatePicker subclass that adds a Placeholder string, and a bindable property registered under the
 * same name as EnterTextProperty.
 */
using System;
using Xamarin.Forms;

namespace Velnobex.Controls
{
    public class DatePickerCtrl : DatePicker
    {
        public static readonly BindableProperty EnterTextProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(DatePickerCtrl), default(string), BindingMode.TwoWay);
        string placeholder;
        /// <summary>
        /// Stored in a private field. Notification is raised only when the text differs under
        /// ordinal comparison.
        /// </summary>
        public string Placeholder
        {
            get { return placeholder; }
            set
            {
                if (string.Equals(placeholder, value, StringComparison.Ordinal))
                {
                    return;
                }
                placeholder = value;
                OnPropertyChanged();
            }
        }
        public DatePickerCtrl()
        {
        }
    }
}
