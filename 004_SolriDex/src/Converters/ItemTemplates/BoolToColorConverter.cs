/*
 * Chooses one of two colours fixed at construction. A null or non-bool value gets FalseColor, and
 * ConvertBack throws, so the converter suits only one-way bindings.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SolriDex.Converters.ItemTemplates
{
    /// <summary>
    /// Gives trueColor for true and falseColor for anything else.
    /// </summary>
    public class BoolToColorConverter : IValueConverter
    {
        /// <summary>
        /// Both colours are set once in the constructor, so each instance always maps to the same
        /// pair.
        /// </summary>
        private Color TrueColor { get; }
        private Color FalseColor { get; }

        public BoolToColorConverter(Color trueColor, Color falseColor)
        {
            TrueColor = trueColor;
            FalseColor = falseColor;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? TrueColor : FalseColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
