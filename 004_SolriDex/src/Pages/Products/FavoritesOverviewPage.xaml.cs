/*
 * Shows the user's favorite categories in a pull-to-refresh list and lets them sync those
 * favorites, with their items and prices, into storage. The constructor builds the list in code,
 * binds its rows to the page's own Categories property and runs LoadFavorites. LoadFavorites
 * compares the categories from the call with false against the synced set from the call with true,
 * and flags each row as synced or changed. If a category is missing from the synced set or newer
 * than it, LoadFavorites passes SyncItems to the out-of-sync handler; SyncItems is also the Sync
 * toolbar action. SyncItems downloads every category, stores them only if all downloads succeed,
 * then reloads the list.
 */
using ApiModels;
using Plugin.Geolocator;
using System;
using System.Collections.Generic;
using System.Linq;
using SolriDex.Helpers;
using SolriDex.Helpers.Storage;
using SolriDex.Models;
using SolriDex.Views.Popup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages.Products
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoritesOverviewPage : Controls.FirebaseContentPage
    {
        /// <summary>
        /// Defaults to null, so the list stays empty until LoadFavorites assigns a list.
        /// </summary>
        public static readonly BindableProperty CategoriesProperty = BindableProperty.Create(nameof(Categories), typeof(IEnumerable<FavoriteCategoryProxy>), typeof(FavoritesOverviewPage), null, BindingMode.TwoWay);
        public IEnumerable<FavoriteCategoryProxy> Categories
        {
            get => (IEnumerable<FavoriteCategoryProxy>)GetValue(CategoriesProperty);
            set => SetValue(CategoriesProperty, value);
        }
        public ListView CategoryListView { get; set; }

        public FavoritesOverviewPage()
        {
            // The page is its own binding context, so the ItemsSource binding by the name
            // Categories resolves against this page.
            BindingContext = this;
            if (Device.RuntimePlatform == Device.Android)
            {
                Icon = "menu_favorites.png";
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                Icon = "baseline_star_black_18pt.png";
            }
            Title = "Favorites";

            // Connectivity is read only once, so the Sync button and the row template chosen here
            // do not change if the network changes later.
            bool isOnline = Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet;
            if (isOnline)
            {
                Helpers.ToolbarHelper.Initialize(this, showCart: false, toolbarItems: new ToolbarItem[] { new ToolbarItem("Sync", Device.RuntimePlatform != Device.iOS ? "ic_sync_white_24dp" : "", SyncItems, ToolbarItemOrder.Primary) });
            }

            // Must run before MainStackLayout and BetaStack are used below, because those named
            // elements are created from the XAML here.
            InitializeComponent();

            CategoryListView = new ListView
            {
                IsPullToRefreshEnabled = true,
                RefreshCommand = new Command(() => LoadFavorites()),
                ItemTemplate = Helpers.DataTemplateHelper.GetFavoriteCategoriesItemTemplate(isOnline),
                RowHeight = 50
            };

            CategoryListView.SetBinding(ListView.ItemsSourceProperty, nameof(Categories));
            CategoryListView.ItemSelected += CategoryListView_ItemSelected;

            MainStackLayout.Children.Add(CategoryListView);

            BetaStack.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(async () =>
                {
                    await NavigationHelper.PushAsync(new ContactUsPage());
                })
            });

            LoadFavorites();
        }

        private async void LoadFavorites()
        {
            // The synced set below stays an empty model when offline or when its call returns
            // null.
            var favoritesResponse = await MyAccountHelper.GetFavoritesCategories(false);

            var syncedFavorites = new FavoritesReturnModel();
            // Stays null unless a synced response arrives, and only a non-null false can become
            // true, so offline the sync prompt never appears.
            bool? promptSync = null;
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                var syncedResponse = await MyAccountHelper.GetFavoritesCategories(true);
                if (syncedResponse != null)
                {
                    promptSync = false;
                    syncedFavorites = syncedResponse;
                }
            }

            if (favoritesResponse != null && favoritesResponse.FavoritesCategories.Count() > 0)
            {
                NoFavoritesFound.IsVisible = false;

                var favorites = new List<FavoriteCategoryProxy>();
                // With an empty synced set nothing is flagged as changed, even though no category
                // has a synced match.
                bool hasSynced = syncedFavorites.FavoritesCategories != null && syncedFavorites.FavoritesCategories.Count() > 0;
                foreach (var cat in favoritesResponse.FavoritesCategories)
                {
                    var matchingSyncedCategory = syncedFavorites.FavoritesCategories?.FirstOrDefault(sf => sf.CatId == cat.CatId);

                    // Example: a category updated at t2 whose synced copy is dated t1, with t1
                    // earlier than t2, is flagged; with t1 equal to t2 it is not, and a category
                    // with no synced match is flagged while the synced set is non-empty.
                    var hasNewChanges = hasSynced && (matchingSyncedCategory == null || matchingSyncedCategory.LastUpdateDate < cat.LastUpdateDate);
                    if (hasNewChanges && promptSync.HasValue && promptSync.Value == false)
                    {
                        promptSync = true;
                    }

                    // The second flag marks a row as synced when a match with the same CatId
                    // exists, whether or not it is outdated.
                    favorites.Add(new FavoriteCategoryProxy(cat, matchingSyncedCategory != null, hasNewChanges));
                }

                Categories = favorites;
            }
            else
            {
                if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                {
                    NoFavoritesFound.IsVisible = true;
                }
                else
                {
                    NoFavoritesFoundOffline.IsVisible = true;
                }
            }

            CategoryListView.IsRefreshing = false;
            Loader.IsVisible = false;

            if (promptSync.HasValue && promptSync.Value)
            {
                // Runs only after the loader is hidden and the list is filled.
                OfflineQueueHelper.HandleOutOfSyncItems(SyncItems);
            }
        }

        private async void SyncItems()
        {
            if (Categories != null && Categories.Count() > 0)
            {
                var total = Categories.Count();
                var i = 1;
                var textTemplate = "Syncing Favorites\n({0}/{1})";
                // Example with 4 categories: the label reads 1/4 with Percent 0.25 as the first
                // download starts, and 4/4 with Percent 1.0 as the last starts.
                var loaderView = await PopupHelper.ShowProgressLoader(string.Format(textTemplate, i, total));

                LogFirebaseEvent(FirebaseHelper.EventTypes.Synced_Favorites);

                var success = true;
                var storage = new FavoritesCategoryStorageHelper();
                var detailStorage = new SimpleSkuStorageHelper();
                var pricingStorage = new FavoritesPriceDisplayStorageHelper();
                var pendingInserts = new List<Func<bool>>();

                foreach (var list in Categories)
                {
                    try
                    {
                        loaderView.Percent = ((double)i / total);
                        loaderView.Text = string.Format(textTemplate, i++, total);

                        var items = await ApiHelper.CurrentAccess.GetFavoriteItems(list.CatId);
                        bool failure = false;
                        if (items != null)
                        {
                            var pricing = await ApiHelper.CurrentAccess.GetPriceForItems(items.Select(item => item.PartNo));
                            failure = pricing == null;
                            // Stored only once every category has downloaded.
                            pendingInserts.Add(() => storage.Insert(list.Category) &&
                                detailStorage.UpsertForFavoriteItems(items, list.CatId.ToString()) &&
                                pricingStorage.UpsertAll(pricing));
                        }
                        else
                        {
                            failure = true;
                        }

                        if (failure)
                        {
                            success = false;
                            // A null items or pricing result stops the loop, so the queued inserts
                            // are never run.
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        ex.Log("FavoritesOverviewPage", "SyncItems");
                        break;
                    }
                }

                if (success)
                {
                    // The category table is cleared only after all downloads succeed; All runs the
                    // inserts in order and stops at the first one that returns false.
                    storage.EmptyTable();
                    success = pendingInserts.All(insert => insert());
                }

                await PopupHelper.HideProgressLoader();


                if (success)
                {
                    MessageHelper.ShortToast("Successfully synced favorites.");
                    // Shows the refresh spinner, which LoadFavorites turns off when the reload
                    // finishes.
                    CategoryListView.IsRefreshing = true;
                    LoadFavorites();
                }
                else
                {
                    // The category table is emptied on any failure, including a failure during
                    // download before anything was stored.
                    storage.EmptyTable();
                    MessageHelper.ShortToast("Failed to sync favorites. Please try again.");
                }
            }
            else
            {
                MessageHelper.ShortToast("There are no favorites to sync.");
            }
        }

        private async void CategoryListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again; the event this raises has
            // a null item, which the type check below ignores.
            CategoryListView.SelectedItem = null;
            if (e.SelectedItem is FavoriteCategoryProxy cat)
            {
                await NavigationHelper.PushAsync(new FavoritePage(cat.Category));
            }
        }
    }
}
