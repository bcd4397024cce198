/*
 * Gathers string key constants in one place so every caller names the same entry. Because they are
 * const, their values are compiled into the code that uses them, so changing a value means
 * rebuilding that code.
 */
namespace SolriDex.Models
{
    public static class DataKeys
    {
        public const string UserName = "UserName";
        public const string AccessTokens = "AccessTokens";
        public const string ApiKey = "ApiKey";
        public const string Domain = "Domain";
        public const string RememberMe = "RememberMe";
        public const string Styles = "Styles";
        public const string CartNumber = "CartNumber";
        public const string Settings = "Settings";
        public const string User = "User";
        public const string RecentSearches = "RecentSearches";
        /// <summary>
        /// This constant's name and its value differ: it holds the plain "RecentlyViewedItems",
        /// while RecentlyViewedItems below holds "RecentlyViewedItemsNew", so the two keys never
        /// collide.
        /// </summary>
        public const string RecentlyViewedItemsOld = "RecentlyViewedItems";
        public const string RecentlyViewedItems = "RecentlyViewedItemsNew";
        public const string IsLoggedIn = "IsLoggedIn";
        public const string SleepTime = "SleepTime";
        public const string CartCookie = "CartCookie";
        public const string AppPreferences = "AppPreferences";
        public const string LastNewFeatures = "LastNewFeatures";
        public const string IsRetail = "IsRetail";
        public const string ForgotPasswordGuid = "ForgotPasswordGuid";
        public const string NewUserGuid = "NewUserGuid";
        public const string ChatUserId = "ChatUserId";
        public const string CustomerCode = "CustomerCode";
    }
}
