/*
 * Shows the signed-in account's invoice headers for one month and year chosen in a date-range
 * picker, and opens an invoice's detail page when a row is tapped. The first load runs from Init,
 * which then swaps the loader for the main layout. Later loads come from a picker change or a
 * pull-to-refresh, and both go through the same handler. Every load reads the picker's selected
 * month and year, fetches headers from the API and binds them to the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ApiModels;
using SolriDex.Models;
using SolriDex.Helpers;

namespace SolriDex.Pages.MyAccount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvoicesPage : Controls.FirebaseContentPage
    {

        private Controls.Interface.CustomPicker<DatePickerItem> InvoiceDateRangePicker { get; set; }

        private ListView InvoiceListView { get; set; }

        public InvoicesPage()
        {
            Title = "Invoices";

            InvoiceDateRangePicker = new Controls.Interface.CustomPicker<DatePickerItem>
            {
                Items = MyAccountHelper.BuildDateList(),
                DisplayPropertyName = "Display",
            };
            // The handler is subscribed after this line, so this first selection does not start a
            // fetch; Init does the first load instead.
            InvoiceDateRangePicker.SelectedIndex = 0;
            InvoiceDateRangePicker.SelectedIndexChanged += DatePicker_SelectedIndexChanged;

            InitializeComponent();

            // Built after InitializeComponent because the row template takes its column layout
            // from InvoiceGrid, which exists only once the XAML is loaded.
            InvoiceListView = new ListView
            {
                ItemTemplate = DataTemplateHelper.GetMyAccountInvoiceTemplate(InvoiceGrid.ColumnDefinitions),
                IsPullToRefreshEnabled = true,
                RefreshCommand = new Command(() => DatePicker_SelectedIndexChanged(this, InvoiceDateRangePicker.SelectedItem)),
            };
            InvoiceListView.ItemSelected += InvoiceListView_ItemSelected;

            InvoiceGridContainer.Children.Add(InvoiceListView);
            DatePickerContainer.Content = InvoiceDateRangePicker;

            Init();
        }

        private async void Init()
        {
            FillInvoices(await GetInvoices());

            MainLayout.IsVisible = true;
            Loader.IsVisible = false;
        }

        private async void DatePicker_SelectedIndexChanged(object source, DatePickerItem selectedItem)
        {
            // The picker stays disabled while the fetch is awaited, so the user cannot start
            // another load with a new month until this one has filled the list.
            InvoiceDateRangePicker.IsEnabled = false;

            FillInvoices(await GetInvoices());

            // Ends the pull-to-refresh spinner; this has no visible effect when the load came from
            // the picker.
            InvoiceListView.IsRefreshing = false;

            InvoiceDateRangePicker.IsEnabled = true;
        }

        private void FillInvoices(IEnumerable<InvoiceHeaderModel> invoices)
        {

            InvoiceListView.ItemsSource = invoices;
          
            // A null result and an empty list both show the no-invoices message.
            if (invoices == null || invoices.Count() <= 0)
                NoInvoicesFound.IsVisible = true;
            else
                NoInvoicesFound.IsVisible = false;
        }

        private async void InvoiceListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (sender is ListView listview)
            {
                if (e.SelectedItem is InvoiceHeaderModel invoice)
                {
                    // Clearing the selection lets the same row be tapped again; it also raises
                    // ItemSelected with null, which the type check above skips.
                    listview.SelectedItem = null;

                    await NavigationHelper.PushAsync(new InvoiceDetailPage(invoice.InvoiceNumber));
                }

            }
        }

        private async Task<IEnumerable<InvoiceHeaderModel>> GetInvoices()
        {

            var mm = InvoiceDateRangePicker.SelectedItem.MonthNum;
            var yyyy = InvoiceDateRangePicker.SelectedItem.YearNum;


            var invoices = await ApiHelper.CurrentAccess.GetInvoiceHeaders(mm, yyyy);

            return invoices;

        }


    }
}
