/*
 * Gives one shared ApiAccess, stored on the running App, plus a helper that awaits several tasks
 * together.
 */
using ApiModels;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SolriDex.Helpers
{
    public static class ApiHelper
    {
        private static App _CurrentApp => (App)Application.Current;
        /// <summary>
        /// If the app has no ApiAccess, one is built lazily from the stored address.
        /// RefreshApiAccess(site) replaces it for all later callers.
        /// </summary>
        public static ApiAccess CurrentAccess => _CurrentApp._ApiAccess ?? RefreshApiAccess();

        public static ApiAccess RefreshApiAccess() =>
            RefreshApiAccess(StorageHelper.GetApiAddress());

        public static ApiAccess RefreshApiAccess(string site)
        {
            _CurrentApp._ApiAccess = new ApiAccess(site);
            return _CurrentApp._ApiAccess;
        }
            

        public static async Task AwaitMultipleCalls(params Task[] tasks)
        {
            await Task.WhenAll(tasks);
        }
    }
}
