/*
 * Carries the page and navigation mode of one navigation event; only code in this assembly can
 * create it, and both values are fixed after construction.
 */
using ApiModels;
using Rg.Plugins.Popup.Services;
using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Controls
{
    public sealed class NavigationEventArgs
    {
        internal NavigationEventArgs(Page p, NavigationMode mode)
        {
            Page = p;
            NavigationMode = mode;
        }

        public Page Page { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }
}
