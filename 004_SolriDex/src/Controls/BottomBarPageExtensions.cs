using Xamarin.Forms;

namespace SolriDex.Controls
{
    public static class BottomBarPageExtensions
    {
        /// <summary>
        /// Attached to a tab's page; 0 means no badge.
        /// </summary>
        public static readonly BindableProperty BadgeCountProperty = BindableProperty.CreateAttached(
            "BadgeCount", typeof(int), typeof(BottomBarPageExtensions), 0);

        /// <summary>
        /// Stores the count on the page, where the tab bar reads it to draw the tab's badge.
        /// </summary>
        public static void SetBadgeCount(this Page page, int count)
        {
            page.SetValue(BadgeCountProperty, count);
        }
    }
}
