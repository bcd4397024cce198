using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Controls.Interface
{
    /// <summary>
    /// Horizontal separator line, 1 unit high and medium gray unless HeightRequest, Style or
    /// BackgroundColor say otherwise. VerticalRow is its vertical counterpart.
    /// </summary>
    public class HorizontalRow : BoxView
    {
        public HorizontalRow()
        {
            HeightRequest = 1;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Style = StyleHelper.GetBackgroundStyle(BackgroundStyles.BackgroundMediumGray);
        }
    }
}
