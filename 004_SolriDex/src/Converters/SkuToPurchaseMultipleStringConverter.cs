using System;
using System.Globalization;
using ApiModels;
using Xamarin.Forms;

namespace SolriDex.Converters
{
    /// <summary>
    /// Gives the purchase multiple as text, from a SimpleSku or from its PurchaseMultiplesQty.
    /// </summary>
    public class SkuToPurchaseMultipleStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is SimpleSku sku ? sku.PurchaseMultiplesQty.ToString() : value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
