/*
 * Shows a text badge on the native Android menu item that matches a Forms ToolbarItem. The service
 * finds the AppCompat toolbar by resource id in the current activity.
 */
using AndroidX.AppCompat.Widget;
using Plugin.CurrentActivity;
using System.Linq;
using SolriDex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace SolriDex.Droid.Services
{
    public class ToolbarItemBadgeService : IToolbarItemBadgeService
    {
        public void SetBadge(Xamarin.Forms.Page page, Xamarin.Forms.ToolbarItem item, string value, Xamarin.Forms.Color backgroundColor, Xamarin.Forms.Color textColor)
        {
            if (page != null && item != null)
            {
                // If no AppCompat toolbar with that id is found, nothing happens.
                if (CrossCurrentActivity.Current.Activity.FindViewById(Resource.Id.toolbar) is AndroidX.AppCompat.Widget.Toolbar toolbar)
                {
                    // The native position is taken to be the item's index after sorting the page's
                    // toolbar items by Priority, so the native menu must follow the same order.
                    var itemIndex = page.ToolbarItems.OrderBy(i => i.Priority).ToList().IndexOf(item);
                    // An index beyond the native menu's size is skipped.
                    if (toolbar.Menu.Size() > itemIndex)
                    {
                        var itemAndroid = toolbar.Menu.GetItem(itemIndex);
                        BadgeDrawable.SetBadgeText(CrossCurrentActivity.Current.Activity, itemAndroid, value, backgroundColor.ToAndroid(), textColor.ToAndroid());
                    }
                }
            }
        }
    }
}
