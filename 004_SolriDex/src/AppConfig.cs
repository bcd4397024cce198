/*
 * Holds the app's configuration. An abstract base supplies shared defaults: API path, app id, page
 * size, logo, flags and a color palette. Subclasses must supply the secret, addresses, image
 * prefix, title and iOS id. AppConfig fills these in with plain property initializers and turns on
 * IsMasterBranch. AppConfigThemed also implements IAppConfigThemed and replaces the palette,
 * addresses and logo path.
 */
using System.Collections.Generic;
using SolriDex.Helpers;
using static SolriDex.Helpers.StyleHelper;
using SolriDex.Models;
using Xamarin.Forms;

namespace SolriDex
{
    /// <summary>
    /// Each abstract member below must be given by a subclass, while the virtual members keep these
    /// defaults unless overridden.
    /// </summary>
    public abstract class AppConfigBase : IAppConfig
    {
        /// <summary>
        /// Resolved on every read through the DependencyService, so the value is null when no
        /// IVersions implementation is registered.
        /// </summary>
        public string AppVersion => DependencyService.Get<IVersions>()?.GetAppVersion();
        /// <summary>
        /// Built on each read, so the year follows the device clock at the moment of reading.
        /// </summary>
        public string CopyrightText => $"© {System.DateTime.Now.Year} Sample Software Ltd, All Rights Reserved";
        /// <summary>
        /// Defaults to false; AppConfig overrides it to true, while AppConfigThemed inherits false.
        /// </summary>
        public virtual bool IsMasterBranch { get; } = false;

        /// <summary>
        /// Fixed for every subclass because neither of these two properties is virtual.
        /// </summary>
        public string BaseApiPath { get; } = "/api";
        public string AppId { get; } = "MobileApp";

        /// <summary>
        /// Gets or sets the default colors.  This should be overridden in app specific configs.
        /// </summary>
        /// <value>The default colors.</value>
        public virtual List<DefaultColor> DefaultColors { get; set; } = new List<DefaultColor>(){
            new DefaultColor(Colors.Primary, "#2196f3"),
            new DefaultColor(Colors.PrimaryDark, "#1976d2"),
            new DefaultColor(Colors.PrimaryDarker, "#105ba5"),
            new DefaultColor(Colors.ButtonPrimary, "#2196f3"),
            new DefaultColor(Colors.Secondary, "#f68e0e"),
            new DefaultColor(Colors.ButtonSecondary, "#EB6841"),
            new DefaultColor(Colors.Tertiary, "#5cb85c"),
            new DefaultColor(Colors.ButtonTertiary, "#5cb85c"),
            new DefaultColor(Colors.White, "#ffffff"),
            new DefaultColor(Colors.Black, "#202226"),
            new DefaultColor(Colors.LightGray, Device.RuntimePlatform == Device.iOS ? "#f1f1f1" : "#fafafa"),
            new DefaultColor(Colors.MediumGray, Device.RuntimePlatform == Device.iOS ? "#eee" : "#f5f5f5"),
            new DefaultColor(Colors.DarkGray, Device.RuntimePlatform == Device.iOS ? "#c0c0c0" : "#e0e0e0"),
            new DefaultColor(Colors.DarkerGray, "#9ea7b3"),
            new DefaultColor(Colors.TextGray, "#767676"),
            new DefaultColor(Colors.TextSuccess, "#3c763d"),
            new DefaultColor(Colors.TextDanger, "#a94442"),
            new DefaultColor(Colors.TextInfo, "#31708f"),
            new DefaultColor(Colors.BackgroundSuccess, "#dff0d8"),
            new DefaultColor(Colors.BackgroundDanger, "#f2dede"),
            new DefaultColor(Colors.BackgroundDangerDark, "#903634"),
            new DefaultColor(Colors.BackgroundInfo, "#d9edf7"),
            new DefaultColor(Colors.BackgroundInfoDark, "#31708f"),
            new DefaultColor(Colors.TextError, "#db0000")
        };

        /// <summary>
        /// The next members are abstract, so each concrete config has to supply them.
        /// </summary>
        public abstract string AppSecret { get; }

        public abstract string ApiAddress { get; }

        public abstract string SiteAddress { get; }

        public abstract string ImagePrefix { get; }

        /// <summary>
        /// Typed as long; both subclasses shown keep the value of 12.
        /// </summary>
        public virtual long SearchResultsPerPage { get; } = 12;

        /// <summary>
        /// AppConfigThemed builds its logo path from this value by prepending its ImagePrefix.
        /// </summary>
        public virtual string LogoLocation { get; } = "taldaTro.png";

