/*
 * Runs the app's startup: it gets an API site address, checks the connection, loads startup data,
 * then replaces the root page. On appearing it reads the stored address. Master-branch builds with
 * no address open a popup prompt; every other case goes straight to the connection sequence. That
 * sequence moves a progress bar while it refreshes the user's stored state, the FAQ table, site
 * settings and styles. ApiAddress is the state shared between the prompt and the connection steps,
 * and a failed connection either shows the address button and error label or retries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolriDex.Helpers;
using SolriDex.Helpers.Storage;
using SolriDex.Models;
using ApiModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using CustomAlertDialogs;

namespace SolriDex
{
    public partial class StartPage : Controls.FirebaseContentPage
    {
        /// <summary>
        /// Replaced on each prompt; the SendResult handler reads this field when a result arrives,
        /// so it completes the most recently created dialog.
        /// </summary>
        InputDialogBase<string> SiteAddressPrompt;

        /// <summary>
        /// Pre-filled into the prompt from storage, then overwritten by the cleaned prompt result
        /// before connecting.
        /// </summary>
        string ApiAddress;
        /// <summary>
        /// Counts automatic reconnect attempts on non-master builds; nothing resets it for the life
        /// of the page.
        /// </summary>
        int TryCount { get; set; }

        public StartPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // Inserted at index 0 so the logo comes before the indicator's other children; the
            // placeholder image shows if the logo fails to load.
            LoadingIndicator.Children.Insert(0, new CachedImage {
                ErrorPlaceholder = "taldaTro.png",
                Source = App.AppConfig.LogoLocation
            });

            // Lets the user reopen the prompt after an empty address or a failed master-branch
            // connection.
            GetSiteAddressButton.Clicked += GetSiteAddressButton_Clicked;
        }

        async void GetSiteAddressButton_Clicked(object sender, EventArgs e)
        {
            await GetSiteAddress();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            ApiAddress = StorageHelper.GetApiAddress();
            // Non-master builds never prompt and connect with whatever address is stored, even an
            // empty one.
            if (App.AppConfig.IsMasterBranch && ApiAddress.IsNullOrWhiteSpace())
            {
                await GetSiteAddress();
            }
            else
            {
                await GoToHomePage();
            }
        }

        async Task GetSiteAddress()
        {
            // The button and error label stay hidden while the prompt is open; later steps show
            // them again if needed.
            HideSiteAddrButton();
            HideError();

            var siteAddrPromptView = new SiteAddressPromptView(ApiAddress);
            SiteAddressPrompt = siteAddrPromptView.GetInputAlertDialog<string>();
            SiteAddressPrompt.Appearing += (sender, result) => siteAddrPromptView.OnAppearingAction();

            // The dialog's close task completes only when the view sends a result; later sends
            // for the same dialog are ignored.
            siteAddrPromptView.SendResult += (sender, result) => SiteAddressPrompt.PageClosedTaskCompletionSource.TrySetResult(result);

            await PopupHelper.AddPopup(SiteAddressPrompt);
            var promptResult = await SiteAddressPrompt.PageClosedTask;
            // A null or empty result becomes an empty string, so CleanSiteAddress never receives
            // null.
            ApiAddress = StartupHelper.CleanSiteAddress(promptResult.IsNullOrEmpty() ? string.Empty : promptResult);
            // The popup is removed only after the close task has a result.
            await PopupHelper.RemovePopup(SiteAddressPrompt);

            await GotSiteAddress();
        }

        async Task GotSiteAddress()
        {
            // An empty address makes no connection attempt; the user stays here with the button
            // visible.
            if (ApiAddress.IsNullOrWhiteSpace())
            {
                ShowSiteAddrButton();
                return;
            }

            await GoToHomePage();
        }

        async Task GoToHomePage()
        {
            ShowLoader();
            ApiAccess access = ApiHelper.RefreshApiAccess(ApiAddress);
            // Credential generation is turned off for the startup calls and turned back on only
            // after navigation on the success path; the failure paths leave it off.
            ApiHelper.CurrentAccess.UseCredentialGenerator = false;

            await UpdateProgress(0.2);

            if (await access.IsValidConnection())
            {
                if (App.AppConfig.IsMasterBranch)
                {
                    // The address is saved only after the connection is confirmed valid.
                    StorageHelper.SetSiteAddress(ApiAddress);
                }

                await UpdateProgress(0.3);

                // Errors while fetching the user are swallowed so startup continues; a null user
                // is logged out instead.
                try
                {
                    var user = await AccountHelper.GetUser();
                    if (user == null)
                    {
                        AccountHelper.Logout(true);
                    }
                    else
                    {
                        StorageHelper.SetIsLoggedIn(!user.IsAnonymous);
                        StorageHelper.SetIsRetail(user.IsRetail);
                        StorageHelper.SetCustomerCode(user.CustomerCode);
                        await StorageHelper.PersistStorage();
                    }
                }
                catch { }

                await UpdateProgress(0.4);

                var faqs = await access.GetFAQs();
                // The FAQ table is emptied and refilled only when the server returns at least one
                // entry; otherwise the cached FAQs are kept.
                if (faqs != null && faqs.Count() > 0)
                {
                    var faqStorageHelper = new FAQStorageHelper();
                    faqStorageHelper.EmptyTable();
                    foreach (var faq in faqs)
                    {
                        faqStorageHelper.Insert(faq);
                    }
                }

                await UpdateProgress(0.6);

                var gotFromStorage = true;
                var settings = StorageHelper.GetSiteSettings(true);
                // Stored settings count only if they have a Theme; otherwise they are fetched,
                // with one more request if the first returns null.
                if (settings == null || settings.Theme.IsNullOrEmpty())
                {
                    gotFromStorage = false;
                    settings = await access.GetSiteSettings();
                    if (settings == null)
                    {
                        settings = await access.GetSiteSettings();
                    }
                }

                if (settings != null)
                {
                    void SettingsAction(Settings _settings) {
                        // Load Chat
                        if (_settings.UseWAChatOnMobile)
                        {
                            App.InitChat(_settings.Theme);
                        }
                    };

                    // Passes null when the settings came from storage and the fetched settings
                    // otherwise, along with the chat-loading callback.
                    SiteHelper.UpdateSavedSettings(SettingsAction, gotFromStorage ? null : settings);
                }

                // Non-master builds skip style loading and merge this empty list.
                IEnumerable<ApiModels.Style> stylesToApply = new List<ApiModels.Style>();
                if (App.AppConfig.IsMasterBranch)
                {
                    gotFromStorage = true;
                    stylesToApply = StorageHelper.GetSiteStyles();
                    if (stylesToApply == null)
                    {
                        gotFromStorage = false;
                        stylesToApply = await access.GetStyles();
                    }

                    // Stored styles are applied now, and a fresh copy is fetched without being
                    // awaited and saved for the next launch.
                    if (gotFromStorage)
                    {
                        Task.Run(async () => {
                            var styles = await access.GetStyles();
                            if (styles != null)
                            {
                                StorageHelper.SetSiteStyles(styles);
                                await StorageHelper.PersistStorage();
                            }
                        });
                    }
                    else if (stylesToApply != null)
                    {
                        StorageHelper.SetSiteStyles(stylesToApply);
                        await StorageHelper.PersistStorage();
                    }

                    await UpdateProgress(0.75);
                }
                // A null result from GetStyles falls back to an empty list.
                StyleHelper.MergeStyles(stylesToApply ?? new List<ApiModels.Style>());
                await UpdateProgress(1);
                // iOS gets a tab-based root page; every other platform gets the menu page.
                if (Device.RuntimePlatform == "iOS")
                    NavigationHelper.SetRootPage(new MainTabs());
                else
                    NavigationHelper.SetRootPage(new MainMenu());

                await PopupHelper.HideLoader();
                ApiHelper.CurrentAccess.UseCredentialGenerator = true;

                // This check runs after navigation. It alerts when either version fails to parse
                // or the running version is older than the server's CurrentAppVersion.
                if (!App.AppConfig.IsMasterBranch && settings != null && !settings.CurrentAppVersion.IsNullOrEmpty())
                {
                    var minimumVersion = new AppVersion(settings.CurrentAppVersion);
                    var currentAppVersion = AppVersion.Current;
                    if (!minimumVersion.Valid || !currentAppVersion.Valid || currentAppVersion < minimumVersion)
                    {
                        await DisplayAlert("", $"This App Version is out of date.\n\nPlease upgrade to have the best experience.\n\nCurrent version: {settings.CurrentAppVersion}", "Close");
                    }
                }
            }
            else if (App.AppConfig.IsMasterBranch)
            {
                // Both the loader popup and this page's indicator are hidden, so the user can
                // retry with the address button.
                await PopupHelper.HideLoader();
                HideLoader();
                ShowSiteAddrButton();
                ShowError();
            }
            else
            {
                // Post-increment: the first failure sees 0, so five more attempts run. The alert
                // appears when the sixth attempt fails and TryCount is already 5.
                if (TryCount++ < 5)
                {
                    await GoToHomePage();
                }
                else
                {
                    await DisplayAlert("", "Could not verify connection.\n\nPlease ensure you are connected to the internet, and try again.", "Close");
                    StorageHelper.ClearSleepTime();
                    return;
                }
            }
        }

        async Task<bool> UpdateProgress(double value)
        {
            // Animates over 150 ms and returns the result of ProgressTo.
            return await ProgressBar.ProgressTo(value, 150, Easing.SinOut);
        }

        void HideSiteAddrButton()
        {
            GetSiteAddressButton.IsVisible = false;
        }

        void ShowSiteAddrButton()
        {
            GetSiteAddressButton.IsVisible = true;
        }

        void HideLoader()
        {
            LoadingIndicator.IsVisible = false;
        }

        void ShowLoader()
        {
            LoadingIndicator.IsVisible = true;
        }

        void HideError()
        {
            ErrorLabel.IsVisible = false;
        }

        void ShowError()
        {
            ErrorLabel.IsVisible = true;
        }
    }
}
