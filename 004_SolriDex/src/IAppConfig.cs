/*
 * Describes the app's configuration: id and secret, API and site addresses, branding text, the
 * logo and image prefix, and search and image options. DefaultColors is the only member with a
 * setter, so it is the only one callers can reassign.
 */
using System.Collections.Generic;
using SolriDex.Helpers;

namespace SolriDex
{
    public interface IAppConfig
    {
        bool AllowAnonymousUsage { get;  }
        string AppId { get; }
        string AppSecret { get; }
        string AppVersion { get; }
        string CopyrightText { get; }
        string BaseApiPath { get; }
        List<StyleHelper.DefaultColor> DefaultColors { get; set; }
        bool IsMasterBranch { get; }
        string ImagePrefix { get; }
        string LogoLocation { get; }
        long SearchResultsPerPage { get; }
        string ApiAddress { get; }
        string SiteAddress { get; }
        string AppTitle { get; }
        string IOSAppId { get; }
        bool UseLargeImageOnSkuDetail { get; }
    }
}
