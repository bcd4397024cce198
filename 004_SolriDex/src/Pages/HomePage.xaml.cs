/*
 * Builds and refreshes the app's home screen. It holds a search bar, categories, promotional
 * banners, recently viewed items, a sign-in prompt for anonymous users and a card for offline
 * queued items. The constructor wires taps and runs Init once, and every appearance or logout
 * while visible goes through RefreshHome. RefreshHome first tries to route a pending deep link,
 * then rebuilds only the sections whose inputs changed. It compares the stored login state,
 * customer code and recently viewed list with the values kept from the previous refresh, and
 * reloads banners at most every 30 minutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Controls.Products;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Pages.MyAccount;
using SolriDex.Pages.Products;
using SolriDex.Pages.WishLists;
using SolriDex.Views.NewFeatures;
using SolriDex.Views.Products;
using SolriDex.Views.Search;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TapGestureRecognizer = Xamarin.Forms.TapGestureRecognizer;

namespace SolriDex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : FirebaseContentPage
    {
        /// <summary>
        /// Starts at DateTime.MinValue, so the first refresh always finds 30 minutes elapsed and
        /// loads banners.
        /// </summary>
        private DateTime LastBannerCheck { get; set; }
        /// <summary>
        /// The list last rendered, kept so the next refresh can tell whether the stored list
        /// differs.
        /// </summary>
        private IEnumerable<ApiModels.SimpleSku> RecentlyViewed { get; set; }
        /// <summary>
        /// Login state seen at the last refresh; a difference from the stored state triggers the
        /// anonymous-prompt and category rebuild.
        /// </summary>
        private bool WasLoggedIn { get; set; }
        /// <summary>
        /// Customer code from the previous refresh; it starts null and is only updated at the end
        /// of RefreshHome, after the comparison has used it.
        /// </summary>
        private string CustomerCode { get; set; }
        private CategoriesView CatView { get; set; }
        public HomePage()
        {
            // Android shows a title and toolbar, while iOS hides the navigation bar and uses a
            // fixed "Home" title.
            if (Device.RuntimePlatform == "Android")
            {
                Icon = "icon.png";
                // On the master branch the title comes from the stored site settings, otherwise
                // from the app config.
                Title = App.AppConfig.IsMasterBranch ? StorageHelper.GetSiteSettings()?.CompanyName.IfNullOrEmpty("TaldaTro Mobile") : App.AppConfig.AppTitle;

                ToolbarHelper.Initialize(this);
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                Icon = "ic_home.png";
                Title = "Home";
                NavigationPage.SetHasNavigationBar(this, false);
            }

            // The page listens for logouts for as long as it lives; the finalizer removes the
            // handler.
            AccountHelper.LoggedOut += HandleLoginChanged;
            InitializeComponent();

            // Tapping the queue card sends the current user's offline queue through ProcessQueue,
            // then shows how many items remain or hides the card when none are left.
            QueueCountCard.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
                Command = new Command(async () =>
                {
                    var queue = await OfflineQueueHelper.ProcessQueue(SecureStorageHelper.GetUsername());
                    if (queue != null && queue.Count() > 0)
                    {
                        QueuedItemsCountSpan.Text = queue.Count().ToString();
                    }
                    else
                    {
                        QueueCountCard.IsVisible = false;
                    }
                })
            });

            // Runs without being awaited, so the popup check continues after the constructor
            // returns.
            HandleNewFeaturesPopupView();
            // Captured before Init so the anonymous sign-in prompt starts in the matching state.
            WasLoggedIn = StorageHelper.GetIsLoggedIn();
            Init();
        }

        private void Init()
        {
            HomepageSearchLayout.Children.Add(new SearchBarView(true));
            CatView = new CategoriesView(null, null);
            HomepageCategoriesLayout.Children.Add(CatView);

            // The close button only hides the prompt for this page instance; the next login change
            // sets its visibility again.
            AnonCloseButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() =>
                {
                    AnonymousSigninContainer.IsVisible = false;
                })
            });
            AnonMainBannerArea.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
                Command = new Command(async () =>
                {
                    await NavigationHelper.PushAsync(new LoginPage());
                })
            });

            // Sets the sign-in prompt for the login state captured in the constructor, then loads
            // categories once.
            HandleAnonymousContainer(WasLoggedIn);
            CatView.FillCategories(true);
        }

        ~HomePage()
        {
            try
            {
                AccountHelper.LoggedOut -= HandleLoginChanged;
            }
            catch { }
        }

        /// <summary>
        /// This method handles the new features popup view. It's a small centered popup thing that shows when you open the app
        /// on the new app version. Each release we add features we want to tell users about via this popup.
        /// </summary>
        public async void HandleNewFeaturesPopupView()
        {
            // A stored release that is not Valid (e.g. first install) always shows the popup.
            var lastReleaseFeaturesViewed = StorageHelper.GetLastNewFeaturesRelease();
            var newFeaturesPopupVersionNumber = new AppVersion(NewFeaturesPopupView.ForVersion);
            // Otherwise the popup shows when the running app is at least the popup's version and
            // that version differs from the stored one. E.g. stored 2.3, popup 2.4, app 2.4 shows
            // it and stores 2.4, so the next launch finds them equal and skips it.
            if ((!lastReleaseFeaturesViewed.Valid) || ((AppVersion.Current >= newFeaturesPopupVersionNumber) && (newFeaturesPopupVersionNumber != lastReleaseFeaturesViewed)))
            {
                PopupHelper.InitializeAndOpenPopup(new NewFeaturesPopupView(App.ScreenWidth));
                // Stored before persisting, so the popup is recorded as seen even before the user
                // closes it.
                StorageHelper.SetLastNewFeaturesRelease(newFeaturesPopupVersionNumber);
                await StorageHelper.PersistStorage();
            }
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();

            RefreshHome();
        }

        private void HandleLoginChanged()
        {
            // Refreshes only when this page is the visible page of the current navigation page;
            // otherwise OnAppearing refreshes it later.
            if (NavigationHelper.GetCurrentPage() is NavigationPage np && np.CurrentPage == this)
            {
                RefreshHome();
            }
        }

        /// <summary>
        /// Maps a link path to an in-app page and returns true only when a page was pushed. Paths
        /// are matched by case-insensitive prefix, so "/ordertemplates/x" also opens the templates
        /// overview.
        /// </summary>
        private async Task<bool> HandlePathAndQuery(string path, string query, string pathAndQuery)
        {
            bool success = false;
            if (!path.IsNullOrEmpty())
            {
                // A "/mobile/_app" link without a "?referTo=" query falls through and returns
                // false.
                if (path.StartsWith("/mobile/_app", StringComparison.InvariantCultureIgnoreCase))
                {
                    //A link other than pure web can be referenced with this
                    if (!query.IsNullOrEmpty() && query.StartsWith("?referTo=", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Unwraps the encoded target and recurses on it. E.g.
                        // "?referTo=%2Fitemdetail%3Fitemcode%3DAB-1" decodes to
                        // "/itemdetail?itemcode=AB-1", giving path "/itemdetail" and query
                        // "?itemcode=AB-1".
                        query = HttpUtility.UrlDecode(query.Replace("?referTo=", ""));
                        // With no "?" in the decoded target the path stays empty, and the
                        // recursive call returns false.
                        path = "";
                        pathAndQuery = query;
                        if (query.Contains("?"))
                        {
                            path = query.Substring(0, query.IndexOf("?"));
                            query = query.Substring(query.IndexOf("?"));
                        }
                        return await HandlePathAndQuery(path, query, pathAndQuery);
                    }
                }
                else if (path.StartsWith("/catsearch", StringComparison.InvariantCultureIgnoreCase) || path.StartsWith("/products/search", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Search links pass the full path and query so the helper can read the search
                    // parameters from the whole link.
                    ApiModels.SearchItemsParams sParams = SiteHelper.GetSearchParamsFromString(pathAndQuery, out string searchQuery);
                    await NavigationHelper.PushAsync(new SearchResultsPage(sParams, searchQuery, true));
                    success = true;
                }
                else if (path.StartsWith("/ordertemplates", StringComparison.InvariantCultureIgnoreCase))
                {
                    await NavigationHelper.PushAsync(new OrderTemplatesOverviewPage());
                    success = true;
                }
                else if (path.StartsWith("/products/favorites", StringComparison.InvariantCultureIgnoreCase))
                {
                    await NavigationHelper.PushAsync(new FavoritesOverviewPage());
                    success = true;
                }
                else if (path.StartsWith("/products/wishlists", StringComparison.InvariantCultureIgnoreCase))
                {
                    await NavigationHelper.PushAsync(new WishListsPage());
                    success = true;
                }
                else if (path.StartsWith("/myaccount/myaccount", StringComparison.InvariantCultureIgnoreCase))
                {
                    await NavigationHelper.PushAsync(new MyAccountHomePage());
                    success = true;
                }
                else if (path.StartsWith("/itemdetail", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The item code comes from the link's query, e.g. "/itemdetail?itemcode=HB-38-2".
                    string keyword = HttpUtility.ParseQueryString(query).Get("itemcode");
                    await NavigationHelper.PushAsync(new SearchResultsPage(new ApiModels.SearchItemsParams() { Keyword = keyword, ResultsPerPage = App.AppConfig.SearchResultsPerPage }, string.Empty, true));
                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Runs without being awaited from OnAppearing and from the logout handler. Its steps run
        /// in order, each seeing the state the earlier ones left.
        /// </summary>
        private async void RefreshHome()
        {
            //Navigate if deep link
            if(App.ReferrerURI != null)
            {
                // The deep link is cleared only when routing succeeded, so an unrouted link is
                // tried again on every appearance. A routed link skips the rest of the refresh,
                // because another page is being pushed.
                if(await HandlePathAndQuery(App.ReferrerURI.LocalPath, App.ReferrerURI.Query, App.ReferrerURI.PathAndQuery))
                {
                    App.ReferrerURI = null;
                    return;
                }
            }

            var isLoggedIn = StorageHelper.GetIsLoggedIn();
            bool loginChanged = WasLoggedIn != isLoggedIn;
            if (loginChanged)
            {
                WasLoggedIn = isLoggedIn;
                HandleAnonymousContainer(isLoggedIn);
                // Categories are reloaded only when the login state changes.
                CatView.FillCategories(true);
            }

            var usr = StorageHelper.GetCustomerCode();
            bool custCodeChanged = CustomerCode != usr;
            HandleRecentlyViewed(loginChanged, custCodeChanged);

            // Throttles banner requests to one per 30 minutes of DateTime.Now time.
            if ((DateTime.Now - LastBannerCheck).TotalMinutes >= 30)
            {
                HandleBanners();
            }

            HandleQueuedItemsBanner(isLoggedIn);
            // Saved after HandleRecentlyViewed has compared against the previous code.
            CustomerCode = usr;
        }

        public void HandleQueuedItemsBanner(bool isLoggedIn)
        {
            // Posted to the main thread because it changes visible controls.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (isLoggedIn && (OfflineQueueHelper.GetQueueSize(SecureStorageHelper.GetUsername()) > 0))
                {
                    // The queue size is read again here rather than reused from the condition.
                    QueuedItemsCountSpan.Text = OfflineQueueHelper.GetQueueSize(SecureStorageHelper.GetUsername()).ToString();
                    QueueCountCard.IsVisible = true;
                }
                else
                {
                    QueueCountCard.IsVisible = false;
                }
            });
        }

        private async void HandleBanners()
        {
            // Set before the request is awaited, so refreshes during the next 30 minutes start no
            // second request, even while this one is still running.
            LastBannerCheck = DateTime.Now;
            // A loading indicator stays in the stack until the request returns and Clear removes
            // it.
            PromotionStack.Children.Add(new LoadingLayout() { HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(20) });
            var banners = await ApiHelper.CurrentAccess.GetHomePageBanners();
            
            PromotionStack.Children.Clear();
            if (banners != null)
            {
                // A non-null but empty banner list keeps the stack visible with no cards.
                PromotionStack.IsVisible = true;
                FillBanners(banners);
            }
            else
            {
                PromotionStack.IsVisible = false;
            }
        }

        private void FillBanners(IEnumerable<ApiModels.MobileAppBannerConfigModel> banners)
        {
            foreach(var banner in banners)
            {
                // Banners without an image are skipped entirely, so their actions cannot be
                // reached.
                if(!banner.ImageUrl.IsNullOrEmpty())
                {
                    var cardView = new CardView()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Content = new FFImageLoading.Forms.CachedImage
                        {
                            Source = SiteHelper.GetBaseApiAddress() + Uri.EscapeUriString(banner.ImageUrl),
                            Aspect = Aspect.AspectFill
                        }
                    };

                    cardView.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        NumberOfTapsRequired = 1,
                        Command = new Command(() =>
                        {
                            // Each iteration's foreach variable is a new variable, so every card's
                            // tap handles its own banner.
                            HandleBannerClick(banner);
                        })
                    });

                    PromotionStack.Children.Add(cardView);
                }
            }
        }

        private async void HandleBannerClick(ApiModels.MobileAppBannerConfigModel banner)
        {
            switch(banner.AppActionType)
            {
                case ApiModels.AppAction.External:
                    // The detail and site address are compared case-insensitively. A link
                    // containing the site address opens in an in-app web page, and any other link
                    // opens through the device.
                    if(banner.AppActionDetail.ToLower().Contains(App.AppConfig.SiteAddress.ToLower()))
                    {
                        await NavigationHelper.PushAsync(new ContentWebPage(banner.AppActionDetail, banner.Title));
                    }
                    else
                    {
                        Device.OpenUri(new Uri(banner.AppActionDetail));
                    }

                break;
                case ApiModels.AppAction.Category:
                    await NavigationHelper.PushAsync(new CategoriesPage(banner.AppActionDetail, banner.Title));
                    break;
                case ApiModels.AppAction.Search:
                    // Search banners carry a query string; facets parsed from the same string
                    // replace the default facets only when at least one was found.
                    var sParams = SiteHelper.GetSearchParamsFromString(banner.AppActionDetail, out _);
                    var facets = SiteHelper.GetFacetsFromString(banner.AppActionDetail);
                    if (facets != null && facets.Count() > 0)
                    {
                        sParams.SelectedFacets = facets;
                    }
                    await NavigationHelper.PushAsync(new SearchResultsPage(sParams, banner.Title, false));
                    break;
                case ApiModels.AppAction.PartNumberSearch:
                case ApiModels.AppAction.PhraseSearch:
                    // Part-number and phrase searches both use the detail as the keyword. The
                    // third argument is true only for part-number searches.
                    await NavigationHelper.PushAsync(new SearchResultsPage(new ApiModels.SearchItemsParams() { Keyword = banner.AppActionDetail, ResultsPerPage = App.AppConfig.SearchResultsPerPage }, string.Empty, banner.AppActionType == ApiModels.AppAction.PartNumberSearch));
                    return;
                // Any other action type does nothing.
                default:
                    return;
            }
        }

        /// <summary>
        /// Populates and handles the recently viewed hsv
        /// </summary>
        private void HandleRecentlyViewed(bool loginChanged, bool custCodeChanged)
        {
            var cur = StorageHelper.GetRecentlyViewedItems();

            // Rebuilds the list when ShouldUpdateRecentlyViewed reports a change, or when no
            // stored list exists.
            if (ShouldUpdateRecentlyViewed(cur, loginChanged, custCodeChanged) || (cur == null))
            {
                RecentlyViewed = cur;

                // Holds the stack at its current height while its children are cleared and
                // re-added, then gives sizing back to layout with -1 at the end.
                var h = RecentlyViewedStack.Height;
                RecentlyViewedStack.HeightRequest = h;
                RecentlyViewedStack.Children.Clear();
                // An empty or missing list hides the whole recently viewed section.
                if (RecentlyViewed != null && RecentlyViewed.Count() > 0)
                {
                    RecentlyViewedContainer.IsVisible = true;
                    foreach (var sku in RecentlyViewed)
                    {
                        var rvsv = new RecentlyViewedSkuView(sku);
                        rvsv.GestureRecognizers.Add(new TapGestureRecognizer()
                        {
                            NumberOfTapsRequired = 1,
                            Command = new Command(async () =>
                            {
                                await NavigationHelper.PushAsync(new SkuDetailPage(sku, true, ApiModels.AddedFromLocations.ProductDetail));
                            })
                        });

                        RecentlyViewedStack.Children.Add(rvsv);
                    }
                }
                else
                {
                    RecentlyViewedContainer.IsVisible = false;
                }
                RecentlyViewedStack.HeightRequest = -1;
            }
        }

        /// <summary>
        /// Returns true unless the login and customer are unchanged and both lists match. They
        /// match when both are non-null, the same length, and equal in PartNo at every position.
        /// </summary>
        private bool ShouldUpdateRecentlyViewed(IEnumerable<ApiModels.SimpleSku> newRecentlyViewed, bool loginChanged, bool custCodeChanged)
        {
            bool shouldUpdate = true;  //We should assume the data is junk until proven not to be
            if(!custCodeChanged && !loginChanged)
            {
                // A null on either side or a different count keeps shouldUpdate true.
                if((RecentlyViewed != null) && (newRecentlyViewed != null) && (RecentlyViewed.Count() == newRecentlyViewed.Count()))
                {
                    //Same number of items. All items being the exact same is most likely
                    bool isTrue = true;
                    var oldArr = RecentlyViewed.ToArray();
                    var newArr = newRecentlyViewed.ToArray();
                    for (int i = 0; i < RecentlyViewed.Count(); i++)
                    {
                        // Positions are compared pairwise, so a reordering counts as a change.
                        // E.g. old [A, B] and new [B, A] differ at index 0 and force a rebuild.
                        if(oldArr[i].PartNo != newArr[i].PartNo)
                        {
                            isTrue = false;
                        }
                    }
                    // Every position is checked even after a mismatch; the result is only the
                    // negated flag.
                    shouldUpdate = !isTrue;
                }
            }
            return shouldUpdate;
        }

        private void HandleAnonymousContainer(bool isLoggedIn)
        {
            // Posted to the main thread, so a call from a logout event can update the view.
            Device.BeginInvokeOnMainThread(() =>
            {
                AnonymousSigninContainer.IsVisible = !isLoggedIn;
            });
        }
    }
}
