using System;
using System.Globalization;
using Xamarin.Forms;

namespace SolriDex.Converters
{
    /// <summary>
    /// Formats a number held in a string, such as "12.5", as currency for the current culture:
    /// "$12.50". Text that is not a number is returned unchanged.
    /// </summary>
    public class NumberStringToCurrencyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string text && decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal number))
            {
                return number.ToString("C");
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
