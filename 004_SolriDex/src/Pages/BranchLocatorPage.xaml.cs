/*
 * Drives a branch search page where the text in AddressEntry is the search query. The constructor
 * wires the keyboard Completed event and the search icon tap to HandleSearch, then starts Init
 * without awaiting it. Init tries to prefill the entry with the postal code of the device's
 * location, shows a current-location link when geolocation is supported, and always ends with a
 * first search. HandleSearch clears the branch list, asks ApiHelper for dealer locations for the
 * entry text, and switches between the branch list and the NoBranchesFound view.
 */
using System;
using System.Linq;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BranchLocatorPage : Controls.FirebaseContentPage
    {
        public BranchLocatorPage()
        {
            ToolbarHelper.Initialize(this, Xamarin.Forms.Device.RuntimePlatform != Device.iOS);

            this.Title = "Branch Locator";

            InitializeComponent();

            // Theme Switchers
            BranchSearchGrid.Style = (Device.RuntimePlatform == Device.iOS) ?
                StyleHelper.GetStyle("BackgroundGray") : StyleHelper.GetStyle("BackgroundPrimaryDark");

            AddressEntry.Completed += AddressEntry_Completed;
            SearchIcon.GestureRecognizers.Add(new Xamarin.Forms.TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
                Command = new Xamarin.Forms.Command(() =>
                {
                    HandleSearch();
                })
            });

            // Init is async void, so the constructor returns once Init reaches its first await;
            // the rest finishes later on the UI context.
            Init();
        }

        private async void Init()
        {
            var locator = CrossGeolocator.Current;

            if (CrossGeolocator.IsSupported)
            {
                Position position = null;

                try
                {
                    // The last known fix is tried first because it can come back at once; a fresh
                    // fix with a 10 second timeout is requested only when it is null.
                    position = await locator.GetLastKnownLocationAsync();

                    if (position == null)
                    {
                        // The toast appears only when geolocation exists but is switched off; the
                        // fresh position request still runs afterwards.
                        if (locator.IsGeolocationAvailable && !locator.IsGeolocationEnabled)
                        {
                            MessageHelper.ShortToast("Enable GPS on your device to automatically search for nearest locations.");
                        }

                        position = await locator.GetPositionAsync(TimeSpan.FromSeconds(10));
                    }
                }
                catch (Exception ex)
                {
                    // The availability and enabled flags go into the log context, so a failed fix
                    // can be matched to the device's GPS state.
                    ex.Log(nameof(BranchLocatorPage), nameof(Init) + " -> " + nameof(Plugin.Geolocator), "HasPermission - " + locator.IsGeolocationAvailable + "\nIsEnabled - " + locator.IsGeolocationEnabled);
                }

                if (position != null)
                {
                    try
                    {
                        // FirstOrDefault gives null for an empty list, which leaves the entry text
                        // null.
                        var address = (await locator.GetAddressesForPositionAsync(position, null)).FirstOrDefault();

                        AddressEntry.Text = address?.PostalCode;
                    }
                    catch (Exception ex)
                    {
                        ex.Log(nameof(BranchLocatorPage), nameof(Init) + " -> " + nameof(locator.GetAddressesForPositionAsync), "");
                    }
                }

                // The link is shown whenever geolocation is supported, even if no position or
                // address was found above.
                CurrentLocationLink.IsVisible = true;
                CurrentLocationLink.GestureRecognizers.Add(new Xamarin.Forms.TapGestureRecognizer()
                {
                    NumberOfTapsRequired = 1,
                    Command = new Xamarin.Forms.Command(() =>
                    {
                        GetCurrentLocationClick();
                    })
                });
            }

            // The first search passes false because the full-page Loader is still covering the
            // page; the entry may be empty or null here.
            HandleSearch(false);
        }

        private async void GetCurrentLocationClick()
        {
            var locator = CrossGeolocator.Current;

            var isEnabled = locator.IsGeolocationEnabled;

            if (isEnabled)
            {
                try
                {
                    // Shows the inline loader and empties the list before the up to 10 second
                    // location wait, so stale branches are not shown meanwhile. The tap runs on the
                    // main thread, so this happens at once rather than after a search that
                    // answers quickly.
                    Loader2.IsVisible = true;
                    BranchesContainer.Children.Clear();

                    var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(10));

                    if (position != null)
                    {
                        // First throws when no address comes back, and the catch below then clears
                        // the entry and searches anyway.
                        var address = (await locator.GetAddressesForPositionAsync(position, null)).First();

                        AddressEntry.Text = address?.PostalCode;

                        HandleSearch();
                    }
                }
                catch (Exception ex)
                {
                    ex.Log(nameof(BranchLocatorPage), nameof(GetCurrentLocationClick), "");
                    AddressEntry.Text = "";

                    HandleSearch();
                }
            }
            else
            {
                MessageHelper.ShortToast("Please enable GPS on your device.");
            }
        }

        private void AddressEntry_Completed(object sender, System.EventArgs e)
        {
            HandleSearch();
        }

        /// <summary>
        /// useLoader2 is false only for the first search from Init; every user-started search shows
        /// the inline loader.
        /// </summary>
        private async void HandleSearch(bool useLoader2=true)
        {
            if (useLoader2)
            {
                Loader2.IsVisible = true;
            }

            // The old results are cleared before the await, so they are not shown while the
            // request is running.
            BranchesContainer.Children.Clear();
            var results = await ApiHelper.CurrentAccess.GetDealerLocations(AddressEntry.Text, 500);

            if (useLoader2)
            {
                Loader2.IsVisible = false;
            }

            // Each call reveals the main layout and hides the full-page Loader; this only changes
            // what is visible on the first call.
            MainLayout.IsVisible = true;

            Loader.IsVisible = false;

            // The list is shown only if at least one result has a branch name. For example, three
            // results with one blank name add two views, while results that all have blank names
            // show NoBranchesFound instead.
            if (results != null && results.Count() > 0 && results.Any(b => !b.BranchName.IsNullOrEmpty()))
            {
                foreach (var branch in results)
                {
                    if (!branch.BranchName.IsNullOrEmpty())
                    {
                        BranchesContainer.Children.Add(new BranchItemView(branch));
                    }
                }

                BranchesContainer.IsVisible = true;
                NoBranchesFound.IsVisible = false;
            }
            else
            {
                BranchesContainer.IsVisible = false;
                NoBranchesFound.IsVisible = true;
            }
        }
    }
}
