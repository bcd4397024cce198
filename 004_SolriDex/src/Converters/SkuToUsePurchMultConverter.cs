using System;
using System.Globalization;
using ApiModels;
using Xamarin.Forms;

namespace SolriDex.Converters
{
    /// <summary>
    /// True when the item must be bought in multiples, from a SimpleSku or from its
    /// UsePurchaseMultiplesValue; false for anything else.
    /// </summary>
    public class SkuToUsePurchMultConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is SimpleSku sku ? sku.UsePurchaseMultiplesValue : value is bool use && use;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
