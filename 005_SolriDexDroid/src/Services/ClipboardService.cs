using Android.Content;
using SolriDex.Models;

namespace SolriDex.Droid.Services
{
    public class ClipboardService : IClipboard
    {
        /// <summary>
        /// Replaces the primary clip with the text as plain text. A null text is copied as an
        /// empty string.
        /// </summary>
        public void CopyToClipboard(string text)
        {
            var context = Android.App.Application.Context;
            if (context.GetSystemService(Context.ClipboardService) is ClipboardManager clipboard)
            {
                clipboard.PrimaryClip = ClipData.NewPlainText("text", text ?? string.Empty);
            }
        }
    }
}
