/*
 * Shows the user's order templates in a list and can copy them into local storage for offline use.
 * The constructor builds the page once: a feedback banner, a loader, a "none found" card and the
 * list. The online/offline choices made there are fixed for the page's lifetime. OnNavigatedTo
 * calls GetHeaders, which loads the headers, marks each row as synced or out of sync against a
 * second header list, and may offer a sync. SyncItems downloads every template's details before it
 * replaces the local tables, then reloads through GetHeaders. The two methods share headerCount
 * and the list's ItemsSource, so SyncItems needs a prior load that returned at least one header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using ApiModels;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Helpers.Storage;
using SolriDex.Models;
using SolriDex.Views.Popup;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// ReSharper disable ConditionIsAlwaysTrueOrFalse

namespace SolriDex.Pages.MyAccount
{
    /// <summary>
    /// Each load builds its rows as OrderTemplateHeaderProxy objects, and a sync reads those rows
    /// back to know which templates to download.
    /// </summary>
    public class OrderTemplatesOverviewPage : FirebaseContentPage 
    {
        /// <summary>
        /// Number of headers in the last load that returned any. SyncItems uses it as the progress
        /// denominator and refuses to run while it is zero.
        /// </summary>
        private int headerCount;
        
        public OrderTemplatesOverviewPage()
        {
            Icon = "ic_templates.png";
            Title = "Order Templates";

            // Connectivity is read once here. The toolbar and the list's item template keep this
            // choice even if the network changes later.
            bool isOnline = Connectivity.NetworkAccess == NetworkAccess.Internet;
            if (isOnline)
            {
                //toolbar
                var toolbarActions = new ToolbarItem[]
                {
                    new ToolbarItem("Sync", Device.RuntimePlatform != Device.iOS ? "ic_sync_white_24dp" : "", SyncItems)
                };

                // The Sync toolbar item exists only when the page was built online.
                ToolbarHelper.Initialize(this, toolbarItems: toolbarActions);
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
                        // Tapping the banner opens the contact page so the user can give feedback
                        // on offline use.
                        await NavigationHelper.PushAsync(new ContactUsPage());
                    })
                } }
            };
            
            // The loader shows until the first GetHeaders call finishes and hides it.
            // Pull-to-refresh does not show it again.
            Loader = new LoadingLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(20),
            };
            //list view
            TemplateListView = new ListView
            {
                //item template
                ItemTemplate = DataTemplateHelper.GetOrderTemplatesHeaderTemplate(isOnline),
                RowHeight = 70,
                IsPullToRefreshEnabled = true,
                RefreshCommand = new Command(GetHeaders),
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            TemplateListView.ItemSelected += List_ItemSelected;
            
            //no results
            var notFoundLayout = new StackLayout {Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10)};
            var notFoundTextLayout = new StackLayout 
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
     
            //is online
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // The online and offline branches build the same image and title. Only the offline
                // branch adds a hint to sync while online.
                notFoundLayout.Children.Add(new Image { Source = "error_white.png", WidthRequest = 30,
                    Margin = new Thickness(0, 0, 10, 0), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center});
                notFoundTextLayout.Children.Add(new Label
                {
                    Text = "No Order Templates Found!",
                    FontSize = 12,
                    TextColor = Color.White
                });
            }
            //not online
            else
            {
                notFoundLayout.Children.Add(new Image { Source = "error_white.png", WidthRequest = 30,
                    Margin = new Thickness(0, 0, 10, 0), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center});
                notFoundTextLayout.Children.Add(new Label
                {
                    Text = "No Order Templates Found!",
                    FontSize = 12,
                    TextColor = Color.White
                });
                notFoundTextLayout.Children.Add(new Label
                {
                    Text = "Go online and sync your templates to use them offline.",
                    FontSize = 10,
                    TextColor = Color.White,
                    Margin = new Thickness(0, -5, 0, 0)
                });
            }
            notFoundLayout.Children.Add(notFoundTextLayout);

            // Starts hidden. GetHeaders shows it when a load returns null or no headers, and hides
            // it otherwise.
            NoneFound = new CardView
            {
                IsVisible = false, 
                Margin = new Thickness(15),
                CornerRadius = 4,
                Style = StyleHelper.GetBackgroundStyle(BackgroundStyles.BackgroundDangerDark),
                Content = notFoundLayout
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
                    TemplateListView
                }
            };
            
            Content = MainStackLayout;
        }

        #region Controls

        private StackLayout MainStackLayout { get; set; }
        private LoadingLayout Loader { get; set; }
        private ListView TemplateListView { get; set; }
        private CardView NoneFound { get; set; }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Gets the order template headers
        /// </summary>
        private async void GetHeaders()
        {
            // These headers fill the list. The call with true below gives the list that each row
            // is compared against.
            var templateHeaders = await MyAccountHelper.GetOrderTemplates(false);
            IEnumerable<OrderTemplateHeader> syncedHeaders = new List<OrderTemplateHeader>();
                
            //if online also get the synced headers
            bool? promptSync = default;
            // promptSync has three states: null when offline or the comparison list is null, false
            // while no row is out of sync yet, and true once any row is. Only true leads to the
            // sync offer.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var templates = await MyAccountHelper.GetOrderTemplates(true);
                if (templates != null)
                {
                    promptSync = false;
                    syncedHeaders = templates;
                }
            }
            
            // Hidden on every load, including an empty result, so the card or the list takes its
            // place.
            Loader.IsVisible = false;
            
            if (templateHeaders != null && templateHeaders.Count() > 0)
            {
                this.headerCount = templateHeaders.Count();
                
                NoneFound.IsVisible = false;
                // If the comparison list is empty, no row is flagged out of sync. A user who has
                // never synced therefore gets no sync prompt.
                var someSynced = (syncedHeaders?.Count() ?? 0) > 0;
                // ItemsSource is built into a list here, so the out-of-sync flags and promptSync are
                // worked out before the prompt check below, and later enumerations (SyncItems
                // included) reuse the same proxies.
                TemplateListView.ItemsSource = templateHeaders.Select(h =>
                {
                    //see if synced
                    var synced = syncedHeaders?.FirstOrDefault(sh => sh.UID == h.UID);
                    // Rows are matched by UID. For example, if UID 5 was stored with an older
                    // DateModified than the loaded header 5, it is out of sync. A UID 7 missing
                    // from a non-empty comparison list is also out of sync.
                    var outOfSync = someSynced && (synced == null || synced.DateModified < h.DateModified);
                    
                    //see if needs to be synced
                    if (outOfSync && promptSync != null && promptSync == false)
                        promptSync = true;
                    
                    // IsSynced only records whether a match was found, so a row can be both synced
                    // and out of sync.
                    return new OrderTemplateHeaderProxy(h, synced != null, outOfSync);
                }).ToList();
            }
            else
            {
                NoneFound.IsVisible = true;
            }

            // Ends the pull-to-refresh spinner, including the one SyncItems turns on before it
            // reloads.
            TemplateListView.IsRefreshing = false;

            // Every row has been evaluated above, so promptSync reflects all headers here.
            if (promptSync != null && (bool)promptSync)
            {
                // The helper gets a callback, so a confirmed prompt starts SyncItems with the
                // proxies just built.
                OfflineQueueHelper.HandleOutOfSyncItems(() => SyncItems());
            }
        }
        
        /// <summary>
        /// Handles the item selected
        /// </summary>
        private async void List_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (sender is ListView listView && e.SelectedItem is OrderTemplateHeaderProxy proxy)
            {
                // Clearing the selection lets the same row be tapped again. The second
                // ItemSelected this raises has a null item and fails the type check above.
                listView.SelectedItem = null;
            
                //send to detail page
                await NavigationHelper.PushAsync(new OrderTemplateDetailPage(proxy.Header));
            }
        }

        /// <summary>
        /// Handles page navigated to
        /// </summary>
        public override void OnNavigatedTo(Controls.NavigationEventArgs args)
        {
            base.OnNavigatedTo(args);

            // A back navigation reloads only when returning from LoginPage. Any other return keeps
            // the list already shown.
            if (args.NavigationMode == Controls.NavigationMode.Back)
            {
                if (args.Page.GetType() == typeof(LoginPage))
                    GetHeaders();
            }
            else
            {
                GetHeaders();
            }
        }

        /// <summary>
        /// Downloads all order templates for offline syncing
        /// </summary>
        private async void SyncItems()
        {
            // This reads the proxies built from the last loaded headers. It is null until
            // GetHeaders has loaded at least one header.
            var templates = TemplateListView.ItemsSource as IEnumerable<OrderTemplateHeaderProxy>;
            // Stops when nothing has been loaded yet or no load has returned headers.
            if (templates != null && headerCount > 0)
            {
                // index is the 1-based position shown to the user and is advanced after each
                // progress update.
                int index = 1;
                string textTemplate = "Syncing Order Templates\n({0}/{1})";
                var progressLoaderView = await PopupHelper.ShowProgressLoader(string.Format(textTemplate, index, headerCount));
                
                //log event
                LogFirebaseEvent(FirebaseHelper.EventTypes.Synced_Order_Templates);
                
                // Turns false on the first failed download, and later on the first failed insert.
                bool storedSuccessfully = true; 
                var storage = new OrderTemplateStorageHelper();
                var detailStorage = new OrderTemplateDetailStorageHelper();
                // Inserts are deferred so the stored tables stay untouched unless every download
                // succeeds.
                var pendingInserts = new List<Func<bool>>();
                
                //go through templates and save
                foreach (var template in templates)
                {
                    try
                    {
                        //update loading bar
                        progressLoaderView.Percent = ((double) index / (double) headerCount);
                        // Percent is computed before index++ runs here. With headerCount 3, the
                        // bar reads about 0.33, 0.67 and 1.0 while the text shows (1/3) to (3/3).
                        progressLoaderView.Text = string.Format(textTemplate, index++, headerCount);
                        
                        //get order template
                        var templateDetail = await ApiHelper.CurrentAccess.GetOrderTemplate(template.UID, 30);
                        
                        //queue save to local database
                        if (templateDetail == null)
                        {
                            // A missing detail stops the loop. Later templates are not downloaded
                            // and nothing is stored.
                            storedSuccessfully = false;
                            break;
                        }
                        // Each closure captures this iteration's template and detail. Because of
                        // &&, the detail insert is skipped when the header insert returns false.
                        pendingInserts.Add(() => storage.Insert(template.Header) &&
                            detailStorage.Insert(templateDetail, template.UID.ToString()));
                    }
                    catch (Exception ex)
                    {
                        //api down or user does not have access
                        storedSuccessfully = false;
                        // An exception also ends the whole sync and leaves local storage as it
                        // was.
                        ex.Log(nameof(OrderTemplatesOverviewPage), nameof(SyncItems));
                        break;
                    }
                }
                
                //replace stored templates only when every download succeeded
                if (storedSuccessfully)
                {
                    //empty tables
                    storage.EmptyTable();
                    // Both tables are cleared only after every detail has downloaded. The insert
                    // pass then rebuilds them from the queued closures.
                    detailStorage.EmptyTable();

                    //save to local database
                    storedSuccessfully = pendingInserts.All(insert => insert());
                }

                //hide loader
                await PopupHelper.HideProgressLoader();

                //show toast
                if (storedSuccessfully)
                {
                    // On success the list reloads. IsRefreshing turns on the spinner until
                    // GetHeaders clears it, and the reload recomputes the synced flags.
                    MessageHelper.ShortToast("Successfully synced templates.");
                    TemplateListView.IsRefreshing = true;
                    GetHeaders();
                }
                else
                {
                    // This shows for a failed download and for a failed insert. In the insert case
                    // the tables were already cleared.
                    MessageHelper.ShortToast("Failed to sync templates. Please try again.");
                }
            }
            else
            {
                // Shown when no load has produced rows or the last non-empty load had a count of
                // zero.
                MessageHelper.ShortToast("There are no templates to sync.");
            }
        }
        
        #endregion
    }

    /// <summary>
    /// Simplified class for binding data to the list and executing sync and out of sync and persisting the header 
    /// for rendering offline data for the header without calling the OrderTemplate.Name properties repeatedly.
    /// </summary>
    public class OrderTemplateHeaderProxy : ISyncable
    {
        /// <summary>
        /// The header's UID, name and description are copied into flat properties for binding. The
        /// whole header is also kept for navigation and storage.
        /// </summary>
        public OrderTemplateHeaderProxy(OrderTemplateHeader header, bool isSynced, bool isOutOfSync)
        {
            // SyncItems stores this object, and the detail page is opened with it.
            Header = header;
            UID = header.UID;
            Name = header.Name;
            Description = header.Description;
            IsSynced = isSynced;
            IsOutOfSync = isOutOfSync;
        }

        public OrderTemplateHeader Header { get; set; }
        public long UID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// True when the comparison list held a header with the same UID.
        /// </summary>
        public bool IsSynced { get; set; }
        /// <summary>
        /// True only when a non-empty comparison list lacks this UID or holds an older DateModified
        /// for it.
        /// </summary>
        public bool IsOutOfSync { get; set; }
    }
}
