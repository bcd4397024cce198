/*
 * Shows the account's quote headers for a month and year picked from a date list, and opens a
 * quote's detail page when one is tapped. The constructor builds the picker and list, then starts
 * the first load. Date changes and pull-to-refresh both reload through the same handler, which
 * fetches with the picker's current month and year.
 */
using ApiModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages.MyAccount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuotesPage : FirebaseContentPage
    {
        private CustomPicker<DatePickerItem> QuoteDatePicker { get; set; }

        private ListView QuoteListView { get; set; }

        public QuotesPage()
        {
            Title = "Company Quotes";
            QuoteDatePicker = new CustomPicker<DatePickerItem>() { Items = MyAccountHelper.BuildDateList(), DisplayPropertyName = nameof(DatePickerItem.Display) };
            // Index 0 is set before the handler is attached, so this first selection does not
            // start a load; Init performs that one.
            QuoteDatePicker.SelectedIndex = 0;
            QuoteDatePicker.SelectedIndexChanged += DatePicker_SelectedIndexChanged;

            InitializeComponent();

            var quoteTemplate = DataTemplateHelper.GetMyAccountSimpleItemTemplate(QuoteGrid.ColumnDefinitions,
                "OrderDate", "OrderNo", "PONumber");

            QuoteListView = new ListView
            {
                ItemTemplate = quoteTemplate,
                IsPullToRefreshEnabled = true,
                RefreshCommand = new Command(() =>
                {
                    // Refresh reuses the date-change path, which also ends the refresh spinner by
                    // clearing IsRefreshing.
                    DatePicker_SelectedIndexChanged(this, QuoteDatePicker.SelectedItem);
                })
            };
            QuoteListView.ItemSelected += QuoteListView_ItemSelected;
            QuoteGridContainer.Children.Add(QuoteListView);

            DatePickerContainer.Content = QuoteDatePicker;

            Init();
        }

        /// <summary>
        /// Runs without being awaited from the constructor; the loader stays up until the first
        /// fetch has filled the list.
        /// </summary>
        private async void Init()
        {
            var quotes = await GetQuotes();
            FillQuotes(quotes);

            MainLayout.IsVisible = true;
            Loader.IsVisible = false;
        }

        private async void DatePicker_SelectedIndexChanged(object source, DatePickerItem selectedItem)
        {
            // The picker is disabled until the fetch returns, so a new selection cannot start an
            // overlapping load.
            QuoteDatePicker.IsEnabled = false;
            var quotes = await GetQuotes();

            FillQuotes(quotes);
            QuoteListView.IsRefreshing = false;
            QuoteDatePicker.IsEnabled = true;
        }

        private void FillQuotes(IEnumerable<OrderInfo> quotes)
        {
            QuoteListView.ItemsSource = quotes;

            // A null or empty result still replaces the list, and the empty-state label is shown
            // instead.
            if (quotes != null && quotes.Count() > 0)
            {
                NoQuotesFound.IsVisible = false;
            }
            else
            {
                NoQuotesFound.IsVisible = true;
            }
        }

        private async void QuoteListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var senderListView = sender as ListView;
            if (senderListView == null)
            {
                return;
            }

            var selectedItem = e.SelectedItem as OrderInfo;
            if (selectedItem == null)
            {
                return;
            }

            // Clearing the selection lets the same quote be tapped again; the resulting null-item
            // event stops at the check above.
            senderListView.SelectedItem = null;
            await NavigationHelper.PushAsync(new QuoteDetailPage(selectedItem.OrderNo));
        }

        private async Task<IEnumerable<OrderInfo>> GetQuotes()
        {
            return await ApiHelper.CurrentAccess.GetQuoteHeaders(QuoteDatePicker.SelectedItem.MonthNum, QuoteDatePicker.SelectedItem.YearNum);
        }
    }
}
