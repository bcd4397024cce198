/*
 * Builds a horizontal bar for search results with two children: a label showing the result count,
 * then a filter control built from the current search parameters, sort configuration and facets.
 * The constructor swaps in empty models for null arguments before Init adds the children.
 * Parameters raised by the filter control are passed on unchanged through GotParams.
 */
using ApiModels;
using System.Collections.Generic;
using SolriDex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Controls
{
    public class SearchFiltersBar : StackLayout
    {
        /// <summary>
        /// Settable delegate rather than an event; it is invoked only when assigned at the moment
        /// the filter raises parameters.
        /// </summary>
        public GotParamsEventHandler GotParams { get; set; }

        private Dictionary<string, string> SortOptions { get; set; }
        private IEnumerable<SearchFacet> FilterOptions { get; set; }
        private SearchReturnModel SearchData { get; set; }
        private SearchItemsParams SearchParams { get; set; }

        public SearchFiltersBar(SearchReturnModel searchData, SearchItemsParams searchParams)
        {
            Style = StyleHelper.GetStyle("FiltersTab");
            HeightRequest = 40;
            Orientation = StackOrientation.Horizontal;
            SearchParams = searchParams ?? new SearchItemsParams();
            SearchData = searchData ?? new SearchReturnModel();
            Init();
        }

        private void Init()
        {
            SortOptions = new Dictionary<string, string>();

            var currentCount = SearchData.SearchResults.SearchResultCount;

            // The count uses thousands separators and is singular only for exactly one, e.g. 1234
            // gives "1,234 Results" and 1 gives "1 Result".
            Children.Add(new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(10, 0),
                Text = $"{currentCount:n0} Result{(currentCount != 1 ? "s" : "")}"
            });

            var sortByConfig = SearchData.SearchResults.SortByConfig;

            // Null facets become an empty list, so the filter always receives a sequence.
            FilterOptions = SearchData.Facets ?? new List<SearchFacet>();

            var Filter = new SearchFilterModifier(SearchParams, sortByConfig)
            {
                Name = "Filter",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Options = FilterOptions,
                Padding = new Thickness(10, 0)
            };

            // The lambda reads GotParams when the filter fires, so a handler assigned after
            // construction still receives the parameters.
            Filter.GotParams += (viewSender, sParams) => GotParams?.Invoke(viewSender, sParams);

            Children.Add(Filter);
        }

        public delegate void GotParamsEventHandler(object source, SearchItemsParams searchParams);
    }
}
