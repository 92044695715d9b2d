/*
 * Maps an open flag to a text color and back; any value other than true, null included, becomes
 * red.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Velnobex.Converters
{
    // Abierto (true) en negro, cerrado (false) en rojo, como Methods.ConvertHorario
    public class BoolToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool abierto && abierto ? Color.Black : Color.Red;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only exactly Color.Black converts back to true.
            return value is Color color && color == Color.Black;
        }
    }
}
