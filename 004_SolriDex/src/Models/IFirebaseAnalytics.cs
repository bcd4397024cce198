/*
 * Wraps analytics calls: logging named events with string parameters, setting the current screen
 * and setting the user id.
 */
using System.Collections.Generic;

namespace SolriDex.Models
{
    public interface IFirebaseAnalytics
    {
        void LogEvent(string name, Dictionary<string, string> @params);
        void SetCurrentScreen(string screenName, string screenClassOverride);
        void SetUserId(string username);
    }
}
