/*
 * Keeps small pieces of app state in the Xamarin.Forms application properties dictionary, with
 * each value stored as a JSON string. Set and Get are the only places that serialize and
 * deserialize, and every typed accessor goes through them under a fixed key. Styles and settings
 * are also keyed by the current API address. Recent searches and recently viewed items are read,
 * changed and written back as whole lists. PersistStorage is the step that writes the dictionary
 * to disk, and it leaves access tokens out unless RememberMe is on.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using SolriDex.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using ApiModels2.Helpers;
using ApiModels;
using WAChat;
using FFImageLoading.Forms;
using Xamarin.Essentials;

namespace SolriDex.Helpers
{
	/// <summary>
	/// Handles basic caching of Xamarin App Properties.
	/// 
	/// Access tokens are not persisted when the
	/// properties are saved unless Remember Me
	/// is set to true in the App settings
	/// (See StorageHelper.GetRememberMe() & StorageHelper.SetRememberMe(bool))
	/// </summary>
	public static class StorageHelper
	{
		/// <summary>
		/// Stores the value as JSON and returns it unchanged. A null value writes nothing, so any
		/// earlier value under the key stays in place; use Remove to delete it.
		/// </summary>
		public static object Set(string key, object value)
		{
			if (value != null)
				Application.Current.Properties[key] = JsonConvert.SerializeObject(value);

			return value;
		}
		public static bool Remove(string key)
		{
			return Application.Current.Properties.Remove(key);
		}

		/// <summary>
		/// Returns default(T) when the key is missing, and also when the stored entry is not a
		/// string or does not deserialize as T. For example, Get&lt;bool&gt; on a missing key gives
		/// false and Get&lt;DateTime&gt; gives DateTime.MinValue.
		/// </summary>
		public static T Get<T>(string key)
		{
			if (Application.Current.Properties.ContainsKey(key))
			{
				try
				{
					return JsonConvert.DeserializeObject<T>((string)Application.Current.Properties[key]);
				}
				catch (Exception ex)
				{
					// Errors are passed to Log and not rethrown, so callers only ever see the
					// default value.
					ex.Log("StorageHelper", "Get", "");
				}
			}
            return default(T);
		}
		public static async Task PersistStorage()
		{
            //Stores Remember Me locally until the user decides otherwise
            bool rememberMe = GetRememberMe();
            // Holds the tokens taken out of the dictionary, so they can be put back after the
            // save.
            IOAuthAccessCredentials tmpAccessTokens = null;

            if (rememberMe == false)
            {
                tmpAccessTokens = GetAccessTokens();
                // The tokens must be removed before SavePropertiesAsync so they never reach the
                // saved copy.
                Remove("AccessTokens");
            }

            await Application.Current.SavePropertiesAsync();

            if (rememberMe == false && tmpAccessTokens != null)
            {
                // Putting the tokens back in memory keeps the current session signed in, even
                // though only the saved copy lacks them.
                SetAccessTokens(tmpAccessTokens);
            }
        }

        public static void SetSiteAddress(string address) {
            Set("Domain", address);
        }

        public static string GetApiAddress() {
            // Only return the set site property when using the master branch 
            // of TaldaTro. This allows for branches to always include the 
            // proper address to ensure a user doesn't run into errors by 
            // designating a bad domain.
            if (App.AppConfig.IsMasterBranch)
            {
                return Get<string>("Domain");
            }
            else
            {
                return App.AppConfig.ApiAddress;
            }            
        }

        public static IOAuthAccessCredentials GetAccessTokens() => 
            Get<OAuthAccessCredentials>("AccessTokens");

        public static void SetAccessTokens(IOAuthAccessCredentials credentials) 
        {
            Set("AccessTokens", credentials);
        }
        
        public static void SetCustomerCode(string customerCode)
        {
            Set("CustomerCode", customerCode);
        }

        public static string GetCustomerCode()
        {
            return Get<string>("CustomerCode");
        }

        public static bool ClearAccessTokens() => Remove("AccessTokens");

        public static void SetSiteStyles(System.Collections.Generic.IEnumerable<ApiModels.Style> styles) => 
            Set(GetSiteStylesKey(), styles);
        
        public static System.Collections.Generic.IEnumerable<ApiModels.Style> GetSiteStyles() =>
            Get<System.Collections.Generic.IEnumerable<ApiModels.Style>>(GetSiteStylesKey());

        /// <summary>
        /// Including the API address gives each backend its own cached styles, so if the address
        /// changes, styles cached for the old one are not returned.
        /// </summary>
        private static string GetSiteStylesKey() => "Styles" + "-" + GetApiAddress();

        public static void SetSiteSettings(ApiModels.Settings settings)
        {
            Set(GetSiteSettingsKey(), settings);
            // Writes an expiry two hours ahead under a key derived from the settings key. For
            // example, settings saved at 10:00 are treated as expired by GetSiteSettings(true)
            // from 12:00 on.
            Set(GetSiteSettingsKey() + "-expiry", DateTime.Now.AddHours(2));
        }

        public static ApiModels.Settings GetSiteSettings(bool checkExpiry = false)
        {
            if (checkExpiry == true)
            {
                DateTime expiry = Get<DateTime>(GetSiteSettingsKey() + "-expiry");

                // A missing expiry entry deserializes as DateTime.MinValue, so settings with no
                // recorded expiry count as expired.
                if (expiry == DateTime.MinValue || expiry < DateTime.Now)
                {
                    return null;
                }
            }

            return Get<ApiModels.Settings>(GetSiteSettingsKey());
        }

        private static string GetSiteSettingsKey() => "Settings" + "-" + GetApiAddress();

        public static void ClearSiteSettings() => Remove(GetSiteSettingsKey());
        
        public static void AddRecentSearch(RecentSearch search) {
            // Cache max 10 recent items, distinct by search?.Query.ToString()
            var searches = GetRecentSearches()?.ToList() ?? new System.Collections.Generic.List<RecentSearch>();

            // The new search goes in at index 0 before grouping. GroupBy keeps groups in order of
            // first appearance and First takes the earliest entry, so a repeated query moves to
            // the top and its older copy is dropped.
            searches.Insert(0, search);

            searches = searches.GroupBy(s => s.Query)
                .Select(g => g.First())
                .ToList();

            // Trims from the end, which drops the oldest entries. Adding an eleventh distinct
            // query removes the one that was last.
            while (searches.Count() > 10) {
                searches.RemoveAt(searches.Count() - 1);
            }

            SetRecentSearches(searches);
        }

        public static void RemoveRecentSearch(string query) {
            var searches = GetRecentSearches()?.ToList() ?? new System.Collections.Generic.List<RecentSearch>();

            // Writes back every entry whose Query is unequal to query; with nothing stored, an
            // empty list is written.
            SetRecentSearches(searches.Where(s => s.Query != query).ToList());
        }

        public static System.Collections.Generic.IEnumerable<RecentSearch> GetRecentSearches() => 
            Get<System.Collections.Generic.IEnumerable<RecentSearch>>("RecentSearches");
        public static void SetRecentSearches(System.Collections.Generic.IEnumerable<RecentSearch> searches) => 
            Set("RecentSearches", searches);
        public static void ClearRecentSearches() => 
            Remove("RecentSearches");
        
        public static void AddRecentlyViewedItem(SimpleSku item) {
            var items = _GetRecentlyViewedItemsInternal()?.ToList() ?? new System.Collections.Generic.List<RecentlyViewedHolder>();
            // A new holder with the current time goes in front, so viewing an item again refreshes
            // its AddedDate when duplicates collapse below.
            items.Insert(0, new RecentlyViewedHolder {
                Sku = item,
                AddedDate = DateTime.Now
            });
            var groupItems = items.GroupBy(i => i.Sku.PartNo)
                            .Select(g => g.First())
                            .ToList();

            items = groupItems;
            // At most six items are kept; the oldest fall off the end.
            while (items.Count() > 6) {
                items.RemoveAt(items.Count() - 1);
            }

            SetRecentlyViewedItems(items);
        }

        public static void RemoveRecentlyViewed(string partNumber) {
            var items = _GetRecentlyViewedItemsInternal()?.ToList() ?? new System.Collections.Generic.List<RecentlyViewedHolder>();

            // Drops entries whose part number matches by InvariantEquals, and collapses duplicates
            // by PartNo in the same pass.
            SetRecentlyViewedItems(items.Where(i => i.Sku.PartNo.InvariantEquals(partNumber) == false)
                                        .GroupBy(i => i.Sku.PartNo)
                                        .Select(g => g.First())
                                        .ToList());
        }

        public static void ClearRecentlyViewed() => Remove("RecentlyViewedItemsNew");

        /// <summary>
        /// Pairs each SKU with the time it was added, so reads can leave out entries older than
        /// seven days.
        /// </summary>
        private class RecentlyViewedHolder {
            public DateTime AddedDate { get; set; }
            public SimpleSku Sku { get; set; }
        }

        /// <summary>
        /// Only tokens, recently viewed items and recent searches are cleared; RememberMe, customer
        /// code and the other keys stay.
        /// </summary>
        public static void ClearLocalAccountInfo() {
            ClearAccessTokens();
            ClearRecentlyViewed();
            ClearRecentSearches();
        }

        private static System.Collections.Generic.IEnumerable<RecentlyViewedHolder> _GetRecentlyViewedItemsInternal() {
            var ret = Get<System.Collections.Generic.IEnumerable<RecentlyViewedHolder>>("RecentlyViewedItemsNew")?.ToList() 
                ?? new System.Collections.Generic.List<RecentlyViewedHolder>();

            // Migrate recently viewed items from the old format into the new format so items can expire.
            var old = Get<System.Collections.Generic.IEnumerable<SimpleSku>>("RecentlyViewedItems");
            if (old != null && old.Count() > 0) {
                // Old entries are added after the new-format ones, so a new-format entry wins on a
                // shared PartNo. Migrated items get the current time and so stay visible for
                // another seven days.
                ret.AddRange(old.Select(i => new RecentlyViewedHolder { AddedDate = DateTime.Now, Sku = i }));
                ret = ret.GroupBy(i => i.Sku.PartNo)
                            .Select(g => g.First())
                            .ToList();
                SetRecentlyViewedItems(ret);
                // Removing the old key after saving the merged list means the migration runs only
                // once.
                Remove("RecentlyViewedItems");
            }

            return ret;
        }

        /// <summary>
        /// Reads the new key directly without migrating, so old-format items appear here only after
        /// an add or remove has run the migration.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<SimpleSku> GetRecentlyViewedItems() {
            var olderThan = DateTime.Now.AddDays(-7);
            var holders = Get<System.Collections.Generic.IEnumerable<RecentlyViewedHolder>>("RecentlyViewedItemsNew");
            if (holders == null) {
                // Returns null, not an empty sequence, when nothing has been stored.
                return null;
            }
            // The cutoff is taken once, before filtering. An item added eight days ago is left out
            // but stays in storage until the six-item cap pushes it out.
            return holders.Where(h => h.AddedDate > olderThan).Select(h => h.Sku);
        }

        private static void SetRecentlyViewedItems(System.Collections.Generic.IEnumerable<RecentlyViewedHolder> items) => Set("RecentlyViewedItemsNew", items);

        public static void SetIsLoggedIn(bool isLoggedIn) => Set("IsLoggedIn", isLoggedIn);
        /// <summary>
        /// Returns false both when the flag is false and when it was never set; HasLoggedIn tells
        /// these two cases apart.
        /// </summary>
        public static bool GetIsLoggedIn() => Get<bool>("IsLoggedIn");

        /// <summary>
        /// Returns whether or not the user has logged in successfully on the current device.
        /// </summary>
        /// <returns>True if the user has ever logged in</returns>
        public static bool HasLoggedIn() => Application.Current.Properties.ContainsKey("IsLoggedIn");

        public static void SetIsRetail(bool isRetail) => Set("IsRetail", isRetail);
        public static bool GetIsRetail() => Get<bool>("IsRetail");

	    /// <summary>
	    /// Stores the user's last action time. This is compared against possible application 
        /// cold / warm starts on execution of the splash page to determine the length of time
        /// the app has been in the background.
	    /// </summary>
	    /// <param name="time">Time that the app is suspended in the background</param>
        public static void SetSleepTime(DateTime time) => Set("SleepTime", time);

        /// <summary>
        /// Nullable, so an unset sleep time comes back as null rather than DateTime.MinValue.
        /// </summary>
        public static DateTime? GetSleepTime() => Get<DateTime?>("SleepTime");

        public static bool ClearSleepTime() => Remove("SleepTime");

        /// <summary>
        /// Never returns null; a missing or unreadable entry gives fresh default preferences.
        /// </summary>
        public static AppPreferences GetAppPreferences() => Get<AppPreferences>("AppPreferences") ?? new AppPreferences();
        public static void SetAppPreferences(AppPreferences preferences) => Set("AppPreferences", preferences);

        public static Cookie GetCartNumberCookie() => Get<Cookie>("CartCookie");

        public static void SetCartNumberCookie(ApiAccess access) {
            // Only the first cookie named cartno for the base address is stored. If there is none,
            // any cookie stored earlier is left as it was.
            foreach(Cookie cookie in access.CookieContainer.GetCookies(access.BaseAddress) ?? new CookieCollection()) {
                if (cookie.Name.InvariantEquals("cartno")) {
                    Set("CartCookie", cookie);
                    return;
                }
            }
        }
        public static AppVersion GetLastNewFeaturesRelease() => Get<AppVersion>("LastNewFeatures") ?? new AppVersion();
        public static void SetLastNewFeaturesRelease(AppVersion version) {
            // Invalid versions are ignored and the stored release is left unchanged.
            if (version.Valid == false) return;
            Set("LastNewFeatures", version);
        }

        public static bool GetRememberMe() {
            // RememberMe defaults to true, so tokens are kept when the setting was never stored or
            // cannot be read.
            bool ret = true;

            try
            {
                object obj = Get<object>("RememberMe");

                if (obj != null) {
                    // The stored JSON boolean comes back as an object and is converted here; any
                    // conversion error is swallowed and the default is kept.
                    ret = Convert.ToBoolean(obj);
                }

            } catch { }

            return ret;
        }

        public static void SetRememberMe(bool rememberMe) => Set("RememberMe", rememberMe);

        public static void SetForgotPasswordGuid(string guid) {
            // Null or empty values are ignored, so an earlier value is not overwritten with
            // nothing.
            if (guid.IsNullOrEmpty() == false) Set("ForgotPasswordGuid", guid);
        }
        public static string GetForgotPasswordGuid() => Get<string>("ForgotPasswordGuid");
        public static bool ClearForgotPasswordGuid() => Remove("ForgotPasswordGuid");

        public static void SetNewUserGuid(string guid) {
            if (guid.IsNullOrEmpty() == false) Set("NewUserGuid", guid);
        }

        public static string GetNewUserGuid() => Get<string>("NewUserGuid");
        public static bool ClearNewUserGuid() => Remove("NewUserGuid");

        public static void SetChatUserId(string userId) => Set("ChatUserId", userId);
        public static string GetChatUserId() => Get<string>("ChatUserId");
        public static bool ClearChatUserId() => Remove("ChatUserId");
    }
}
