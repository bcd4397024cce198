/*
 * Search screen that combines stored recent searches with server suggestions as the user types.
 * Each text change filters the recent-search views at once, clears old suggestions and hands the
 * suggestion request to a Debouncer. HandleSearchSuggest then replaces a loading indicator with
 * grouped suggestion views. OnAppearing rebuilds the recent-search list from StorageHelper each
 * time the page shows. The click handlers either copy a query into the search bar or copy it and
 * also run the search.
 */
using ApiModels;
using System;
using System.Collections.Generic;
using System.Linq;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Views.Search;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Thickness = Xamarin.Forms.Thickness;

namespace SolriDex.Pages.Products
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : FirebaseContentPage
    {
        public SearchPage()
            :base("Search")
        {
            Title = "Search";
            ToolbarHelper.Initialize(this, false);
            // Created before the search bar, so the TextChanged handler always has a debouncer to
            // use.
            _Debouncer = new Debouncer(500);

            InitializeComponent();

            // The search bar is built in code after InitializeComponent, because SearchHolder
            // exists only once the XAML has been loaded.
            _SearchBar = new SearchBarView(false);
            _SearchBar.TextChanged += SearchBar_TextChanged;
            SearchHolder.Children.Add(_SearchBar);
        }

        private SearchBarView _SearchBar { get; set; }

        private Debouncer _Debouncer { get; set; }

        /// <summary>
        /// Rebuilt on every OnAppearing; FilterRecents walks it on each keystroke.
        /// </summary>
        private List<RecentSearchView> RecentSearchViews { get; set; }

        #region Search Suggest

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Recents and the old suggestions update on every keystroke; only the suggestion
            // request waits for the debouncer. A single character such as "a" leaves the
            // suggestion area empty, while "ab" shows the loading indicator and requests
            // suggestions.
            FilterRecents(e.NewTextValue);
            SuggestedSearchLayout.Children.Clear();

            _Debouncer.Run(() =>
            {
                if (e.NewTextValue.Length >= 2)
                {
                    SuggestedSearchLayout.Children.Add(new LoadingLayout { HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(15) });
                    HandleSearchSuggest(e.NewTextValue);
                }
            }, true);
        }

        private async void HandleSearchSuggest(string query)
        {
            if (query.IsNullOrEmpty())
            {
                SuggestedSearchLayout.Children.Clear();
                return;
            }

            SearchPreviewModel previews = await ApiHelper.CurrentAccess.GetSearchPreview(query);

            // Clearing after the await removes the loading indicator; if the result is null, the
            // area is left empty.
            SuggestedSearchLayout.Children.Clear();

            if (previews == null) return;

            foreach (SearchPreview preview in previews.Previews)
            {
                // Groups with no items get no header or divider. Each shown group is a gray title,
                // one SuggestedSearchView per item, then a HorizontalRow.
                if (preview.Items.Count() > 0)
                {
                    SuggestedSearchLayout.Children.Add(new Label
                    {
                        Text = preview.Title,
                        Margin = new Thickness(15, 20),
                        TextColor = StyleHelper.GetDefaultColor("TextGray"),
                        FontSize = 12
                    });

                    foreach (var item in preview.Items)
                    {
                        SuggestedSearchView control = new SuggestedSearchView(item, query, preview.Type);
                        control.InputSearchClicked += Preview_Clicked;
                        SuggestedSearchLayout.Children.Add(control);
                    }

                    SuggestedSearchLayout.Children.Add(new HorizontalRow());
                }
            }
        }

        #endregion

        #region Recent Search Handling

        private void FilterRecents(string query)
        {
            foreach (var recent in RecentSearchViews)
            {
                recent.HandleQueryFilter(query);
            }
        }

        #endregion

        #region Overrides

        protected override void OnAppearing()
        {
            _SearchBar.FocusOnSearch();

            // Both the layout and the list are reset, so views from a previous visit are not
            // duplicated when recents are reloaded.
            RecentSearchesLayout.Children.Clear();
            RecentSearchViews = new List<RecentSearchView>();
            var recents = StorageHelper.GetRecentSearches();
            if (recents != null && recents.Count() > 0)
            {
                foreach (var search in recents)
                {
                    RecentSearchView search_view = new RecentSearchView(search.Query);
                    search_view.RemoveSearchClicked += RemoveSearch_Clicked;
                    search_view.InputSearchClicked += InputSearch_Clicked;
                    search_view.SearchClicked += RecentSearch_Clicked;
                    RecentSearchesLayout.Children.Add(search_view);
                    RecentSearchViews.Add(search_view);
                }
            }

            base.OnAppearing();
        }

        #endregion

        #region Events

        /// <summary>
        /// Storage is updated and persisted before the view is removed; the index check skips
        /// removal if the view is no longer in the layout.
        /// </summary>
        private async void RemoveSearch_Clicked(object searchViewSender)
        {
            if (searchViewSender is RecentSearchView sender)
            {
                StorageHelper.RemoveRecentSearch(sender.QueryString);
                await StorageHelper.PersistStorage();
                var index = RecentSearchesLayout.Children.IndexOf(sender);
                if (index >= 0)
                {
                    RecentSearchesLayout.Children.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Only fills the search bar with the recent query, unlike RecentSearch_Clicked, which also
        /// runs the search.
        /// </summary>
        private void InputSearch_Clicked(object searchViewSender)
        {
            if (searchViewSender is RecentSearchView sender)
            {
                _SearchBar.SetText(sender.QueryString);
            }
        }

        private void Preview_Clicked(object searchViewSender)
        {
            if (searchViewSender is SuggestedSearchView sender)
            {
                _SearchBar.SetText(sender.InputValue);
            }
        }

        private void RecentSearch_Clicked(object searchViewSender)
        {
            if (searchViewSender is RecentSearchView sender)
            {
                _SearchBar.SetText(sender.QueryString);
                _SearchBar.Search();
            }
        }

        #endregion
    }
}
