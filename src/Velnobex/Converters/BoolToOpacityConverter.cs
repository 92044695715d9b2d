/*
 * Maps a closed flag to an opacity, where true gives 0.5 and anything else gives 1.0.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Velnobex.Converters
{
    // Atenúa lo que está cerrado (true)
    public class BoolToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool cerrado && cerrado ? 0.5 : 1.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any opacity below 1.0 counts as closed, so 0.5 and 0.9 both give true.
            return value is double opacity && opacity < 1.0;
        }
    }
}
