/*
 * Builds the app's bottom tab bar, picking the set of tabs from network access at construction
 * time, and keeps the tabs in step with login, connectivity and chat state. Each tab page is
 * wrapped in a TransitionNavigationPage titled by GetTitle, and the cart and chat badge updates
 * find their tabs by those titles. Tab switches pass through OnCurrentPageChanged, which may
 * redirect to login or open chat, and otherwise appends the shown page type to a history list that
 * GoToLastTab reads. Each appearance refreshes the cart count and runs the offline queue check.
 */
using Acr.UserDialogs;
using ApiModels;
using ApiModels2.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using SolriDex.Controls;
using SolriDex.Helpers;
using SolriDex.Pages;
using SolriDex.Pages.Chat;
using SolriDex.Pages.Checkout;
using SolriDex.Pages.MyAccount;
using SolriDex.Pages.Products;
using Xamarin.Essentials;
using SolriDex.Models;

namespace SolriDex
{
	public class MainTabs : BottomBarPage, IHaveListeners
    {
        public const string ProductsName = "Products";
        public const string CartName = "Cart";
        public const string ChatName = "Chat";

        public MorePage MorePage { get; }

        private Page HomePage { get; }

        public MainTabs()
        {
            MorePage = new MorePage();

            bool isConnected = Connectivity.NetworkAccess == NetworkAccess.Internet;

            // Kept so CheckQueue can refresh the home page's queued items banner after processing.
            HomePage = isConnected ? new HomePage() : new OfflineHomePage() as Page;

            var pages = new List<Page>
            {
                HomePage
            };

            if (isConnected)
            {
                pages.Add(new MyAccountHomePage());

                pages.Add(new CartPage());

                // Order when online without chat: Home, Categories (inserted at 1), MyAccount,
                // Cart, More; with chat: Home, MyAccount, Cart, Chat (inserted at 3), More.
                if (App.ChatService == null)
                    pages.Insert(1, new CategoriesPage());
                else
                    pages.Insert(3, new ChatPage());
            }
            else
            {
                // Offline tabs are OfflineHome, OrderTemplates, WishLists, Favorites, More.
                pages.Add(new OrderTemplatesOverviewPage());

                pages.Add(new Pages.WishLists.WishListsPage(false));

                pages.Add(new FavoritesOverviewPage());
            }

            pages.Add(MorePage);

            foreach (var page in pages)
            {
                Children.Add(new TransitionNavigationPage(page) { Title = GetTitle(page), Icon = page.Icon });
            }

            AddListeners();

        }

        /// <summary>
        /// Set once the user has been offered queue processing, so later appearances of this
        /// instance do not ask again, whatever the answer.
        /// </summary>
        bool PromptedQueue { get; set; } = false;
        /// <summary>
        /// Blocks a second run while one is awaiting, since CheckQueue is async void and fires on
        /// every OnAppearing.
        /// </summary>
        bool CheckingQueue { get; set; } = false;

        private async void CheckQueue(SimpleUser inUser = null)
        {
            if (!PromptedQueue && !CheckingQueue)
            {
                CheckingQueue = true;

                // Uses the passed user when given, else fetches the current one.
                SimpleUser user = inUser ?? await AccountHelper.GetUser();

                if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                    user != null &&
                    !user.IsAnonymous)
                {
                    // The offline queue is kept per user name; only a positive count leads to the
                    // prompt.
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

        ~MainTabs()
        {
            RemoveListeners();
        }

        public void AddListeners()
        {
            // Removing before adding keeps a single subscription when AddListeners is called more
            // than once.
            AccountHelper.LoggedIn -= HandleLoggedInOut;
            AccountHelper.LoggedIn += HandleLoggedInOut;

            AccountHelper.LoggedOut -= HandleLoggedInOut;
            AccountHelper.LoggedOut += HandleLoggedInOut;

            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // RemoveListeners is handed over so the helper can unsubscribe this instance.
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

        /// <summary>
        /// Swaps the root page of the first tab whose root is of type oldPage for a new T at the
        /// same index, on the main thread, then raises UpdatedChildren; does nothing when no tab
        /// matches.
        /// </summary>
        public void ReplacePageWith<T>(Type oldPage) where T : Page, new()
        {
            for (int i = 0; i < Children.Count(); i++)
            {
                if (Children.ElementAt(i) is TransitionNavigationPage page)
                {
                    if (page.RootPage.GetType() == oldPage)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            T newPage = new T();

                            Children.RemoveAt(i);
                            Children.Insert(i, new TransitionNavigationPage(newPage) { Title = GetTitle(newPage), Icon = newPage.Icon });

                            UpdatedChildren?.Invoke(this, null);
                        });

                        // Returning right away ends the loop, so the i captured by the queued
                        // lambda still holds the matched index.
                        return;
                    }
                }
            }
        }

