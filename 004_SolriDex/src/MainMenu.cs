using System.Collections.ObjectModel;
using System.Linq;
using ApiModels;
using Xamarin.Forms;
using SolriDex.Controls;
using SolriDex.Helpers;
using SolriDex.Pages;
using SolriDex.Pages.Chat;
using SolriDex.Pages.Checkout;
using SolriDex.Pages.MyAccount;
using SolriDex.Pages.Products;
using SolriDex.Pages.WishLists;
using Xamarin.Essentials;
using SolriDex.Models;

namespace SolriDex
{
    /// <summary>
    /// Root page on Android: a flyout holding the main menu, with a navigation page as Detail. Menu
    /// items push into the Detail, where MainTabs switches tabs instead.
    /// </summary>
    public class MainMenu : FlyoutPage, IHaveListeners
    {
        private Page HomePage { get; }

        public ObservableCollection<MenuGroup> MainMenuItems { get; set; }

        ListView MenuListView { get; set; }

        public MainMenu()
        {
            bool isConnected = Connectivity.NetworkAccess == NetworkAccess.Internet;

            // Read once, as MainTabs does: the Detail root stays the same for the life of this
            // page; a connectivity change rebuilds the whole root instead.
            HomePage = isConnected ? new HomePage() : new OfflineHomePage() as Page;

            // A flyout page must have a title, or FlyoutPage throws when it is set.
            Flyout = new ContentPage
            {
                Title = "Menu",
                Icon = (FileImageSource)(ImageSource.FromFile("ic_menu.png")),
                Content = MorePage.GetMenuLayout(out var menuListView)
            };

            MenuListView = menuListView;
            MenuListView.ItemSelected += MainMenuItem_Selected;

            Detail = new TransitionNavigationPage(HomePage);

            // The menu always opens over the Detail, so closing it after a tap is always allowed.
            FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover;

            BuildMenu();

            AddListeners();
        }

        ~MainMenu()
        {
            RemoveListeners();
        }

        #region Menu

        /// <summary>
        /// Replaces the whole collection, so the items follow the stored login flag and the
        /// connectivity at the time of the call.
        /// </summary>
        public void BuildMenu()
        {
            MainMenuItems = NavigationHelper.GetNavigationItems(StorageHelper.GetIsLoggedIn());
            MenuListView.ItemsSource = MainMenuItems;
        }

        private async void MainMenuItem_Selected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is MainMenuItem item)
            {
                Page newPage = null;

                // The entries MainTabs keeps as tabs (Home, Cart, My Account) are pushed here,
                // except Home, which is the Detail's root page.
                switch (item.Action)
                {
                    case MenuItemActions.Home:
                        await NavigationHelper.PopToRootAsync();
                        break;
                    case MenuItemActions.Search:
                        newPage = new SearchPage();
                        break;
                    case MenuItemActions.Cart:
                        newPage = new CartPage();
                        break;
                    case MenuItemActions.Categories:
                        newPage = new CategoriesPage();
                        break;
                    case MenuItemActions.MyAccount:
                        newPage = new MyAccountHomePage();
                        break;
                    case MenuItemActions.BranchLocator:
                        newPage = new BranchLocatorPage();
                        break;
                    case MenuItemActions.Contact:
                        newPage = new ContactUsPage();
                        break;
                    case MenuItemActions.AppFeedback:
                        NavigationHelper.OpenAppFeedback();
                        break;
                    case MenuItemActions.Settings:
                        newPage = new SettingsPage();
                        break;
                    case MenuItemActions.Login:
                        newPage = new LoginPage();
                        break;
                    case MenuItemActions.OrderTemplates:
                        newPage = new OrderTemplatesOverviewPage();
                        break;
                    case MenuItemActions.Favorites:
                        newPage = new FavoritesOverviewPage();
                        break;
                    case MenuItemActions.WishLists:
                        newPage = new WishListsPage(false);
                        break;
                    case MenuItemActions.Queue:
                        newPage = new QueuePage();
                        break;
                    case MenuItemActions.AppHelp:
                        newPage = new AppHelpPage();
                        break;
                    case MenuItemActions.Chat:

                        // An open chat session is resumed instead of starting a new chat page.
                        if (App.ChatService?.HasActiveChat == true)
                            App.OpenChat();
                        else
                            newPage = new ChatPage();
                        break;
                    case MenuItemActions.Logout:
                        AccountHelper.Logout();
                        break;
                    case MenuItemActions.HelpFindPart:
                        newPage = new HelpMeFindItPage();
                        break;
                }

                // Clearing the selection lets the same item be tapped again; the null selection
                // this raises fails the type check above.
                MenuListView.SelectedItem = null;

                IsPresented = false;

                if (newPage != null)
                    await NavigationHelper.PushAsync(newPage);
            }
        }

        #endregion

        #region Offline queue

        bool PromptedQueue { get; set; } = false;
        bool CheckingQueue { get; set; } = false;

        /// <summary>
        /// Asks at most once per instance whether to process the offline queue, as MainTabs does.
        /// </summary>
        private async void CheckQueue(SimpleUser inUser = null)
        {
            if (!PromptedQueue && !CheckingQueue)
            {
                CheckingQueue = true;

                SimpleUser user = inUser ?? await AccountHelper.GetUser();

                if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                    user != null &&
                    !user.IsAnonymous)
                {
                    int queueSize = OfflineQueueHelper.GetQueueSize(user.UserName);

                    if (queueSize > 0)
                    {
                        PromptedQueue = true;

                        bool process = await PopupHelper.Confirm($"You have {queueSize} items in your offline queue. Would you like to process them now?", "Process Queue?", "Yes", "No");

                        if (process)
                        {
                            CheckingQueue = false;

                            await OfflineQueueHelper.ProcessQueue(user.UserName);

                            // The result lists the skipped actions; the home page's queued items
                            // banner shows what is left in the queue, or hides when it is empty.
                            if (HomePage is HomePage hp)
                                hp.HandleQueuedItemsBanner(true);
                        }
                    }
                }

            }
        }

        #endregion

        #region Listeners

        public void AddListeners()
        {
            // Unsubscribing first keeps repeated calls from attaching the same handler twice.
            AccountHelper.LoggedIn -= HandleLoggedInOut;
            AccountHelper.LoggedIn += HandleLoggedInOut;

            AccountHelper.LoggedOut -= HandleLoggedInOut;
            AccountHelper.LoggedOut += HandleLoggedInOut;

            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            NavigationHelper.HandleConnectivityChanged(e, RemoveListeners);
        }

        public void RemoveListeners()
        {
            try
            {
                AccountHelper.LoggedIn -= HandleLoggedInOut;
                AccountHelper.LoggedOut -= HandleLoggedInOut;
                Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            }
            catch { }
        }

        private void HandleLoggedInOut()
        {
            // Login and Logout entries swap, and "Manage Queue" shows only when logged in.
            BuildMenu();

            NavigationHelper.UpdateCartItemCount();
        }

        #endregion

        protected override void OnAppearing()
        {
            base.OnAppearing();

            NavigationHelper.UpdateCartItemCount();

            CheckQueue();
        }
    }
}