        /// <summary>
        /// Virtual default of true, kept by both subclasses shown.
        /// </summary>
        public virtual bool UseLargeImageOnSkuDetail { get; } = true;

        public virtual bool AllowAnonymousUsage { get; } = true;

        public abstract string AppTitle { get; }

        public abstract string IOSAppId { get; }
    }

    /// <summary>
    /// Overrides with auto-property initializers, so each value is fixed once the instance is
    /// built.
    /// </summary>
    public class AppConfig : AppConfigBase
    {
        /// <summary>
        /// Identifies whether this is the master branch of the App, use this if you need to add site-specific functionality for just your site
        /// </summary>
        /// <value><c>true</c> if this is master branch; otherwise, <c>false</c>.</value>
        public override bool IsMasterBranch { get; } = true;

        public override string AppSecret { get; } = "YOUR_APP_SECRET";

        public override string ApiAddress { get; } = "dev-api.example";

        public override string SiteAddress { get; } = "demo1.sites.example";

        /// <summary>
        /// Empty here, so any path built from ImagePrefix gets no prefix.
        /// </summary>
        public override string ImagePrefix { get; } = "";

        /// <summary>
        /// AppTitle and IOSAppId are empty strings in this config.
        /// </summary>
        public override string AppTitle { get; } = "";

        public override string IOSAppId { get; } = "";
    }

    /// <summary>
    /// Uses expression-bodied overrides, so each property returns its constant on every read rather
    /// than storing it.
    /// </summary>
    public class AppConfigThemed : AppConfigBase, IAppConfigThemed
    {
        /// <summary>
        /// Replaces the base palette with 22 entries keyed by literal names, and omits
        /// BackgroundDangerDark and BackgroundInfoDark, which the base list has. The iOS-dependent
        /// grays are chosen once per instance, at construction, from Device.RuntimePlatform.
        /// </summary>
        public override List<DefaultColor> DefaultColors { get; set; } = new List<DefaultColor>(){//Overridden default colors.
            new DefaultColor("Primary", "#f3ba0c"),
            new DefaultColor("PrimaryDark", "#e3ad0a"),
            new DefaultColor("PrimaryDarker", "#5e584b"),
            new DefaultColor("ButtonPrimary", "#f3ba0c"),
            new DefaultColor("Secondary", "#2f7a8d"),
            new DefaultColor("ButtonSecondary", "#2f7a8d"),
            new DefaultColor("Tertiary", "#2f7a8d"),
            new DefaultColor("ButtonTertiary", "#2f7a8d"),
            new DefaultColor("White", "#ffffff"),
            new DefaultColor("Black", "#202226"),
            new DefaultColor("LightGray", Device.RuntimePlatform == Device.iOS ? "#f1f1f1" : "#fafafa"),
            new DefaultColor("MediumGray", Device.RuntimePlatform == Device.iOS ? "#eee" : "#f5f5f5"),
            new DefaultColor("DarkGray", Device.RuntimePlatform == Device.iOS ? "#c0c0c0" : "#e0e0e0"),
            new DefaultColor("DarkerGray", "#9ea7b3"),
            new DefaultColor("TextGray", "#767676"),
            new DefaultColor("TextSuccess", "#3c763d"),
            new DefaultColor("TextDanger", "#a94442"),
            new DefaultColor("TextInfo", "#31708f"),
            new DefaultColor("BackgroundSuccess", "#dff0d8"),
            new DefaultColor("BackgroundDanger", "#f2dede"),
            new DefaultColor("BackgroundInfo", "#d9edf7"),
            new DefaultColor("TextError", "#db0000")
        };

        public override string AppSecret => "YOUR_APP_SECRET";

        /// <summary>
        /// SiteAddress and ApiAddress point this themed config at its own hosts rather than at
        /// those of AppConfig.
        /// </summary>
        public override string SiteAddress => "www.store.example";

        public override string ApiAddress => "store.api.example";

        /// <summary>
        /// Reused by LogoLocation below, so changing this prefix also changes the logo file name.
        /// </summary>
        public override string ImagePrefix => "talvira_";

        /// <summary>
        /// Uses the base class value, so changing LogoLocation in AppConfigBase changes the themed
        /// logo too; the result is "talvira_taldaTro.png".
        /// </summary>
        public override string LogoLocation => ImagePrefix + base.LogoLocation;

        /// <summary>
        /// Unlike AppConfig, this config gives a non-empty title and iOS id.
        /// </summary>
        public override string AppTitle => "Sample Store";

        public override string IOSAppId => "YOUR_IOS_APP_ID";
    }
}
