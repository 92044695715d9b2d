/*
 * Value converter that picks one of four image sources for a card number by matching its leading
 * digits after all spaces are removed.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Velnobex.Helpers
{
    // Imagen de la marca de la tarjeta según sus primeros dígitos
    public class CardNumberToImageConverter : IValueConverter
    {
        public ImageSource AmericanExpress { get; set; }
        public ImageSource Visa { get; set; }
        public ImageSource MasterCard { get; set; }
        public ImageSource NotRecognized { get; set; }
        public bool VisibleScanner { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var number = (value as string)?.Replace(" ", string.Empty);
            // Null, non-string, empty or all-space input shows NotRecognized.
            if (string.IsNullOrEmpty(number))
                return NotRecognized;
            // Checks run in order: 34 or 37, then any leading 4, then a two-digit prefix from 51
            // to 55. For example, "5312 0000" becomes "53120000", and its prefix 53 gives
            // MasterCard.
            if (number.StartsWith("34") || number.StartsWith("37"))
                return AmericanExpress;
            if (number.StartsWith("4"))
                return Visa;
            if (number.Length >= 2 && int.TryParse(number.Substring(0, 2), out int prefix) && prefix >= 51 && prefix <= 55)
                return MasterCard;
            return NotRecognized;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
