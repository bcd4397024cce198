/*
 * Shows paged search results for one set of search parameters. It loads the first page, fetches
 * the second straight away, and prefetches later pages as the list is scrolled to its end. Init
 * runs once from the constructor: it may require a login, runs the first search, then opens a
 * detail page, builds the filter bar and list, or shows the empty state. SearchItems is the only
 * route to the API and moves the shared SearchParams.PageNumber. Comparing ShownResults with
 * MaxResults decides whether more pages remain. A filter change or a login change replaces this
 * page with a new instance.
 */
using ApiModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Controls.Products;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Pages.Products;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchResultsPage : FirebaseContentPage, IPageNavigation
    {
        ItemListView ItemList { get; set; }
        bool IsSearching { get; set; }
        /// <summary>
        /// Mutated by every search through PageNumber, and passed on as is to the filter bar and to
        /// replacement pages.
        /// </summary>
        SearchItemsParams SearchParams;
        /// <summary>
        /// Holds a page fetched ahead by SearchFromScroll until the next bottom hit shows it
        /// through AddItemsToList.
        /// </summary>
        List<SimpleSku> ItemsToAdd { get; set; }
        /// <summary>
        /// Set whenever the list reaches its end, and cleared only when buffered items are actually
        /// added.
        /// </summary>
        bool HitBottom { get; set; }
        bool LoadSkuDetailIfOneResult { get; set; }
        bool LoadSkuDetailAlways { get; set; }
        /// <summary>
        /// Total count from the first search. ShownResults grows in whole ResultsPerPage steps, so
        /// on the last page it can exceed the number really shown.
        /// </summary>
        long MaxResults { get; set; }
        long ShownResults { get; set; }
        /// <summary>
        /// Login state at construction, compared on back navigation to detect a change.
        /// </summary>
        bool WasLoggedIn { get; set; }

        public SearchResultsPage(SearchItemsParams _searchParams, string searchTerm = "", bool loadSkuDetailIfOneResult = false, bool loadSkuDetailAlways = false)
            : base("SearchResults", BuildExtraText(_searchParams))
        {
            LoadSkuDetailIfOneResult = loadSkuDetailIfOneResult;
            LoadSkuDetailAlways = loadSkuDetailAlways;

            IsSearching = false;
            SearchParams = _searchParams;
            Title = searchTerm.IfNullOrEmpty(SearchParams.Keyword);
            ToolbarHelper.Initialize(this, Device.RuntimePlatform == Device.Android, true);
            InitializeComponent();

            // Refresh is passed as the list's reload callback.
            ItemList = new ItemListView(AddedFromLocations.Unknown, true, Refresh);
            ItemList.ListHitBottom += ItemList_HitBottom;
            WasLoggedIn = StorageHelper.GetIsLoggedIn();
            TryAgainButton.Clicked += TryAgainButton_Clicked;
            HelpFindPartButton.Clicked += HelpFindPartButton_Clicked;

            Init();
        }

        async void HelpFindPartButton_Clicked(object sender, EventArgs e)
        {
            await NavigationHelper.ReplaceCurrentPage(new HelpMeFindItPage(Title), this, true);
        }

        /// <summary>
        /// Example: Keyword "bolt" and CategoryId 12 give "bolt CatSearch ID: 12". The decoded
        /// facet text is appended directly, with no separator before "Facets: ".
        /// </summary>
        private static string BuildExtraText(SearchItemsParams sParams)
        {
            string builtExtraText = "";

            if (sParams != null)
            {
                if (!sParams.Keyword.IsNullOrEmpty())
                {
                    builtExtraText = sParams.Keyword;
                }

                if (sParams.CategoryId > 0)
                {
                    builtExtraText += string.Format(" CatSearch ID: {0}", sParams.CategoryId);
                }

                if (!sParams.FacetQuery.IsNullOrEmpty())
                {
                    builtExtraText += "Facets: " + System.Web.HttpUtility.UrlDecode(sParams.FacetQuery);
                }
            }

            return builtExtraText;
        }

        async Task<IEnumerable<SimpleSku>> Refresh()
        {
            // Refresh starts again from page 1 and drops prefetched items, so its search skips the
            // page increment.
            SearchParams.PageNumber = 1;
            ItemsToAdd?.Clear();
            SearchReturnModel searchResults = await SearchItems(true);

            if (searchResults != null)
            {
                if (searchResults.SearchResults.SkuDetails.Count() > 0)
                {
                    // MaxResults is not refreshed here and keeps the count from Init.
                    ShownResults = SearchParams.ResultsPerPage;

                    if (MaxResults > ShownResults)
                    {
                        // Not awaited, so page 1 goes back to the list and page 2 is appended
                        // later.
                        GetPage2();
                    }
                }
                else
                {
                    NoItemsFound.IsVisible = true;
                }
            }
            else
            {
                ShowErrorMessage();
            }

            return searchResults?.SearchResults?.SkuDetails;
        }

        async void GetPage2()
        {
            // Increments PageNumber first. An empty page leaves ShownResults unchanged.
            SearchReturnModel searchResults = await SearchItems(false);

            if (searchResults != null)
            {
                if (searchResults.SearchResults.SkuDetails.Count() > 0)
                {
                    ShownResults += SearchParams.ResultsPerPage;
                    ItemList.AddItemsToList(searchResults.SearchResults.SkuDetails);
                }
            }
            else
            {
                ShowErrorMessage();
            }
        }

        async void Init()
        {
            if (!StorageHelper.GetIsLoggedIn() && StorageHelper.GetSiteSettings(false).EnableSearchContentOnlyForAnonymous)
            {
                bool loginSuccess = await AccountHelper.OpenLoginDialogBool();

                if (!loginSuccess)
                {
                    await NavigationHelper.PopAsync();
                    MessageHelper.ShortToast("Must log in to view search results");
                    return;
                }
            }

            SearchReturnModel searchResults = await SearchItems(true);

            if (searchResults != null)
            {
                MaxResults = searchResults.SearchResults.SearchResultCount;

                // && binds tighter than ||, so either pair alone opens the first item: always-mode
                // with any result, or one-result mode with exactly one.
                if (LoadSkuDetailAlways && searchResults.SearchResults.SkuDetails.Count() > 0 || LoadSkuDetailIfOneResult && searchResults.SearchResults.SkuDetails.Count() == 1)
                {
                    NavigationHelper.ReplaceCurrentPage(new SkuDetailPage(searchResults.SearchResults.SkuDetails.First(), true, AddedFromLocations.SearchResults), this);
                }
                else if (searchResults.SearchResults.SkuDetails.Count() > 0)
                {
                    var filtersBar = new SearchFiltersBar(searchResults, SearchParams);
                    // Choosing new filters replaces this page with a fresh search instead of
                    // querying again in place.
                    filtersBar.GotParams += delegate (object sender, SearchItemsParams newParams)
                    {
                        NavigationHelper.ReplaceCurrentPage(new SearchResultsPage(newParams, Title), this);
                    };
                    MainStackLayout.Children.Insert(0, filtersBar);
                    ResultsLayout.Children.Add(ItemList);
                    ResultsLayout.VerticalOptions = LayoutOptions.FillAndExpand;
                    ItemList.AddItemsToList(searchResults.SearchResults.SkuDetails);
                    // Example: MaxResults 45 with 20 per page sets this to 20, then page 2 is
                    // fetched and it becomes 40, leaving one page for scrolling.
                    ShownResults = SearchParams.ResultsPerPage;

                    if (MaxResults > ShownResults)
                    {
                        GetPage2();
                    }
                }
                else
                {
                    NoItemsFound.IsVisible = true;
                }
            }
            else
            {
                ShowErrorMessage();
            }

            // Reached on every path except the refused login, which returns early.
            HideLoader();
        }

        /// <summary>
        /// A failed next-page search undoes the increment, so a later scroll asks for the same
        /// page. The else branch runs on success and also on a failed search with skipPageIncrement
        /// set, so the event is logged in both cases.
        /// </summary>
        async Task<SearchReturnModel> SearchItems(bool skipPageIncrement = false)
        {
            IsSearching = true;

            if (!skipPageIncrement)
            {
                SearchParams.PageNumber++;
            }

            SearchReturnModel searchResults = await ApiHelper.CurrentAccess.Search(SearchParams);

            if (searchResults == null && !skipPageIncrement)
            {
                SearchParams.PageNumber--;
            }
            else
            {
                LogFirebaseEvent(FirebaseHelper.EventTypes.View_Search_Result, SearchParams);
            }

            IsSearching = false;
            return searchResults;
        }

        void ShowErrorMessage()
        {
            MessageHelper.ShortToast("Error retrieving search results.");
        }

        async void TryAgainButton_Clicked(object sender, EventArgs e)
        {
            await NavigationHelper.PopAsync();
        }

        /// <summary>
        /// When more pages remain and no search is running, buffered items are shown and the next
        /// page is prefetched. A running search only shows the loader. Once all pages are shown,
        /// the toast appears only if results spanned more than one page.
        /// </summary>
        void ItemList_HitBottom(object sender, EventArgs e)
        {
            HitBottom = true;

            if (MaxResults > ShownResults)
            {
                if (!IsSearching)
                {
                    AddItemsToList();
                    SearchFromScroll();
                }
                else
                {
                    ShowLoader();
                }

                // Keeps the end-of-results toast and HideLoader from running while pages remain.
                return;
            }

            if (MaxResults > SearchParams.ResultsPerPage)
            {
                MessageHelper.ShortToast("End of Results");
            }

            HideLoader();
        }

        /// <summary>
        /// This recurses only while the user is still waiting at the bottom (HitBottom).
        /// AddItemsToList clears HitBottom when it actually adds items, which ends the chain. An
        /// error or an empty page also stops it, so such a request is not retried in a loop.
        /// </summary>
        async void SearchFromScroll()
        {
            bool shownError = false;
            SearchReturnModel newResults = await SearchItems();
            // Hidden whatever the outcome, including the loader shown by a bottom hit during a
            // search.
            HideLoader();

            if (newResults != null)
            {
                if (newResults.SearchResults.SkuDetails.Count() > 0)
                {
                    ItemsToAdd = ItemsToAdd ?? new List<SimpleSku>();
                    ItemsToAdd.AddRange(newResults.SearchResults.SkuDetails);
                }
            }
            else
            {
                ShowErrorMessage();
                shownError = true;
            }

            // shownError is tested first, so newResults is never null when its SkuDetails is read.
            if (!shownError && HitBottom && MaxResults > ShownResults && newResults.SearchResults.SkuDetails.Count() > 0)
            {
                AddItemsToList();
                SearchFromScroll();
            }
        }

        void AddItemsToList()
        {
            if (ItemsToAdd != null && ItemsToAdd.Count() > 0)
            {
                HitBottom = false;
                ItemList.AddItemsToList(ItemsToAdd.ToArray());
                // Counts one page per call, matching the one page fetched per SearchFromScroll
                // call.
                ShownResults += SearchParams.ResultsPerPage;
                ItemsToAdd.Clear();
            }
        }

        void HideLoader()
        {
            // Posted to the main thread because callers may resume after an await off it.
            Device.BeginInvokeOnMainThread(new Action(() =>
            {
                LoadingIndicator.IsVisible = false;
            }));
        }

        void ShowLoader()
        {
            Device.BeginInvokeOnMainThread(new Action(() =>
            {
                LoadingIndicator.IsVisible = true;
            }));
        }
        /// <summary>
        /// On return from another page with a changed login state, the search runs again as a new
        /// page. The replacement receives LoadSkuDetailIfOneResult but not LoadSkuDetailAlways.
        /// </summary>
        public async override void OnNavigatedTo(Controls.NavigationEventArgs args)
        {
            base.OnNavigatedTo(args);

            switch (args.NavigationMode)
            {
                case NavigationMode.Back:
                    bool isLoggedIn = StorageHelper.GetIsLoggedIn();
                    if (WasLoggedIn != isLoggedIn)
                    {
                        WasLoggedIn = isLoggedIn;
                        // Needed because the shared SearchParams still holds the page reached by
                        // scrolling.
                        SearchParams.PageNumber = 1;
                        await NavigationHelper.ReplaceCurrentPage(new SearchResultsPage(SearchParams, Title, LoadSkuDetailIfOneResult), this);
                    }
                    break;
                case NavigationMode.New:
                    break;
                case NavigationMode.Tabbed:
                    break;
            }
        }
    }
}
