/*
 * Turns an open flag into "Abierto" or "Cerrado"; anything other than true, null included, reads
 * "Cerrado".
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Velnobex.Converters
{
    public class BoolToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool abierto && abierto ? "Abierto" : "Cerrado";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the exact string "Abierto" converts back to true.
            return "Abierto".Equals(value);
        }
    }
}
