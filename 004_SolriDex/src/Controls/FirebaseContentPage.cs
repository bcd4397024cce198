using System.Collections.Generic;
using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Controls
{
    /// <summary>
    /// Base page that reports itself to analytics as the current screen each time it appears, and
    /// receives the navigation hooks raised by TransitionNavigationPage.
    /// </summary>
    public class FirebaseContentPage : ContentPage, IPageNavigation
    {
        private string ScreenName { get; }
        private string ScreenDetail { get; }

        /// <summary>
        /// The screen is reported under the page's class name.
        /// </summary>
        public FirebaseContentPage() : this(null) { }

        public FirebaseContentPage(string screenName) : this(screenName, null) { }

        public FirebaseContentPage(string screenName, string screenDetail)
        {
            ScreenName = screenName ?? GetType().Name;
            ScreenDetail = screenDetail;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            FirebaseHelper.SetCurrentScreen(ScreenName, ScreenDetail);
        }

        #region Firebase
        protected void LogFirebaseEvent(FirebaseHelper.EventTypes type)
        {
            FirebaseHelper.LogEvent(type);
        }

        protected void LogFirebaseEvent(FirebaseHelper.EventTypes type, Dictionary<string, string> @params)
        {
            FirebaseHelper.LogEvent(type, @params);
        }

        protected void LogFirebaseEvent(FirebaseHelper.EventTypes type, string payload)
        {
            FirebaseHelper.LogEvent(type, payload);
        }

        protected void LogFirebaseEvent(FirebaseHelper.EventTypes type, object payload)
        {
            FirebaseHelper.LogEvent(type, payload);
        }
        #endregion

        #region Navigation
        /// <summary>
        /// Does nothing here; pages override it to load or refresh as they are shown.
        /// </summary>
        public virtual void OnNavigatedTo(NavigationEventArgs args) { }

        public virtual void OnNavigatedFrom(NavigationEventArgs args) { }
        #endregion
    }
}
