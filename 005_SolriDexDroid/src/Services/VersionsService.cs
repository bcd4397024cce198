using Android.Content.PM;
using Android.OS;
using SolriDex.Models;

namespace SolriDex.Droid.Services
{
    /// <summary>
    /// Versions read from the installed package and the OS. The app version is the manifest's
    /// versionName, which the shared AppVersion parses as three dotted numbers ("2020.1.5").
    /// </summary>
    public class VersionsService : IVersions
    {
        public string GetAppVersion()
        {
            var context = Android.App.Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, (PackageInfoFlags)0).VersionName;
        }

        /// <summary>
        /// The user-visible release, e.g. "13".
        /// </summary>
        public string GetOSVersion()
        {
            return Build.VERSION.Release;
        }

        /// <summary>
        /// The application id, which is also the app's Play Store id.
        /// </summary>
        public string GetPackageName()
        {
            return Android.App.Application.Context.PackageName;
        }
    }
}
