using System.Collections.Generic;
using System.Linq;
using Android.Util;
using SolriDex.Models;

namespace SolriDex.Droid.Services
{
    /// <summary>
    /// The analytics calls of the shared code. No Firebase package is referenced by this head, so
    /// the events are written to the Android log (tag "SolriDex.Analytics") and go nowhere else.
    /// </summary>
    public class FirebaseAnalyticsService : IFirebaseAnalytics
    {
        const string Tag = "SolriDex.Analytics";

        /// <summary>
        /// Parameters are written as "key=value" pairs in their order; a null dictionary writes
        /// the name alone.
        /// </summary>
        public void LogEvent(string name, Dictionary<string, string> @params)
        {
            var parameters = @params == null || @params.Count == 0
                ? string.Empty
                : " " + string.Join(", ", @params.Select(p => $"{p.Key}={p.Value}"));

            Log.Info(Tag, $"event {name}{parameters}");
        }

        public void SetCurrentScreen(string screenName, string screenClassOverride)
        {
            Log.Info(Tag, $"screen {screenName} ({screenClassOverride})");
        }

        /// <summary>
        /// The user id itself is not written to the log, only whether one was set or cleared.
        /// </summary>
        public void SetUserId(string username)
        {
            Log.Info(Tag, string.IsNullOrEmpty(username) ? "user id cleared" : "user id set");
        }
    }
}