        private void HandleLoggedInOut()
        {
            NavigationHelper.UpdateCartItemCount();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            NavigationHelper.UpdateCartItemCount();

            CheckQueue();
        }

        public void SetCartItemCount(int count)
        {
            // Finds the cart tab by the title GetTitle gave it.
            var cartPage = Children.FirstOrDefault(page => page.Title == CartName);

            cartPage.SetBadgeCount(count);
        }

        internal void SetMissedChatCount(int missedMessages)
        {
            foreach (var page in Children)
            {
                if (page.Title == ChatName)
                {
                    // Only the first tab titled ChatName gets the badge.
                    page.SetBadgeCount(missedMessages);
                    break;
                }
            }
        }

        public override event EventHandler UpdatedChildren;

        public void SetTab(Type pageType)
        {
            try
            {
                foreach (var page in Children)
                {
                    // A child that is not a TransitionNavigationPage throws on the cast, and the
                    // empty catch ends the search with no tab change.
                    if ((((TransitionNavigationPage)page).RootPage).GetType() == pageType)
                    {
                        var mainTabs = NavigationHelper.GetMainTabbedPage();

                        mainTabs.CurrentPage = page;

                        break;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// History of shown page types, seeded with HomePage; entries are only appended.
        /// </summary>
        List<Type> _LastPageTypes = new List<Type>() { typeof(HomePage) };

        private string GetTitle(Page page)
        {
            if (page.GetType() == typeof(CategoriesPage))
            {
                return ProductsName;
            }
            else if (page.GetType() == typeof(CartPage))
            {
                return CartName;
            }

            return page.Title;
        }

        public void GoToLastTab()
        {
            int count = _LastPageTypes.Count();

            // Picks the second-to-last entry, the tab shown before the current one; e.g.
            // [HomePage, CartPage] has count 2, giving index 0, HomePage. With one entry, Max
            // keeps the index at 0.
            SetTab(_LastPageTypes.ElementAt(Math.Max(count - 2, 0)));
        }

        protected override async void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();

            Page currentPage = CurrentPage;

            if (currentPage is TransitionNavigationPage currentNav)
            {
                var currentPageType = currentNav.CurrentPage.GetType();

                // MyAccountHomePage is exempt from the CanNavigate check.
                if (currentPageType != typeof(MyAccountHomePage))
                {
                    if (!NavigationHelper.CanNavigate(currentNav.CurrentPage))
                    {
                        // A blocked tab sends the user to Home and pushes a login page; a
                        // successful login switches back to the tab whose root page type matches
                        // the one that was refused.
                        SetTab(typeof(HomePage));

                        var loginPage = new LoginPage(null);

                        loginPage.LoginResult += (
                                    object sender,
                                    IUserCredentials creds,
                                    bool result
                                ) =>
                                {
                                    if (result)
                                        SetTab(currentNav.RootPage.GetType());
                                };

                        await NavigationHelper.PushAsync(loginPage);

                        // Returning here keeps the refused page type out of the history.
                        return;
                    }
                }

                if (App.ChatService?.HasActiveChat == true && currentPageType == typeof(ChatPage))
                {
                    // ChatPage's type is never recorded while a chat is active, so the last entry
                    // is the tab shown before the chat tab was selected.
                    SetTab(_LastPageTypes.ElementAt(_LastPageTypes.Count() - 1));

                    App.OpenChat();

                    return;
                }

                // Records the page on top of that tab's navigation stack, which may differ from
                // the root page type SetTab matches on.
                _LastPageTypes.Add(currentPageType);
            }
        }
    }
}
