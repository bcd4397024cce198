/*
 * Builds the settings screen in code on top of the XAML layout. On the master branch it adds a
 * site address editor, and it always adds a "require password for checkout" switch. Changes are
 * written through StorageHelper and persisted. A toolbar menu can empty the locally synced tables.
 * Turning the password requirement off needs a successful login within the last five minutes,
 * tracked in LastLoginCheck. Saving a new site address signs the user out, clears stored
 * credentials and settings, and restarts navigation at StartPage.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Plugin.SecureStorage;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Helpers.Storage;
using SolriDex.Helpers.Storage.Base;
using SolriDex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : FirebaseContentPage {

        private Entry SiteAddressEntry { get; set; }
        private Switch RequiredPasswordSwitch { get; set; }
        /// <summary>
        /// Starts at DateTime's default value, so the first ShouldSkipLogin call returns false.
        /// Only DoLogin updates it, after a successful login.
        /// </summary>
        private DateTime LastLoginCheck { get; set; }

        public SettingsPage() {
            Title = App.AppConfig.IsMasterBranch ? "Settings" : "Preferences";
            // The menu callback runs each time the toolbar menu is opened and handles the single
            // "Clear Synced Data" option.
            ToolbarHelper.Initialize(this, false, false, async (sender, e) => {
                var options = new List<string>() { "Clear Synced Data" };
                var choice = await DisplayActionSheet("Menu", "Close", string.Empty, options.ToArray());

                if (choice == "Clear Synced Data") {
                    if (await PopupHelper.Confirm("Are you sure you want to clear all your synced data?", "Clear all synced Data?")) {
                        // Every helper here is an IEmptyTable. The tables are emptied one after
                        // another in list order, with no PersistStorage call afterwards.
                        new List<IEmptyTable> {
                            new FavoritesCategoryStorageHelper(), new FavoritesPriceDisplayStorageHelper(), new OrderTemplateDetailStorageHelper(),
                            new OrderTemplateStorageHelper(), new QueuedActionsStorageHelper(), new QueuedItemsStorageHelper(), new SimpleSkuStorageHelper(),
                            new WishListHeaderStorageHelper(), new WishListModelStorageHelper(), new WishListPriceDisplayStorageHelper()
                        }.ForEach(h => h.EmptyTable());

                        MessageHelper.ShortToast("Cleared Data!");
                    }
                }
            });

            // Must run before the code below, because GeneralSettingsContent, GeneralSettingsStack
            // and SecuritySettingsStack are elements from the XAML.
            InitializeComponent();

            if (App.AppConfig.IsMasterBranch) {
                GeneralSettingsContent.IsVisible = true;
                // SiteAddressEntry is assigned inside the initializer and prefilled with the
                // stored API address. It is set only on the master branch, as is the save button
                // that reads it.
                GeneralSettingsStack.Children.Add(new StackLayout {
                    Style = StyleHelper.GetStyle("SettingsGrid"),
                    Children = {
                        new Label {
                            Text = "Site Address",
                            VerticalOptions = LayoutOptions.Center
                        },
                        (SiteAddressEntry = new BorderedEntry {
                            Text = StorageHelper.GetApiAddress()
                        })
                    }
                });
                var saveButton = new CustomButton {
                    Text = "Save Address",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(15, 5),
                    Style = StyleHelper.GetStyle("ButtonPrimary"),
                    CustomCornerRadius = RadiusType.None,
                    VerticalOptions = LayoutOptions.End
                };
                saveButton.Clicked += SaveButton_Clicked;
                GeneralSettingsStack.Children.Add(saveButton);
            }

            FillPreferences();
        }

        private void FillPreferences() {
            var preferencesStack = new StackLayout {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Children = {
                    new StackLayout {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            new Label {
                                Text = "Require Password For Checkout",
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                            },
                            (RequiredPasswordSwitch = new Switch {
                                IsToggled = StorageHelper.GetAppPreferences().RequirePasswordOnCheckout
                            })
                        },
                        Style = StyleHelper.GetStyle("SettingsGrid"),
                        Padding = new Thickness(15, 5)
                    } 
                }

            };
            // The handler is attached after the switch gets its starting value, so loading the
            // stored preference does not raise a save.
            RequiredPasswordSwitch.Toggled += RequirePasswordToggle_Toggled;
            SecuritySettingsStack.Children.Add(preferencesStack);
        }

        /// <summary>
        /// Turning the switch on saves at once. Turning it off saves only after a recent or fresh
        /// login; otherwise the switch is put back.
        /// </summary>
        private async void RequirePasswordToggle_Toggled(object sender, ToggledEventArgs e) {
            var preferences = StorageHelper.GetAppPreferences();
            // If they are turning it on, they would have already logged in, skip the recheck
            if (e.Value) {
                preferences.RequirePasswordOnCheckout = e.Value;
                StorageHelper.SetAppPreferences(preferences);
                await StorageHelper.PersistStorage();
            }
            else {
                // If they haven't logged in recently, prompt the user to login to ensure the correct password is provided
                if (ShouldSkipLogin() || await DoLogin()) {
                    preferences.RequirePasswordOnCheckout = e.Value;
                    StorageHelper.SetAppPreferences(preferences);
                    await StorageHelper.PersistStorage();

                } else {
                    // Putting the switch back to the stored value (true) raises Toggled again with
                    // e.Value true. That call takes the enable branch and saves the unchanged
                    // preference.
                    RequiredPasswordSwitch.IsToggled = preferences.RequirePasswordOnCheckout;
                }
            }
        }

        private async Task<bool> DoLogin() {
            // Only a successful dialog resets the five-minute window. A failed or cancelled one
            // leaves LastLoginCheck as it was.
            var didSucceed = await AccountHelper.OpenLoginDialogBool();
            if (didSucceed)
                LastLoginCheck = DateTime.Now;

            return didSucceed;
        }

        private bool ShouldSkipLogin() {
            // Compares elapsed minutes as a fraction. For example, 4.9 minutes skips the login,
            // while exactly 5 minutes requires it.
            return (DateTime.Now - LastLoginCheck).TotalMinutes < 5;
        }

        // Hitting the "Save" Button for a new Site Address
        private async void SaveButton_Clicked(object sender, EventArgs e) {
            // Compares the raw entry text with the stored address. The same text does nothing, and
            // CleanSiteAddress is applied only when saving.
            if (StorageHelper.GetApiAddress() != SiteAddressEntry.Text) {
                if (await PopupHelper.Confirm("Are you sure you want to change the site address?\n\nDoing so will remove all search/item history, and log you out.", "", "Yes", "No")) {
                    // The address is stored first. Then the session, saved password, access tokens
                    // and site settings are all cleared, so the next start uses only the new site.
                    StorageHelper.SetSiteAddress(StartupHelper.CleanSiteAddress(SiteAddressEntry.Text));
                    AccountHelper.Logout(false);
                    SecureStorageHelper.DeletePassword();
                    StorageHelper.ClearAccessTokens();
                    StorageHelper.ClearSiteSettings();

                    // iOS keeps its listeners on the main tabbed page and other platforms on the
                    // main menu page. The null-conditional call skips removal when that page is
                    // not found.
                    if (Device.RuntimePlatform == Device.iOS) {
                        var tabbedPage = NavigationHelper.GetMainTabbedPage();
                        tabbedPage?.RemoveListeners();
                    } else {
                        var mainMenuPage = NavigationHelper.GetMainMenuPage();
                        mainMenuPage?.RemoveListeners();
                    }

                    // Replacing the root page drops the current navigation stack, so the user
                    // starts over at StartPage.
                    NavigationHelper.SetRootPage(new StartPage());
                }
            }
        }
    }
}
