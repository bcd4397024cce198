using System;
using System.Globalization;
using ApiModels;
using Xamarin.Forms;

namespace SolriDex.Converters
{
    /// <summary>
    /// Gives the quantity step of a SimpleSku as a long: its purchase multiple when it must be
    /// bought in multiples, otherwise 1.
    /// </summary>
    public class SkuToStepQtyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is SimpleSku sku && sku.UsePurchaseMultiplesValue ? (long)sku.PurchaseMultiplesQty : 1L;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
