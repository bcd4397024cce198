using Android.Content;
using SolriDex.Models;

namespace SolriDex.Droid.Services
{
    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// Opens this app's page in the system settings, where its permissions can be changed.
        /// A failure to start it (e.g. ActivityNotFoundException) is left to the caller, whose
        /// catch tells the user the settings path instead.
        /// </summary>
        public void OpenSettings()
        {
            var context = Android.App.Application.Context;
            var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings,
                Android.Net.Uri.FromParts("package", context.PackageName, null));
            // Started from the application context, so it needs a task of its own.
            intent.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(intent);
        }
    }
}
