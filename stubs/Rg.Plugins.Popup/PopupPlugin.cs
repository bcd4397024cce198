// Stand-in for the Rg.Plugins.Popup library (not served by NuGet here): the root namespace,
// imported by the app but not used; Init() only records that the host started the plug-in.
namespace Rg.Plugins.Popup
{
    public static class PopupPlugin
    {
        public static bool IsInitialized { get; private set; }

        public static void Init()
        {
            IsInitialized = true;
        }
    }
}
