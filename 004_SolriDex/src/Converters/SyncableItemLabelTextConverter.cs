using System;
using System.Globalization;
using SolriDex.Models;
using Xamarin.Forms;

namespace SolriDex.Converters
{
    /// <summary>
    /// Describes an ISyncable's offline copy: "Not Synced" when it has none, "Out of Sync" when the
    /// server has changed since, "Synced" otherwise. Anything else gives an empty text.
    /// </summary>
    public class SyncableItemLabelTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ISyncable item)
            {
                return !item.IsSynced ? "Not Synced" : item.IsOutOfSync ? "Out of Sync" : "Synced";
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
