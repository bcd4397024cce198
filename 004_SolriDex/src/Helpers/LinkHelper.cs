using ApiModels;
using CustomAlertDialogs;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using SolriDex.Models;
using SolriDex.Views.MyAccount;
using Xamarin.Forms;

namespace SolriDex.Helpers
{
    public class LinkHelper
    {
        public static Uri BuildPhoneUri(string phoneNumber)
        {
            return new Uri($"tel:{FormatPhoneForUrl(phoneNumber)}");
        }

        /// <summary>
        /// Example: "(555) 123 4567" becomes "555-123-4567"; ")" turns into "-", and the "- " pair
        /// that gives "--" collapses to one dash.
        /// </summary>
        public static string FormatPhoneForUrl(string phoneNumber)
        {
            return phoneNumber.Replace("(", "").Replace(")", "-").Replace(" ", "-").Replace("--", "-");
        }

        public static async void HandleDescriptionLinkClick(string url)
        {
            // workaround: bug fix for issue with slate needing to remove "file://"
            url = url.Remove("file://");

            // assume that this is a path to a page on their site (i.e. '/my-dealers') and prepend it with their website address
            if (url.StartsWith("/"))
                url = $"{App.AppConfig.SiteAddress}{url}";

            if (!url.StartsWith("http"))
                url = $"https://{url}";

            Uri uri = new Uri(url);

            // this is a special case IF the url is for item detail AND we have the option to use the special native screen for displaying items
            if (url.ToLower().Contains("/itemdetail"))
            {
                string itemCode = null;
                
                // check if there was a query param item code
                if (uri.Query?.ToLower().Contains("itemcode") ?? false)
                {
                    // Takes the value of the first "itemcode" key, matched without regard to case;
                    // a pair with no "=" yields the key itself as its value.
                    itemCode = uri.Query.Substring(1).Split('&').Select(s => s.Split('=')).Select(s => new KeyValuePair<string, string>(s.FirstOrDefault(), s.LastOrDefault())).Where(q => q.Key != null && q.Key.InvariantEquals("itemcode")).FirstOrDefault().Value;
                }
                else // check the url path, take the last section, which should be the item code (does not support style page at this time)
                {
                    string[] parts = uri.AbsolutePath.Split(new[]{'/'}, StringSplitOptions.RemoveEmptyEntries);

                    // Needs at least two path segments, so a bare "/itemdetail" yields no item
                    // code and falls through to opening the browser.
                    if (parts.Count() > 1)
                        itemCode = parts.Last();
                }

                // open my native item detail
                if (!itemCode.IsNullOrEmpty())
                {
                    itemCode = Uri.UnescapeDataString(itemCode); // for some reason the itemcode that comes in from pagewizard's property is encoded more than once, decode it here so it is the proper format

                    await NavigationHelper.PushAsync(new SearchResultsPage(new SearchItemsParams
                    {
                        Keyword = itemCode
                    }, itemCode, true, true));

                    // Returning here keeps the browser from also opening once the native page is
                    // shown.
                    return;
                }
            }

            // Reached for every non-item-detail link and for item-detail links where no item code
            // could be found.
            Device.OpenUri(uri);
        }
    }
}
