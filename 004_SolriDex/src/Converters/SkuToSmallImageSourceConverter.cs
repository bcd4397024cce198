using System;
using System.Globalization;
using ApiModels;
using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Converters
{
    /// <summary>
    /// Gives the small image of a SimpleSku's first image, or null when it has none.
    /// </summary>
    public class SkuToSmallImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var url = SiteHelper.GetSmallImageUrl((value as SimpleSku)?.ImageDetails);
            return url.IsNullOrEmpty() ? null : ImageSource.FromUri(new Uri(url));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
