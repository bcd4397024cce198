using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ApiModels;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Helpers.Storage;
using SolriDex.Models.WishLists;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SolriDex.Pages.WishLists
{
    /// <summary>
    /// This page lists the user's wish lists and marks which ones are stored on the device and which
    /// are out of date. Online, lists can be created, renamed, deleted and downloaded for offline
    /// use; a row opens the list.
    /// </summary>
    public class WishListsPage : FirebaseContentPage
    {
        /// <summary>
        /// True when opened from the wish-list popups, after a list was created or changed outside
        /// this page: it then reloads whenever navigation comes back to it, so changes made on pages
        /// it did not open show. Otherwise it reloads on return only after a login, and keeps its
        /// rows current through the detail page's rename and delete callbacks.
        /// </summary>
        private bool ReloadOnReturn { get; }

        public WishListsPage(bool reloadOnReturn = false)
        {
            ReloadOnReturn = reloadOnReturn;

            Icon = "menu_wish_list.png";
            Title = "Wish Lists";

            // Connectivity is checked once, when the page is built: the toolbar, the row template
            // and the empty-state text stay as they are even if the network changes later.
            bool isOnline = Connectivity.NetworkAccess == NetworkAccess.Internet;
            if (isOnline)
            {
                var newItem = new ToolbarItem() { Text = "New", Icon = (Device.RuntimePlatform != Device.iOS ? "plusIconSmall.png" : ""), Priority = 2 };
                newItem.Clicked += NewItem_Clicked;

                var syncItem = new ToolbarItem("Sync", Device.RuntimePlatform != Device.iOS ? "ic_sync_white_24dp" : "", SyncItems);

                ToolbarHelper.Initialize(this, true, true, null, newItem, syncItem);
            }

            //offline offer
            var offlineOffer = new StackLayout
            {
                Style = StyleHelper.GetBackgroundStyle(BackgroundStyles.BackgroundInfo),
                Padding = new Thickness(15, 8),
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Image {Source = "message_info_circle.png", WidthRequest = 20, Margin = new Thickness(0, 0, 5, 0)},
                    new Label {Text = "Offline functionality is new. Tell us what you think!", Style = StyleHelper.GetLabelStyle(LabelStyles.LabelInfo),}
                },
                GestureRecognizers = { new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1,
                    Command = new Command(async () =>
                    {
                        await NavigationHelper.PushAsync(new ContactUsPage());
                    })
                } }
            };

            Loader = new LoadingLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(20),
            };

            //list view
            WishListView = new ListView
            {
                ItemTemplate = DataTemplateHelper.GetWishListHeaderTemplate(HandleDeleted, HandleRenamed, isOnline),
                RowHeight = 70,
                IsPullToRefreshEnabled = true,
                RefreshCommand = new Command(GetHeaders),
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            WishListView.ItemSelected += List_ItemSelected;

            //no results
            var notFoundTextLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label
                    {
                        Text = "No Wish Lists Found!",
                        FontSize = 12,
                        TextColor = Color.White
                    }
                }
            };

            if (!isOnline)
            {
                notFoundTextLayout.Children.Add(new Label
                {
                    Text = "Go online and sync your wish lists to use them offline.",
                    FontSize = 10,
                    TextColor = Color.White,
                    Margin = new Thickness(0, -5, 0, 0)
                });
            }

            // The card starts hidden. GetHeaders shows it when no lists are returned.
            NoneFound = new CardView
            {
                IsVisible = false,
                Margin = new Thickness(15),
                CornerRadius = 4,
                Style = StyleHelper.GetBackgroundStyle(BackgroundStyles.BackgroundDangerDark),
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10),
                    Children =
                    {
                        new Image { Source = "error_white.png", WidthRequest = 30,
                            Margin = new Thickness(0, 0, 10, 0), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center},
                        notFoundTextLayout
                    }
                }
            };

            //main layout
            MainStackLayout = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    offlineOffer,
                    Loader,
                    NoneFound,
                    WishListView
                }
            };

            Content = MainStackLayout;
        }

        #region Controls

        private StackLayout MainStackLayout { get; set; }
        private LoadingLayout Loader { get; set; }
        private ListView WishListView { get; set; }
        private CardView NoneFound { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// The rows of the last load; rename and delete change them in place.
        /// </summary>
        private ObservableCollection<WishListHeaderContainer> WishLists { get; set; }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Gets the wish list headers, and online compares them with the copies stored on the
        /// device.
        /// </summary>
        private async void GetHeaders()
        {
            var headers = await MyAccountHelper.GetWishLists(false);

            // The stored headers are compared only when online, so offline rows never show as out
            // of sync.
            bool isOnline = Connectivity.NetworkAccess == NetworkAccess.Internet;
            IEnumerable<WishListHeader> syncedHeaders = new List<WishListHeader>();
            if (isOnline)
            {
                syncedHeaders = await MyAccountHelper.GetWishLists(true) ?? syncedHeaders;
            }

            Loader.IsVisible = false;

            bool promptSync = false;
            if (headers != null && headers.Count() > 0)
            {
                NoneFound.IsVisible = false;

                // A list counts as out of sync only when something has been stored before: it is
                // then missing on the device, or its stored copy is older.
                var someSynced = syncedHeaders.Count() > 0;
                WishLists = new ObservableCollection<WishListHeaderContainer>(headers.Select(h =>
                {
                    var synced = syncedHeaders.FirstOrDefault(sh => sh.Id == h.Id);
                    var outOfSync = someSynced && (synced == null || synced.LastUpdateDate < h.LastUpdateDate);

                    promptSync |= outOfSync;

                    return new WishListHeaderContainer(h, synced != null, outOfSync);
                }));
            }
            else
            {
                WishLists = new ObservableCollection<WishListHeaderContainer>();
                NoneFound.IsVisible = true;
            }

            WishListView.ItemsSource = WishLists;
            WishListView.IsRefreshing = false;

            if (promptSync)
            {
                OfflineQueueHelper.HandleOutOfSyncItems(SyncItems);
            }
        }

        /// <summary>
        /// Opens the list; its detail page reports a rename or delete back to this page.
        /// </summary>
        private async void List_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (sender is ListView listView && e.SelectedItem is WishListHeaderContainer container)
            {
                // Clearing the selection lets the same row be tapped again; the null selection
                // this raises fails the type check above.
                listView.SelectedItem = null;

                var detailPage = new WishListDetailPage(container.Header)
                {
                    WishListDeleted = (id) => HandleDeleted(container.Header),
                    WishListRenamed = HandleRenamed
                };

                await NavigationHelper.PushAsync(detailPage);
            }
        }

        private void NewItem_Clicked(object sender, EventArgs e)
        {
            // The new list's header (dates, owner) comes from the server, so the lists are
            // reloaded rather than a row made up here.
            WishListHelper.CreateWishList((id, name) =>
            {
                LogFirebaseEvent(FirebaseHelper.EventTypes.Wish_List_Created, new Dictionary<string, string> { { "HeaderId", id.ToString() }, { "Name", name } });

                WishListView.IsRefreshing = true;
                GetHeaders();
            });
        }

        /// <summary>
        /// Called after the server has deleted the list, from a row's Delete action or from the
        /// detail page.
        /// </summary>
        private void HandleDeleted(WishListHeader header)
        {
            LogFirebaseEvent(FirebaseHelper.EventTypes.Wish_List_Deleted, new Dictionary<string, string> { { "HeaderId", header.Id.ToString() } });

            var row = WishLists?.FirstOrDefault(w => w.Header.Id == header.Id);
            if (row != null)
            {
                WishLists.Remove(row);
            }

            NoneFound.IsVisible = WishLists == null || WishLists.Count == 0;
        }

        /// <summary>
        /// Called after the server has renamed the list; setting BindableName also updates the
        /// row's header.
        /// </summary>
        private void HandleRenamed(long id, string name)
        {
            LogFirebaseEvent(FirebaseHelper.EventTypes.Wish_List_Renamed, new Dictionary<string, string> { { "HeaderId", id.ToString() }, { "Name", name } });

            var row = WishLists?.FirstOrDefault(w => w.Header.Id == id);
            if (row != null)
            {
                row.BindableName = name;
            }
        }

        /// <summary>
        /// Handles page navigated to
        /// </summary>
        public override void OnNavigatedTo(Controls.NavigationEventArgs args)
        {
            base.OnNavigatedTo(args);

            // A first visit loads the lists. Coming back reloads them only after a login, or
            // always when ReloadOnReturn is set.
            if (args.NavigationMode == Controls.NavigationMode.Back)
            {
                if (ReloadOnReturn || args.Page.GetType() == typeof(LoginPage))
                    GetHeaders();
            }
            else
            {
                GetHeaders();
            }
        }

        /// <summary>
        /// Downloads every listed wish list, its items and their prices for offline use. The
        /// stored copies are replaced as a whole, and only once every download has succeeded.
        /// </summary>
        private async void SyncItems()
        {
            var lists = WishLists?.ToList();
            if (lists != null && lists.Count > 0)
            {
                int index = 1;
                int total = lists.Count;
                string textTemplate = "Syncing Wish Lists\n({0}/{1})";
                var progressLoaderView = await PopupHelper.ShowProgressLoader(string.Format(textTemplate, index, total));

                LogFirebaseEvent(FirebaseHelper.EventTypes.Synced_Wish_lists);

                bool storedSuccessfully = true;
                var storage = new WishListHeaderStorageHelper();
                var detailStorage = new WishListModelStorageHelper();
                var pricingStorage = new WishListPriceDisplayStorageHelper();
                var pendingInserts = new List<Func<bool>>();

                foreach (var list in lists)
                {
                    try
                    {
                        progressLoaderView.Percent = ((double) index / (double) total);
                        progressLoaderView.Text = string.Format(textTemplate, index++, total);

                        var wishList = await ApiHelper.CurrentAccess.GetWishList(list.Header.Id);
                        if (wishList == null)
                        {
                            storedSuccessfully = false;
                            break;
                        }

                        // Custom items have no catalog price, as on the detail page.
                        var partNos = wishList.Items?.Where(i => !i.IsCustom).Select(i => i.PartNo).ToList();
                        IEnumerable<PriceDisplay> pricing = null;
                        if (partNos != null && partNos.Count > 0)
                        {
                            pricing = await ApiHelper.CurrentAccess.GetPriceForItems(partNos);
                            if (pricing == null)
                            {
                                storedSuccessfully = false;
                                break;
                            }
                        }

                        // Items are stored under the list's id, which is how the offline detail
                        // page finds them. The header stored is the one fetched with the items, so
                        // its date matches them even if the list changed since the rows loaded.
                        pendingInserts.Add(() => storage.Insert(wishList.Header) &&
                            detailStorage.Insert(wishList, list.Header.Id.ToString()) &&
                            (pricing == null || pricingStorage.UpsertAll(pricing)));
                    }
                    catch (Exception ex)
                    {
                        storedSuccessfully = false;
                        ex.Log(nameof(WishListsPage), nameof(SyncItems));
                        break;
                    }
                }

                if (storedSuccessfully)
                {
                    storage.EmptyTable();
                    detailStorage.EmptyTable();
                    storedSuccessfully = pendingInserts.All(insert => insert());
                }

                await PopupHelper.HideProgressLoader();

                if (storedSuccessfully)
                {
                    MessageHelper.ShortToast("Successfully synced wish lists.");
                    WishListView.IsRefreshing = true;
                    GetHeaders();
                }
                else
                {
                    MessageHelper.ShortToast("Failed to sync wish lists. Please try again.");
                }
            }
            else
            {
                MessageHelper.ShortToast("There are no wish lists to sync.");
            }
        }

        #endregion
    }
}
