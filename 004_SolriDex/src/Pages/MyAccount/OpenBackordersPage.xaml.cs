/*
 * Loads the user's open backorders from the API into a pull-to-refresh list, shows a "none found"
 * panel when there are none, and opens an order status page for a tapped line. Backorders keeps
 * the full result, and each filter pass rebuilds the list's items from it. Typing in the filter
 * box is debounced before it narrows rows by item code or description.
 */
using ApiModels;
using System;
using System.Collections.Generic;
using System.Linq;
using SolriDex.Controls;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages.MyAccount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpenBackordersPage : FirebaseContentPage
    {
        /// <summary>
        /// Holds the unfiltered load result and stays null until the first load finishes, so
        /// filtering before then does nothing.
        /// </summary>
        private IEnumerable<OrdInfoLineViewModel> Backorders { get; set; }

        public OpenBackordersPage() : base()
        {
            Title = "Open Backorders";
            InitializeComponent();

            _Debouncer = new Debouncer(250);

            BackOrderListView = new ListView()
            {
                IsPullToRefreshEnabled = true,
                RefreshCommand = new Command(() => { GetBackOrders(); }),

                HasUnevenRows = true
            };
            BackOrderListView.ItemSelected += BackOrderListView_ItemSelected;
            BackorderListStack.Children.Add(BackOrderListView);

            FilterEntry.TextChanged += FilterEntry_TextChanged;
            // The load is async void, so the constructor returns at once and the loader stays
            // visible until the response arrives.
            GetBackOrders();
        }
        private ListView BackOrderListView { get; set; }

        private async void GetBackOrders()
        {
            var response = await ApiHelper.CurrentAccess.GetBackorders();
            Backorders = response?.OpenBackorders;
            BackOrderListView.ItemsSource = Backorders;
            // Reapplies whatever is already typed, so a refresh keeps the user's search; the null
            // fallback matters because HandleFilter calls ToLower on its argument.
            HandleFilter(FilterEntry.Text ?? string.Empty);

            // Display something different if there are no opens
            if (response != null && response.OpenBackorders.Count > 0)
            {
                BackOrderListView.ItemTemplate = DataTemplateHelper.GetOpenBackOrderTemplate(response);
                NoneFoundStack.IsVisible = false;
            }
            else
            {
                NoneFoundStack.IsVisible = true;
            }

            // Ends the pull-to-refresh spinner whether or not anything was found.
            BackOrderListView.IsRefreshing = false;
            MainLayout.IsVisible = true;
            Loader.IsVisible = false;
        }

        private async void BackOrderListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again; the handler then runs
            // again with a null item, which the type check skips.
            BackOrderListView.SelectedItem = null;
            if (sender is ListView lv)
            {
                if(e.SelectedItem is OrdInfoLineViewModel orderLine)
                {
                    // Navigate to the order page
                    await NavigationHelper.PushAsync(new RequestOrderStatusPage(orderLine));
                }
            }
        }

        #region Filtering Methods

        private Debouncer _Debouncer { get; set; }
        private void FilterEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Filter only after a period of time has passed with no updates to the search string. Otherwise, process will take too long.
            _Debouncer.Run(() =>
            {
                HandleFilter(e.NewTextValue);
            }, true);
        }

        private void HandleFilter(string newTextValue)
        {
            if (Backorders == null)
                return;
            // Lowercasing both sides makes the match case-insensitive, so typing "ab" keeps a line
            // with item code "AB-12".
            var compVal = newTextValue.ToLower();
            var showAll = compVal.IsNullOrEmpty();
            BackOrderListView.ItemsSource = Backorders.Where(
                o =>
                showAll
                ||
                o.ItemCode.ToLower().Contains(compVal)
                ||
                o.Description.ToLower().Contains(compVal)
            );
        }
        #endregion

    }
}
