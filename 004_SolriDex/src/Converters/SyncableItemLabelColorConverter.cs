using System;
using System.Globalization;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Forms;

namespace SolriDex.Converters
{
    /// <summary>
    /// Colour for SyncableItemLabelTextConverter's text: gray for not synced, danger for out of
    /// sync, success for synced.
    /// </summary>
    public class SyncableItemLabelColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ISyncable item)
            {
                return StyleHelper.GetDefaultColor(!item.IsSynced ? Colors.TextGray : item.IsOutOfSync ? Colors.TextDanger : Colors.TextSuccess);
            }

            return StyleHelper.GetDefaultColor(Colors.TextGray);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
