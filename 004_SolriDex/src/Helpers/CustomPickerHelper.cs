/*
 * Builds a shipping option label. For example, a ShipValue of 5 gives "DisplayText: " plus 5 in
 * currency format, while zero or less gives DisplayText alone.
 */
using ApiModels;
using Xamarin.Forms;

namespace SolriDex.Helpers
{
    public class CustomPickerHelper
    {
        public static string ShipPickerOptionTextModifier(ShipCharges charge) =>
            charge.DisplayText + (charge.ShipValue > 0 ? ": " + charge.ShipValue.ToString("C") : "");
    }
}
