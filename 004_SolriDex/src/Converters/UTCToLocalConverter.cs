using System;
using System.Globalization;
using Xamarin.Forms;

namespace SolriDex.Converters
{
    /// <summary>
    /// Converts a UTC DateTime to the device's local time, and back. A DateTime of unspecified
    /// kind is taken as UTC; any other value is returned unchanged.
    /// </summary>
    public class UTCToLocalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime date)
            {
                return (date.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(date, DateTimeKind.Utc) : date).ToLocalTime();
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime date)
            {
                return date.ToUniversalTime();
            }

            return value;
        }
    }
}
