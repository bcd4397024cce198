/*
 * Builds the account screen: on each arrival it checks login, fetches account info, and uses that
 * info's roles to build a tappable menu of account sections, along with an order tracker and an
 * optional customer-code picker. OnNavigatedTo decides whether to load data through
 * HandleMyAccountInfo, send the user to LoginPage, or leave the page. HandleMyAccountInfo stores
 * the result in Info, which FillMyAccountNav then reads to choose rows. Each row's title is the
 * key UserNavList_ItemSelected switches on to push the matching page. Choosing another customer
 * code posts it to the API, saves it locally and reloads the header and menu.
 */
using ApiModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Pages.Products;
using SolriDex.Pages.WishLists;
using SolriDex.Views.MyAccount;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages.MyAccount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyAccountHomePage : FirebaseContentPage, IPageNavigation
    {
        /// <summary>
        /// Set while a TrackOrder lookup is awaiting the API, so a second Enter or button press
        /// during it is ignored.
        /// </summary>
        private bool IsTracking { get; set; }
        /// <summary>
        /// Created on the first load whose account allows multiple codes; later loads reuse it and
        /// only show or hide its container.
        /// </summary>
        private CustomPicker<CustCodeOption> CustCodePicker { get; set; }
        /// <summary>
        /// Last result of GetMyAccountInfo; FillMyAccountNav reads its Roles, so it must run only
        /// after this is non-null.
        /// </summary>
        private MyAccountInfo Info { get; set; }

        public MyAccountHomePage()
        {
            ToolbarHelper.Initialize(this, Device.RuntimePlatform != Device.iOS);

            Icon = (FileImageSource)"ic_person.png";
            Title = "My Account";

            InitializeComponent();

            // Handlers are attached after InitializeComponent because the XAML-named controls
            // exist only once it has run; pressing Enter in the entry and tapping the button both
            // feed the same TrackOrder call.
            OrderTrackEntry.Completed += OrderTrackEntry_Completed;
            OrderTrackButton.Clicked += OrderTrackButton_Clicked;
        }

        private void FillMyAccountNav()
        {
            // Cleared first because this runs on every reload, including after an account switch,
            // and the rows would otherwise be appended again.
            UserNavItems.Children.Clear();

            var welcomeGroup = new ItemListNavGroup()
            {
                Title = "Welcome"
            };
            welcomeGroup.Add(new MainMenuItem() { Icon = "menuAccount.png", Title = NavigationNames.MyProfile });
            welcomeGroup.Add(new MainMenuItem() { Icon = "menuLogout.png", Title = NavigationNames.LogOut });

            // Role-gated rows and always-present rows are collected unsorted here, then sorted
            // into the "My Account" group below.
            var ordersG = new System.Collections.Generic.List<MainMenuItem>();

            // Each section is gated by Info.Roles.Contain, which is given the section's own role
            // plus the admin roles; as written, the sales-rep row below passes SuperAdmin but not
            // Admin, and also needs the site setting.
            if (Info.Roles.Contain(RoleNames.AcctStatement, RoleNames.SuperAdmin, RoleNames.Admin))
            {
                ordersG.Add(new MainMenuItem() { Icon = "menuStatement.png", Title = NavigationNames.CurrentStatement });
            }

            if (Info.Roles.Contain(RoleNames.AcctInvoices, RoleNames.SuperAdmin, RoleNames.Admin))
            {
                ordersG.Add(new MainMenuItem() { Icon = "menuShip.png", Title = NavigationNames.InvAndShip });
            }

            if (Info.Roles.Contain(RoleNames.AcctRecentOrders, RoleNames.SuperAdmin, RoleNames.Admin))
            {
                ordersG.Add(new MainMenuItem() { Icon = "menuCompany.png", Title = NavigationNames.CompanyOrders });
                ordersG.Add(new MainMenuItem() { Icon = "menuOrders.png", Title = NavigationNames.MyOrders });
                ordersG.Add(new MainMenuItem() { Icon = "menuQuote.png", Title = NavigationNames.Quotes });
            }

            if (Info.Roles.Contain(RoleNames.AcctBackorders, RoleNames.SuperAdmin, RoleNames.Admin))
            {
                ordersG.Add(new MainMenuItem() { Icon = "menuBackorder.png", Title = NavigationNames.OpenBackorders });
            }

            if (StorageHelper.GetSiteSettings().EnableSalesRepAccounts && Info.Roles.Contain(RoleNames.AcctInvoices, RoleNames.SuperAdmin))
            {
                ordersG.Add(new MainMenuItem() { Icon = "menuSalesrep.png", Title = NavigationNames.SalesrepAccounts });
            }

            // These four rows are added for every account regardless of roles.
            ordersG.Add(new MainMenuItem() { Icon = "menuFrequent.png", Title = NavigationNames.FrequentPurchases });
            ordersG.Add(new MainMenuItem() { Icon = "menuFav.png", Title = NavigationNames.Favorites });
            ordersG.Add(new MainMenuItem() { Icon = "menuWishlist.png", Title = NavigationNames.WishLists });
            ordersG.Add(new MainMenuItem() { Icon = "menuTemplate.png", Title = NavigationNames.OrderTemplates });
            
            var myAccountG = new ItemListNavGroup()
            {
                Title = "My Account"
            };

            // Sorting by title sets the display order; a full admin list reads Company Orders,
            // Current Statement, Favorites, Frequent Purchases, Invoices & Shipments, My Orders,
            // Open Backorders, Order Templates, Quotes, Salesrep Accounts, Wish Lists. The Welcome
            // group keeps its insertion order, My Profile then Log Out.
            foreach (var item in ordersG.OrderBy(m => m.Title))
            {
                myAccountG.Add(item);
            }

            var groups = new List<ItemListNavGroup>() { welcomeGroup, myAccountG };

            var titleStyle = StyleHelper.GetStyle(Styles.MyAccountTitle);
            var gridStyle = StyleHelper.GetStyle(Styles.MyAccountGrid);

            // Each group renders as a styled heading label, then one grid row and one separator
            // per item, all appended flat into UserNavItems.
            foreach (var group in groups)
            {
                UserNavItems.Children.Add(new StackLayout()
                {
                    Style = titleStyle,
                    Children =
                    {
                        new Label() { FontAttributes = FontAttributes.Bold, FontSize = 16, TextColor=StyleHelper.GetDefaultColor("White"), VerticalOptions=LayoutOptions.Center, HorizontalOptions=LayoutOptions.Center, Text = group.Title }
                    }
                });

                // The columns are a fixed 40 for the icon, the remaining width for the title, and
                // a fixed 25 for the chevron.
                var colDefs = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = new GridLength(40) },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = new GridLength(25) }
                    };

                foreach (MainMenuItem item in group)
                {
                    var grid = new Grid()
                    {
                        Style = gridStyle,
                        ColumnDefinitions = colDefs
                    };

                    // The tap passes the row title, which UserNavList_ItemSelected matches against
                    // NavigationNames; foreach gives each lambda its own item, so every row sends
                    // its own title.
                    grid.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        NumberOfTapsRequired = 1,
                        Command = new Command(() => { UserNavList_ItemSelected(grid, item.Title); })
                    });

                    grid.Children.Add(new Image() { Source = (FileImageSource)item.Icon, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, WidthRequest = 30 }, 0, 0);
                    grid.Children.Add(new Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, Text = item.Title }, 1, 0);
                    // Rotating the down-angle image by -90 degrees makes it point right, as a
                    // chevron.
                    grid.Children.Add(new Image() { Source = "angleDown.png", HorizontalOptions = LayoutOptions.End, WidthRequest = 15, Rotation = -90 }, 2, 0);

                    UserNavItems.Children.Add(grid);
                    UserNavItems.Children.Add(new HorizontalRow());

                }
            };
        }

        private async void HandleMyAccountInfo()
        {
            // Pins the header to its current rendered height so swapping the loader for the info
            // panel does not resize it; setting -1 at the end returns it to automatic sizing.
            UserHeaderStack.HeightRequest = UserHeaderStack.Height;

            UserLoader.IsVisible = true;
            UserInfo.IsVisible = false;
            Info = await ApiHelper.CurrentAccess.GetMyAccountInfo();

            // On a null result the menu, labels and picker keep whatever the previous load showed,
            // but the loader is still hidden below.
            if (Info != null)
            {
                FillMyAccountNav();

                UserCustLabel.Text = string.Format("{0} ({1})", Info.User.Email, Info.User.CustomerCode);
                CompanyNameLabel.Text = Info.BillToName;

                if (Info.AllowMultipleCodes)
                {
                    if (CustCodePicker == null)
                    {
                        // Materialized to search for the entry whose Code equals the user's
                        // current code; with no match, SelectedItem is null.
                        var codes = Info.MultipleCustCodes.ToList();

                        CustCodePicker = new CustomPicker<CustCodeOption>
                        {
                            Items = Info.MultipleCustCodes,
                            Placeholder = "Select an Account",
                            DisplayPropertyName = "Display",
                            SelectedItem = codes.FirstOrDefault(c => c.Code == Info.User.CustomerCode)
                        };

                        CustCodePicker.SelectedIndexChanged += CustCodePicker_SelectedIndexChanged;

                        CustCodeSelectorContainer.Children.Add(CustCodePicker);
                    }

                    CustCodeSelectorContainer.IsVisible = true;
                }
                else
                {
                    CustCodeSelectorContainer.IsVisible = false;
                }
            }

            UserLoader.IsVisible = false;
            UserInfo.IsVisible = true;
            UserHeaderStack.HeightRequest = -1;
        }

        /// <summary>
        /// Runs when the user picks another code. The loader covers the API call, and only on
        /// success is the code stored locally, persisted, and the page reloaded so the menu rows
        /// reflect the new account's roles.
        /// </summary>
        private async void CustCodePicker_SelectedIndexChanged(object source, CustCodeOption selectedItem)
        {
            PopupHelper.ShowLoader("Loading...");
            var response = await ApiHelper.CurrentAccess.SetCustomerCode(selectedItem.Code);
            await PopupHelper.HideLoader();

            if (response.IsSuccess)
            {
                MessageHelper.ShortToast($"Updated Account to '{selectedItem.Display}'");
                StorageHelper.SetCustomerCode(selectedItem.Code);
                await StorageHelper.PersistStorage();

                // Not awaited; it is async void and shows its own loader, so this handler returns
                // while the reload is still in flight.
                HandleMyAccountInfo();
            }
            else
            {
                MessageHelper.ShortToast("Failed to update account");
            }
        }

        private void OrderTrackButton_Clicked(object sender, EventArgs e)
        {
            TrackOrder(OrderTrackEntry.Text);
        }

        private void OrderTrackEntry_Completed(object sender, EventArgs e)
        {
            TrackOrder(OrderTrackEntry.Text);
        }

        /// <summary>
        /// Empty text and overlapping lookups are dropped. The result count picks the outcome: 0
        /// shows an alert, 1 opens the invoice when the match has an InvNumber and the order
        /// otherwise, and 2 or more open a popup list. A null result shows nothing.
        /// </summary>
        private async void TrackOrder(string orderIdentifier)
        {
            if (!orderIdentifier.IsNullOrEmpty() && !IsTracking)
            {
                // Set before the first await so that a repeat call arriving during the request
                // sees it and returns; it is cleared after any result handling, including
                // navigation.
                IsTracking = true;

                PopupHelper.ShowLoader("Loading...");
                var results = await ApiHelper.CurrentAccess.TrackOrder(orderIdentifier);
                await PopupHelper.HideLoader();

                if (results != null)
                {
                    switch (results.Count())
                    {
                        case 0:
                            await PopupHelper.Alert($"No orders found for: '{orderIdentifier}'");
                            break;

                        case 1:
                            // Example: a single match with InvNumber "1234" opens
                            // InvoiceDetailPage for 1234; if InvNumber is empty, it falls through
                            // to OrderDetailPage by OrderNumber.
                            if (!results.First().InvNumber.IsNullOrEmpty())
                            {
                                await NavigationHelper.PushAsync(new InvoiceDetailPage(results.First().InvNumber));
                                break;
                            }
                            await NavigationHelper.PushAsync(new OrderDetailPage(results.First().OrderNumber));
                            break;

                        default:
                            var orderView = new OrderTrackerPopupView(results);
                            var orderAlert = orderView.GetAlertDialog();
                            // The view is handed the dialog built from it before the popup is
                            // shown.
                            orderView.Popup = orderAlert;

                            await PopupHelper.AddPopup(orderAlert);
                            break;
                    }
                }

                IsTracking = false;
            }
        }

        /// <summary>
        /// The sender is unused and dispatch is by title string, so a row whose title has no case
        /// here does nothing when tapped.
        /// </summary>
        private async void UserNavList_ItemSelected(object sender, string title)
        {
            switch (title)
            {
                case NavigationNames.MyProfile:
                    await NavigationHelper.PushAsync(new MyProfilePage());
                    break;

                case NavigationNames.LogOut:
                    HandleLogout();
                    break;

                case NavigationNames.CurrentStatement:
                    await NavigationHelper.PushAsync(new CurrentStatementPage());
                    break;

                case NavigationNames.MyOrders:
                    await NavigationHelper.PushAsync(new MyOrdersPage());
                    break;

                case NavigationNames.CompanyOrders:
                    await NavigationHelper.PushAsync(new CompanyOrdersPage());
                    break;

                case NavigationNames.OpenBackorders:
                    await NavigationHelper.PushAsync(new OpenBackordersPage());
                    break;

                case NavigationNames.Favorites:
                    await NavigationHelper.PushAsync(new FavoritesOverviewPage());
                    break;

                case NavigationNames.Quotes:
                    await NavigationHelper.PushAsync(new QuotesPage());
                    break;

                case NavigationNames.InvAndShip:
                    await NavigationHelper.PushAsync(new InvoicesPage());
                    break;

                case NavigationNames.SalesrepAccounts:
                    await NavigationHelper.PushAsync(new SalesrepSelectionPage());
                    break;

                case NavigationNames.OrderTemplates:
                    await NavigationHelper.PushAsync(new OrderTemplatesOverviewPage());
                    break;

                case NavigationNames.FrequentPurchases:
                    await NavigationHelper.PushAsync(new FrequentPurchasesPage());
                    break;

                case NavigationNames.WishLists:
                    await NavigationHelper.PushAsync(new WishListsPage(false));
                    break;
            }
        }

        /// <summary>
        /// Logs out first, then returns to the home screen: on iOS by switching the main tab to
        /// HomePage, elsewhere by popping to the navigation root. Any exception from that
        /// navigation is swallowed, so the logout stands even if the move fails.
        /// </summary>
        private async void HandleLogout()
        {
            AccountHelper.Logout(false, true);

            try
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var mainT = NavigationHelper.GetMainTabbedPage();
                    mainT?.SetTab(typeof(HomePage));
                }
                else
                {
                    await NavigationHelper.PopToRootAsync();
                }
            }
            catch { }
        }

        /// <summary>
        /// Decides on each arrival whether to load account data, ask for login, or leave. The cart
        /// count is refreshed after the switch in every mode, including modes that have no case.
        /// </summary>
        public async override void OnNavigatedTo(Controls.NavigationEventArgs args)
        {
            base.OnNavigatedTo(args);

            switch (args.NavigationMode)
            {
                case NavigationMode.New:

                    // A New navigation involving LoginPage relies on the stored logged-in flag. If
                    // logged in, data is loaded; if not, the page is left, on iOS by selecting the
                    // home tab and elsewhere by popping.
                    if (args.Page.GetType() == typeof(LoginPage))
                    {
                        if (StorageHelper.GetIsLoggedIn())
                        {
                            HandleMyAccountInfo();
                        }
                        else
                        {
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                NavigationHelper.GetMainTabbedPage().SetTab(typeof(HomePage));
                            }
                            else
                            {
                                await NavigationHelper.PopAsync();
                            }
                        }
                    }
                    else
                    {
                        // Opened from anywhere else (menu, tab, link): load as when navigated forward.
                        goto case NavigationMode.Forward;
                    }
                    break;

                case NavigationMode.Forward:
                case NavigationMode.Back:
                    // Forward and Back ask AccountHelper instead of the stored flag. When logged
                    // out, a LoginPage is pushed unless one is already on top of the stack, which
                    // keeps login pages from piling up on each return.
                    if (await AccountHelper.IsLoggedIn())
                    {
                        HandleMyAccountInfo();
                    }
                    else if (Navigation.NavigationStack.Last().GetType() != typeof(LoginPage))
                    {
                        await NavigationHelper.PushAsync(new LoginPage(null));
                    }
                    break;
            }

            NavigationHelper.UpdateCartItemCount();
        }

        /// <summary>
        /// Menu items plus the heading text that FillMyAccountNav draws above them.
        /// </summary>
        public class ItemListNavGroup : ObservableCollection<MainMenuItem>
        {
            public string Title { get; set; }
        }

        /// <summary>
        /// Role names compared against Info.Roles in FillMyAccountNav.
        /// </summary>
        private class RoleNames
        {
            public const string SuperAdmin = "SuperAdmin";
            public const string Admin = "Admin";
            public const string AcctStatement = "AcctStatement";
            public const string AcctInvoices = "AcctInvoices";
            public const string AcctRecentOrders = "AcctRecentOrders";
            public const string AcctBackorders = "AcctBackorders";

            public const string AdminSalesman = "AcctInvoices";
        }

        /// <summary>
        /// Each value is both the row text shown to the user and the key the tap switch dispatches
        /// on, so values must stay distinct. Changing one renames the row and its case together,
        /// and can reorder the sorted My Account group.
        /// </summary>
        private class NavigationNames
        {
            public const string MyProfile = "My Profile";
            public const string LogOut = "Log Out";
            public const string CurrentStatement = "Current Statement";
            public const string MyOrders = "My Orders";
            public const string CompanyOrders = "Company Orders";
            public const string OpenBackorders = "Open Backorders";
            public const string Favorites = "Favorites";
            public const string Quotes = "Quotes";
            public const string InvAndShip = "Invoices & Shipments";
            public const string SalesrepAccounts = "Salesrep Accounts";
            public const string OrderTemplates = "Order Templates";
            public const string FrequentPurchases = "Frequent Purchases";
            public const string WishLists = "Wish Lists";
        }
    }
}
