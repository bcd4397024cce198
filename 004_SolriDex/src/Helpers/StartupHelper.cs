/*
 * Reduces a typed site address to its host part, dropping any scheme and path.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace SolriDex.Helpers
{
    public static class StartupHelper
    {
        public static string CleanSiteAddress(string address)
        {
            Regex sanitizer = new Regex(@"^(?:http(?:s)?)?(?::)?(?:\/){0,}", RegexOptions.IgnoreCase);
            var siteAddress = sanitizer.Replace(address, "");
            if (siteAddress.Contains('/'))
            {
                siteAddress = siteAddress.Substring(0, siteAddress.IndexOf('/'));
            }
            return siteAddress;
        }
    }
}
