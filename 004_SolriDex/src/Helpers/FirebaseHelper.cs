/*
 * Forwards analytics events, screen names and the user id to the IFirebaseAnalytics implementation
 * resolved through DependencyService. Each event is named by an EventTypes member. Payloads are
 * put into a string-to-string dictionary before they are passed on. When no implementation is
 * registered, every call does nothing.
 */
using ApiModels2.Helpers;
using System;
using System.Collections.Generic;
using SolriDex.Models;
using Xamarin.Forms;

namespace SolriDex.Helpers
{
    public class FirebaseHelper
    {
        /// <summary>
        /// Member names are sent verbatim as event names through ToString, so renaming or re-casing
        /// a member changes the event recorded in analytics.
        /// </summary>
        public enum EventTypes
        {
            // Analytics
            Add_To_Cart,
            Checkout_Started,
            Checkout_Completed,
            View_Search_Result,
            View_Item_Detail,
            View_Item_Inventory_Detail,
            View_Cart,
            View_Cart_Record,
            Login,
            Login_Failed,
            Logout,
            View_Invoice,
            View_Statement,
            View_Quote,
            Submit_Quote,
            View_Order,
            Click_Category_Node,
            Search_Filter_Popup_Opened,
            Apply_Search_Filter,
            Removed_Search_Filter_Facet,
            Used_Biometrics,
            Canceled_Biometrics,
            Add_To_Favorites_Popup_Opened,
            Added_To_Favorites,
            Created_New_Favorites_Category,
            Clicked_App_Feedback,
            Wish_List_Deleted,
            Wish_List_Created,
            Wish_List_Renamed,
            Wish_List_Item_Removed,
            Wish_List_Item_Added,
            Wish_List_Request_Quote,
            Add_To_Wish_List_Popup_Opened,
            Order_Template_Quick_Checkout_Summary_Created,
            Order_Template_Quick_Checkout_Submitted,
            Order_Template_Quick_Checkout_Cart_Deleted,
            Started_User_Registration,
            User_Registration_Verified_PIN,
            Completed_User_Registration,
            Synced_Order_Templates,
            Synced_Favorites,
            Synced_Wish_lists,
        }

        /// <summary>
        /// Passes null parameters, so the event is logged by name only.
        /// </summary>
        public static void LogEvent(EventTypes type)
        {
            DependencyService.Get<IFirebaseAnalytics>()?.LogEvent(type.ToString(), null);
        }

        public static void LogEvent(EventTypes type, Dictionary<string, string> @params)
        {
            DependencyService.Get<IFirebaseAnalytics>()?.LogEvent(type.ToString(), @params);
        }

        /// <summary>
        /// Wraps the text under the single key "Payload"; a string argument binds to this overload
        /// rather than the object one.
        /// </summary>
        public static void LogEvent(EventTypes type, string payload)
        {
            DependencyService.Get<IFirebaseAnalytics>()?.LogEvent(type.ToString(), new Dictionary<string, string> { { "Payload", payload } });
        }

        public static void LogEvent(EventTypes type, object payload)
        {
            // Non-string payloads are converted with Stringify; a null payload yields a null value
            // under the "Payload" key.
            DependencyService.Get<IFirebaseAnalytics>()?.LogEvent(type.ToString(), new Dictionary<string, string> { { "Payload", payload?.Stringify() } });
        }

        public static void SetCurrentScreen(string screenName, string screenClassOverride)
        {
            // Only this call is guarded: failures go to LogInternal instead of propagating,
            // whereas exceptions from the LogEvent and SetUserId calls reach the caller.
            try
            {
                DependencyService.Get<IFirebaseAnalytics>()?.SetCurrentScreen(screenName, screenClassOverride);
            }
            catch (Exception ex)
            {
                ex.LogInternal();
            }
        }

        public static void SetUserId(string username)
        {
            DependencyService.Get<IFirebaseAnalytics>()?.SetUserId(username);
        }
    }
}
