/*
 * Copies text through the platform IClipboard service, and does nothing if no service is
 * registered.
 */
using SolriDex.Models;
using Xamarin.Forms;

namespace SolriDex.Helpers
{
    public class ClipboardHelper
    {
        public static void CopyToClipboard(string text)
        {
            DependencyService.Get<IClipboard>()?.CopyToClipboard(text);
        }
    }
}
