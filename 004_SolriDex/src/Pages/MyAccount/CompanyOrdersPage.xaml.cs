using ApiModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages.MyAccount
{
    /// <summary>
    /// The company's orders for one month, picked from the last twelve; a row opens the order.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanyOrdersPage : FirebaseContentPage
    {
        #region Controls

        private CustomPicker<DatePickerItem> OrderDatePicker { get; set; }

        private ListView OrderListView { get; set; }

        #endregion

        public CompanyOrdersPage()
        {
            Title = "Company Orders";
            OrderDatePicker = new CustomPicker<DatePickerItem>() { Items = MyAccountHelper.BuildDateList(), DisplayPropertyName = nameof(DatePickerItem.Display) };
            // Set before the handler is attached, so the first selection does not start a second
            // load next to Init.
            OrderDatePicker.SelectedIndex = 0;
            OrderDatePicker.SelectedIndexChanged += DatePicker_SelectedIndexChanged;

            InitializeComponent();

            // The rows take the header grid's columns, so they line up under Date, Order # and
            // PO #.
            var orderTemplate = DataTemplateHelper.GetMyAccountSimpleItemTemplate(OrderGrid.ColumnDefinitions,
                nameof(OrderInfo.OrderDate), nameof(OrderInfo.OrderNo), nameof(OrderInfo.PONumber));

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
            if (sender is ListView listView && e.SelectedItem is OrderInfo order)
            {
                // Clearing the selection lets the same order be tapped again; the null selection
                // this raises fails the type check above.
                listView.SelectedItem = null;
                await NavigationHelper.PushAsync(new OrderDetailPage(order.OrderNo));
            }
        }

        #endregion

        #region Data

        private void FillOrders(IEnumerable<OrderInfo> orders)
        {
            OrderListView.ItemsSource = orders;

            // A failed load (null) shows the same notice as an empty month.
            NoOrdersFound.IsVisible = orders == null || orders.Count() == 0;
        }

        private async Task<IEnumerable<OrderInfo>> GetOrders()
        {
            return await ApiHelper.CurrentAccess.GetCompanyOrderHeaders(OrderDatePicker.SelectedItem.MonthNum, OrderDatePicker.SelectedItem.YearNum);
        }

        #endregion
    }
}
