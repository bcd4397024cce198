using System;
using System.Globalization;
using Xamarin.Forms;

namespace SolriDex.Converters
{
    /// <summary>
    /// True for a string with any non-blank text, false for null, empty or whitespace.
    /// </summary>
    public class FilledStringToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value as string).IsNullOrWhiteSpace();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
