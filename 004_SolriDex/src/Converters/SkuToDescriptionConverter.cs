using System;
using System.Globalization;
using ApiModels;
using Xamarin.Forms;

namespace SolriDex.Converters
{
    /// <summary>
    /// Gives a SimpleSku's app description, or its cart description when that is empty, without
    /// HTML, as the SKU lists show it.
    /// </summary>
    public class SkuToDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is SimpleSku sku ? sku.AppDesc.IfNullOrEmpty(sku.CartDesc).ScrubHtml() : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
