/*
 * Reports the app version, the OS version and the package name as strings.
 */
namespace SolriDex.Models
{
    public interface IVersions
    {
        string GetAppVersion();
        string GetOSVersion();
        string GetPackageName();
    }
}
