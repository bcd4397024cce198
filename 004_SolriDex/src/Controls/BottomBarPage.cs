using System;
using System.Collections.Specialized;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace SolriDex.Controls
{
    /// <summary>
    /// TabbedPage with its tab bar at the bottom on every platform. Each tab's badge count is kept
    /// on its page through SetBadgeCount.
    /// </summary>
    public class BottomBarPage : Xamarin.Forms.TabbedPage
    {
        /// <summary>
        /// Raised after tabs are added, removed or replaced, so whoever draws the bar can redraw it.
        /// </summary>
        public virtual event EventHandler UpdatedChildren;

        public BottomBarPage()
        {
            On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
        }

        protected override void OnPagesChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnPagesChanged(e);

            UpdatedChildren?.Invoke(this, EventArgs.Empty);
        }
    }
}
