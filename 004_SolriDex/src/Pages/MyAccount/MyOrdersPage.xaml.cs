using ApiModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Pages.Checkout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages.MyAccount
{
    /// <summary>
    /// The user's own web orders (carts) for one month, picked from the last twelve. A row shows
    /// the cart number until the order has an ERP number, and opens the cart record.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyOrdersPage : FirebaseContentPage
    {
        #region Controls

        private CustomPicker<DatePickerItem> OrderDatePicker { get; set; }

        private ListView OrderListView { get; set; }

        #endregion

        public MyOrdersPage()
        {
            Title = "My Orders";
            OrderDatePicker = new CustomPicker<DatePickerItem>() { Items = MyAccountHelper.BuildDateList(), DisplayPropertyName = nameof(DatePickerItem.Display) };
            // Set before the handler is attached, so the first selection does not start a second
            // load next to Init.
            OrderDatePicker.SelectedIndex = 0;
            OrderDatePicker.SelectedIndexChanged += DatePicker_SelectedIndexChanged;

            InitializeComponent();

            // Rows are OrderCartSummaryContainer, so the date and PO number are read through
            // Summary and the number column uses the container's OrderNumber.
            var orderTemplate = DataTemplateHelper.GetMyAccountSimpleItemTemplate(OrderGrid.ColumnDefinitions,
                DataTemplateHelper.BuildBindingPath(nameof(OrderCartSummaryContainer.Summary), nameof(OrderCartSummary.CartDate)),
                nameof(OrderCartSummaryContainer.OrderNumber),
                DataTemplateHelper.BuildBindingPath(nameof(OrderCartSummaryContainer.Summary), nameof(OrderCartSummary.PONumber)));

            OrderListView = new ListView
            {
                ItemTemplate = orderTemplate,
                IsPullToRefreshEnabled = true,
                RefreshCommand = new Command(() =>
                {
                    // Pull-to-refresh reloads the selected month and clears IsRefreshing when done.
                    DatePicker_SelectedIndexChanged(this, OrderDatePicker.SelectedItem);
                })
            };
            OrderListView.ItemSelected += OrderListView_ItemSelected;
            OrderGridContainer.Children.Add(OrderListView);

            DatePickerContainer.Content = OrderDatePicker;

            Init();
        }

        #region Event Handlers

        private async void Init()
        {
            var orders = await GetOrders();
            FillOrders(orders);

            MainLayout.IsVisible = true;
            Loader.IsVisible = false;
        }

        private async void DatePicker_SelectedIndexChanged(object source, DatePickerItem selectedItem)
        {
            // Disabled while loading, so the month cannot change before its orders are shown.
            OrderDatePicker.IsEnabled = false;
            var orders = await GetOrders();

            FillOrders(orders);
            OrderListView.IsRefreshing = false;
            OrderDatePicker.IsEnabled = true;
        }

        private async void OrderListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (sender is ListView listView && e.SelectedItem is OrderCartSummaryContainer order)
            {
                // Clearing the selection lets the same order be tapped again; the null selection
                // this raises fails the type check above.
                listView.SelectedItem = null;
                await NavigationHelper.PushAsync(new CartDetailPage(order.Summary.CartNumber));
            }
        }

        #endregion

        #region Data

        private void FillOrders(IEnumerable<OrderCartSummary> orders)
        {
            OrderListView.ItemsSource = orders?.Select(o => new OrderCartSummaryContainer(o)).ToList();

            // A failed load (null) shows the same notice as an empty month.
            NoOrdersFound.IsVisible = orders == null || orders.Count() == 0;
        }

        private async Task<IEnumerable<OrderCartSummary>> GetOrders()
        {
            return await ApiHelper.CurrentAccess.GetMyOrderHeaders(OrderDatePicker.SelectedItem.MonthNum, OrderDatePicker.SelectedItem.YearNum);
        }

        #endregion
    }
}
