/*
 * Sends an exception report to the server through ApiHelper.CurrentAccess. Each report carries the
 * class and method names joined by a dot, free-form notes, the platform name, the app version and
 * the OS version.
 */
using ApiModels;
using System;
using Xamarin.Forms;

namespace SolriDex.Helpers
{
    public static class ExceptionHelper
    {
        public static void LogException(Exception ex, string className, string methodName, string notes, int curDepth = 0, int maxDepth = 10)
        {
            // OSVersion is null when no IVersions implementation is registered, because
            // DependencyService.Get returns null and the null-conditional call is skipped.
            ApiHelper.CurrentAccess.SendException(new AppExceptionModel
            {
                Exception = ex,
                MethodName = className + "." + methodName,
                Notes = notes,
                Platform = GetPlatformName(),
                AppVersion = App.AppConfig.AppVersion,
                OSVersion = DependencyService.Get<Models.IVersions>()?.GetOSVersion()
            });
        }

        public static void LogInternalException(Exception ex)
        {
        }

        private static void InternalLog(Exception ex)
        {
            if (ex.InnerException != null)
                LogInternalException(ex.InnerException);
        }

        public static string GetPlatformName()
        {
            // Only iOS, Android and UWP are mapped; any other runtime platform puts an empty
            // string in the report.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return "iOS";
                case Device.Android:
                    return "Android";
                case Device.UWP:
                    return "Windows";
                default:
                    return string.Empty;
            }
        }
    }
}
