/*
 * Lets a salesrep choose which customer account to operate under, or return to their own default
 * one. The constructor builds the list view in code, adds it to the layout and starts Init, which
 * loads the user and salesrep model, fills the list and reveals the main layout. Tapping a row or
 * the return button leads to HandleSalesRepSelect, which sends SalesRepId and the chosen customer
 * id to the API and pops the page on success. SalesRepId and DefaultCustomerCode are only set by
 * Init, so a selection made before Init finishes sends a null SalesRepId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ApiModels;
using SolriDex.Controls;
using SolriDex.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages.MyAccount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesrepSelectionPage : FirebaseContentPage
    {
        /// <summary>
        /// Filled from the model in Init and sent with every selection request.
        /// </summary>
        private string SalesRepId { get; set; }
        private string DefaultCustomerCode { get; set; }

        private ListView SalesRepsListView { get; set; }

        public SalesrepSelectionPage()
        {
            Title = "Salesrep Customer List";

            InitializeComponent();
            ReturnToDefaultButton.Clicked += ReturnToDefaultButton_Clicked;

            // The row template is given CustomerGrid's column definitions to lay out each row.
            SalesRepsListView = new ListView()
            {
                ItemTemplate = DataTemplateHelper.GetMyAccountSalesRepTemplate(CustomerGrid.ColumnDefinitions),
                IsPullToRefreshEnabled = true,
                RefreshCommand = new Command(() => UpdateSalesReps())
            };

            SalesRepsListView.ItemSelected += SalesRepsListView_ItemSelected;
            CustomerGridContainer.Children.Add(SalesRepsListView);

            // Init is async void, so the constructor returns before data arrives and the loader
            // stays visible until Init finishes.
            Init();
        }

        private async void UpdateSalesReps()
        {
            var model = await GetSalesRepModel();
            if (model != null)
            {
                FillSalesreps(model.SalesRepCustomerInfo);
            }
            SalesRepsListView.IsRefreshing = false;
        }

        private async void Init()
        {
            SimpleUser user = await AccountHelper.GetUser();
            SalesRepModel model = await GetSalesRepModel();

            if (user != null && model != null)
            {
                // The return button starts disabled and is enabled only while the user operates
                // under a non-default customer code.
                if (user.CustomerCode != user.DefaultCustomerCode)
                {
                    ReturnToDefaultButton.IsEnabled = true;
                }

                DefaultCustomerCode = user.DefaultCustomerCode;

                SalesRepId = model.SalesRepId;
                SalesRepIdLabel.Text = SalesRepId;

                FillSalesreps(model.SalesRepCustomerInfo);

                Loader.IsVisible = false;
                MainLayout.IsVisible = true;
            }
            else
            {
                // A missing user or model shows an alert and leaves the page.
                await PopupHelper.Alert("Failed to retrieve Salesrep info.", "", "Close");
                await NavigationHelper.PopAsync();
            }
        }

        private async Task<SalesRepModel> GetSalesRepModel()
        {
            SalesRepModel model = await ApiHelper.CurrentAccess.GetSalesreps();
            return model;
        }

        private void FillSalesreps(IEnumerable<SalesRepCustomerInfo> customers)
        {
            SalesRepsListView.ItemsSource = customers;

            // ItemsSource is assigned even for null or empty input, clearing old rows, and the
            // empty-state label is then shown.
            if (customers != null && customers.Count() > 0)
            {
                NoCustomersFound.IsVisible = false;
            }
            else
            {
                NoCustomersFound.IsVisible = true;
            }
        }

        private void SalesRepsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ListView listView = sender as ListView;
            if (listView != null)
            {
                SalesRepCustomerInfo item = e.SelectedItem as SalesRepCustomerInfo;
                if (item != null)
                {
                    // Clearing the selection lets the same row be tapped again; the resulting
                    // null-item event is ignored by the check above.
                    listView.SelectedItem = null;
                    HandleSalesRepSelect(item.CustomerID, item.Name);
                }
            }
        }

        private void ReturnToDefaultButton_Clicked(object sender, EventArgs e)
        {
            // The id "-1" asks for the default customer, and the name parameter falls back to
            // "Default".
            HandleSalesRepSelect("-1");
        }

        private async void HandleSalesRepSelect(string customerId, string name = "Default")
        {
            PopupHelper.ShowLoader("Loading...");
            var response = await ApiHelper.CurrentAccess.SelectSalesRep(SalesRepId, customerId);
            await PopupHelper.HideLoader();


            if (response.IsSuccess)
            {
                // For "-1" the toast shows DefaultCustomerCode instead of the id, e.g. "(C100)
                // Default".
                MessageHelper.ShortToast($"You are now operating under customer ({(customerId == "-1" ? DefaultCustomerCode : customerId)}) {name}");
                await NavigationHelper.PopAsync();
            }
            else
            {
                MessageHelper.ShortToast("Failed to select customer");
                // After a failure the user is re-read, and the button is disabled if they are
                // already on their default code.
                var user = await AccountHelper.GetUser();
                if (user != null && user.CustomerCode == user.DefaultCustomerCode)
                {
                    ReturnToDefaultButton.IsEnabled = false;
                }
            }
        }
    }
}
