/*
 * Renders one search-suggestion row: a label that shows the suggestion with the typed query
 * highlighted, and an arrow icon. Tapping the label maps the type string to SuggestType and
 * navigates to a results page built from it. Tapping the arrow only raises InputSearchClicked,
 * with the row as source. GetHighlightedText splits each text line into spans around the first
 * case-insensitive match of the query.
 */
using ApiModels;
using Newtonsoft.Json;
using System.Collections.Generic;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Forms;

namespace SolriDex.Controls
{
    public class SuggestedSearchView : StackLayout
    {
        public delegate void ClickEvent(object source);
        public ClickEvent InputSearchClicked { get; set; }

        /// <summary>
        /// Holds the suggestion's first text, so InputSearchClicked subscribers can read it from
        /// the source row.
        /// </summary>
        public string InputValue { get; set; }

        private Label QueryLabel { get; set; }
        private Image InputIcon { get; set; }

        public enum SuggestType { AutoComplete, Items, Categories, Vendors }

        public SuggestedSearchView(SuggestModelDetail suggest, string query, string type)
        {
            InputValue = suggest.Text1;

            HorizontalOptions = LayoutOptions.FillAndExpand;

            StackLayout mainLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(30, 10, 15, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            QueryLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            QueryLabel.FormattedText = GetHighlightedText(query, suggest);

            // The type string is converted when the label is tapped, not when the row is built.
            QueryLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() => HandleClick(suggest, query, GetPreviewType(type)))
            });

            mainLayout.Children.Add(QueryLabel);

            InputIcon = new Image
            {
                Source = "searchInputArrow.png",
                HeightRequest = 15,
                HorizontalOptions = LayoutOptions.End
            };

            InputIcon.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() => InputSearchClicked?.Invoke(this))
            });

            mainLayout.Children.Add(InputIcon);

            Children.Add(mainLayout);
        }

        /// <summary>
        /// Matching is exact and case-sensitive; any other value, null included, falls back to
        /// AutoComplete.
        /// </summary>
        private SuggestType GetPreviewType(string type)
        {
            switch (type)
            {
                case "ITEMS": return SuggestType.Items;
                case "CATEGORIES": return SuggestType.Categories;
                case "VENDORS": return SuggestType.Vendors;
                default: return SuggestType.AutoComplete;
            }
        }

        /// <summary>
        /// Being async void, any exception thrown here is not reported back to the tap command.
        /// </summary>
        private async void HandleClick(SuggestModelDetail suggest, string query, SuggestType type)
        {
            switch (type)
            {
                case SuggestType.AutoComplete:

                    // Only the autocomplete path records a recent search, and it persists storage
                    // before navigating.
                    StorageHelper.AddRecentSearch(new RecentSearch { Query = suggest.Text1, Executed = System.DateTime.Now });
                    await StorageHelper.PersistStorage();

                    await NavigationHelper.PushAsync(new SearchResultsPage(new SearchItemsParams { Keyword = suggest.Text1, ResultsPerPage = App.AppConfig.SearchResultsPerPage }));
                    break;
                case SuggestType.Items:
                    // Runs the same keyword search as autocomplete, but asks the results page to
                    // open the item detail when exactly one result comes back.
                    await NavigationHelper.PushAsync(new SearchResultsPage(new SearchItemsParams { Keyword = suggest.Text1, ResultsPerPage = App.AppConfig.SearchResultsPerPage }, loadSkuDetailIfOneResult: true));
                    break;
                case SuggestType.Categories:
                case SuggestType.Vendors:
                    // The decoded link must be a JSON array of arrays; only the first inner array
                    // is used, with element 1 as the facet name and element 2 as the value, so
                    // [["x","Brand","Acme"]] gives facet Brand with value Acme, and fewer elements
                    // make the indexing throw.
                    string[][] decodedFacet = JsonConvert.DeserializeObject<string[][]>(SiteHelper.GetDecodedFacetJsonString(suggest.Link));

                    // Keeps the typed query as the keyword and narrows it with the suggested
                    // facet, rather than searching on the suggestion text.
                    SearchItemsParams sParams = new SearchItemsParams
                    {
                        Keyword = query,
                        ResultsPerPage = App.AppConfig.SearchResultsPerPage,
                        SelectedFacets = new List<SelectedFacet>
                        {
                            new SelectedFacet
                            {
                                FacetName = decodedFacet[0][1],
                                FacetValue = new List<string> { decodedFacet[0][2]}
                            }
                        }
                    };

                    // The second argument joins the query and the suggestion text, for example
                    // "drill : Acme".
                    await NavigationHelper.PushAsync(new SearchResultsPage(sParams, query + " : " + suggest.Text1));
                    break;
            }
        }

        private FormattedString GetHighlightedText(string highlightText, SuggestModelDetail suggest)
        {
            FormattedString formatttedString = new FormattedString();

            List<Span> spans = new List<Span>();
            spans.AddRange(GetHighlightedSpans(highlightText, new Span { Text = suggest.Text1, FontSize = 16 }));
            // The second text goes on its own line in smaller gray type, unless it is empty or
            // exactly "CPN".
            if (!suggest.Text2.IsNullOrEmpty() && !suggest.Text2.Equals("CPN"))
            {
                spans.AddRange(GetHighlightedSpans(highlightText, new Span
                {
                    Text = "\n" + suggest.Text2,
                    FontSize = 12,
                    ForegroundColor = StyleHelper.GetDefaultColor("TextGray")
                }));
            }

            foreach (Span span in spans) formatttedString.Spans.Add(span);

            return formatttedString;
        }

        private IEnumerable<Span> GetHighlightedSpans(string highlightText, Span span)
        {
            List<Span> spans = new List<Span>();
            // Both sides are lower-cased so the match ignores case, while the spans keep the
            // original casing; only the first occurrence is highlighted.
            string spanText = span.Text.ToLower();
            string highlightTextLower = highlightText.ToLower();

            if (spanText.Contains(highlightTextLower))
            {
                // For "Power Drill" and the query "dri", startpos is 6, which gives the spans
                // "Power ", a bold "Dri" on a light gray background, and "ll".
                int startpos = spanText.IndexOf(highlightTextLower);

                spans.Add(new Span
                {
                    Text = span.Text.Substring(0, startpos),
                    FontAttributes = span.FontAttributes,
                    FontSize = span.FontSize,
                    ForegroundColor = span.ForegroundColor
                });

                spans.Add(new Span
                {
                    Text = span.Text.Substring(startpos, highlightTextLower.Length),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = span.FontSize,
                    BackgroundColor = StyleHelper.GetDefaultColor("BackgroundLightGray"),
                    ForegroundColor = span.ForegroundColor
                });

                spans.Add(new Span
                {
                    Text = span.Text.Substring(startpos + highlightTextLower.Length),
                    FontAttributes = span.FontAttributes,
                    FontSize = span.FontSize,
                    ForegroundColor = span.ForegroundColor

                });
            }
            else
            {
                // With no match the original span is returned untouched; highlightText must not be
                // null, because it is lower-cased above.
                spans.Add(span);
            }

            return spans;
        }
    }
}
