/*
 * Loads the given address into the page's WebView with query parameters requesting an empty
 * layout, and sends link taps to a shared link handler.
 */
using System;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContentWebPage : ContentPage
    {
        public ContentWebPage(string address, string title)
        {
            InitializeComponent();
            Title = title;

            var builder = new UriBuilder(new Uri(address));
            // The leading '?' is trimmed so it isn't doubled, and existing parameters are kept:
            // "?a=1" becomes "a=1&layout=_layoutEmpty&forceLayout=true".
            builder.Query = $"{((builder.Query.TrimStart('?').IsNullOrEmpty()) ? "" : builder.Query.TrimStart('?') + "&")}layout=_layoutEmpty&forceLayout=true";
            WebView.Source = new UrlWebViewSource() { Url = builder.ToString() };
            WebView.LinkClickOverride = LinkHelper.HandleDescriptionLinkClick;
        }
    }
}
