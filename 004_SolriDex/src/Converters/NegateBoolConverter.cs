using System;
using System.Globalization;
using Xamarin.Forms;

namespace SolriDex.Converters
{
    /// <summary>
    /// Turns true into false and false into true, in both directions; a value that is not a bool
    /// counts as false.
    /// </summary>
    public class NegateBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
