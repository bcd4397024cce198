/*
 * Builds one horizontal row from three children, each with its own single-tap recognizer. The row
 * stores the query it was created with and can hide itself through HandleQueryFilter when a search
 * box filters the list.
 */
using SolriDex.Models;
using Xamarin.Forms;

namespace SolriDex.Controls
{
    /// <summary>
    /// One recent-search row. Tapping the text raises SearchClicked, the arrow raises
    /// InputSearchClicked and the cross raises RemoveSearchClicked; the handlers do the work.
    /// </summary>
    public class RecentSearchView : StackLayout
    {
        /// <summary>
        /// Each event passes this row as its argument, so a handler can read QueryString or remove
        /// the row itself.
        /// </summary>
        public event SendEventHandler RemoveSearchClicked;
        public event SendEventHandler InputSearchClicked;
        public event SendEventHandler SearchClicked;

        public string QueryString { get; }

        public RecentSearchView(string query)
        {
            // QueryString is get-only and set just here, so a row keeps its query for life;
            // showing a different query takes a new row.
            QueryString = query;

            Orientation = StackOrientation.Horizontal;
            Padding = new Thickness(15, 10);
            HorizontalOptions = LayoutOptions.FillAndExpand;

            var removeIcon = new Image
            {
                Source = "closeIcon2.png",
                HeightRequest = 15,
                VerticalOptions = LayoutOptions.Center
            };
            removeIcon.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() => RemoveSearchClicked?.Invoke(this))
            });

            var queryLabel = new Label
            {
                Text = query,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            queryLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() => SearchClicked?.Invoke(this))
            });

            var inputIcon = new Image
            {
                Source = "searchInputArrow.png",
                HeightRequest = 15,
                HorizontalOptions = LayoutOptions.End
            };
            inputIcon.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() => InputSearchClicked?.Invoke(this))
            });

            // The children are added left to right: the cross, then the label, which fills the
            // width left over, then the arrow at the end.
            Children.Add(removeIcon);
            Children.Add(queryLabel);
            Children.Add(inputIcon);
        }

        /// <summary>
        /// Shows the row when the filter is empty or occurs in the query, ignoring case; hides it
        /// otherwise.
        /// </summary>
        public void HandleQueryFilter(string filter)
        {
            // Both sides are lowered before Contains, so the query "Red Paint" with the filter
            // "paint" stays visible, while "blue" hides it. A null QueryString counts as no match
            // and hides the row unless the filter is empty.
            IsVisible = filter.IsNullOrEmpty() || (QueryString?.ToLower().Contains(filter.ToLower()) ?? false);
        }
    }
}
