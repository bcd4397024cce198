using Xamarin.Forms;
using SolriDex.Helpers;
using System.Collections.ObjectModel;
using SolriDex.Models;
using SolriDex.Controls;

namespace SolriDex.Pages
{
    public class MorePage : FirebaseContentPage
    {
        public MorePage() : base()
        {
            this.Title = "More";
            this.Icon = (FileImageSource)(ImageSource.FromFile("ic_menu.png"));

            // The out parameter returns the list view built inside the layout, so this page keeps
            // a direct reference for wiring selection and setting ItemsSource.
            MainStackLayout = GetMenuLayout(out var menuListView);
            MenuListView = menuListView;

            MenuListView.ItemSelected += MainMenuItem_Selected;

            Content = MainStackLayout;

            // Both events map to the same rebuild, because the item set depends only on
            // StorageHelper.GetIsLoggedIn.
            AccountHelper.LoggedIn += BuildMenu;
            AccountHelper.LoggedOut += BuildMenu;
        }

        /// <summary>
        /// The grouped menu list above the app's version and copyright. The Android flyout
        /// (MainMenu) shows the same menu.
        /// </summary>
        internal static StackLayout GetMenuLayout(out ListView menuListView)
        {
            // Each cell is 17 units tall: a dark gray horizontal row with 8 units of margin above
            // and below, set on a white background.
            menuListView = NavigationHelper.GetMenuListView(new DataTemplate(() =>
            {
                var cell = new ViewCell
                {
                    Height = 17,
                    View = new ContentView
                    {
                        Content = new Controls.Interface.HorizontalRow()
                        {
                            BackgroundColor = StyleHelper.GetDefaultColor(Colors.DarkGray),
                            Margin = new Thickness(0, 8)
                        },
                        BackgroundColor = StyleHelper.GetDefaultColor(Colors.White)
                    }
                };
                return cell;
            }));

            return new StackLayout()
            {
                BackgroundColor = StyleHelper.GetDefaultColor(Colors.White),
                Children =
                {
                    menuListView,
                    new StackLayout()
                    {
                        Children =
                        {
                            new Label()
                            {
                                Text = "Version " + App.AppConfig.AppVersion,
                                Style = StyleHelper.GetLabelStyle(LabelStyles.LabelGray),
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                FontAttributes = FontAttributes.Bold,
                                FontSize = 10
                            },
                            new Label()
                            {
                                Text = App.AppConfig.CopyrightText,
                                Style = StyleHelper.GetLabelStyle(LabelStyles.LabelGray),
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                FontSize = 9
                            }
                        },
                        Spacing = 0,
                        Padding = new Thickness(10, 10),
                        Style = StyleHelper.GetBackgroundStyle(BackgroundStyles.BackgroundMediumGray),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.End
                    }
                }
            };
        }

        ~MorePage()
        {
            // Removes the two handlers added in the constructor, so the static events stop calling
            // BuildMenu on this instance.
            AccountHelper.LoggedIn -= BuildMenu;
            AccountHelper.LoggedOut -= BuildMenu;
        }

        protected override void OnAppearing()
        {
            // The menu is rebuilt before the base appearing logic, so the items match the current
            // login state every time the page shows.
            BuildMenu();
            base.OnAppearing();
        }

        /// <summary>
        /// StackLayout used in the Main ContentPage
        /// </summary>
        StackLayout MainStackLayout { get; set; }

        /// <summary>
        /// Replaced by a new collection on each BuildMenu rather than updated in place, which is
        /// why ItemsSource is reassigned there too.
        /// </summary>
        public ObservableCollection<MenuGroup> MainMenuItems { get; set; }

        ListView MenuListView { get; set; }

        public void BuildMenu()
        {
            MainMenuItems = NavigationHelper.GetNavigationItems(StorageHelper.GetIsLoggedIn());
            MenuListView.ItemsSource = MainMenuItems;
        }

        private async void MainMenuItem_Selected(object sender, SelectedItemChangedEventArgs e)
        {
            // The type check skips null selections and any item that is not a MainMenuItem. Null
            // arrives when SelectedItem is reset below, because that reset raises ItemSelected
            // again.
            if (e.SelectedItem is MainMenuItem item)
            {
                Page newPage = null;

                // Tab and direct-action cases leave newPage null, so nothing is pushed. An action
                // with no matching case behaves the same way.
                switch (item.Action)
                {
                    case MenuItemActions.Home:
                        NavigationHelper.GetMainTabbedPage().SetTab(typeof(HomePage));
                        break;
                    case MenuItemActions.Search:
                        newPage = new Products.SearchPage();
                        break;
                    case MenuItemActions.Cart:
                        NavigationHelper.GetMainTabbedPage().SetTab(typeof(Checkout.CartPage));
                        break;
                    case MenuItemActions.Categories:
                        newPage = new CategoriesPage();
                        break;
                    case MenuItemActions.MyAccount:
                        NavigationHelper.GetMainTabbedPage().SetTab(typeof(MyAccount.MyAccountHomePage));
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
                        newPage = new MyAccount.OrderTemplatesOverviewPage();
                        break;
                    case MenuItemActions.Favorites:
                        newPage = new Products.FavoritesOverviewPage();
                        break;
                    case MenuItemActions.WishLists:
                        newPage = new WishLists.WishListsPage(false);
                        break;
                    case MenuItemActions.Queue:
                        newPage = new QueuePage();
                        break;
                    case MenuItemActions.AppHelp:
                        newPage = new AppHelpPage();
                        break;
                    case MenuItemActions.Chat:

                        // If a chat is already active, it is reopened instead of starting a new
                        // ChatPage. A null ChatService counts as no active chat: ?. yields null,
                        // and null == true is false.
                        if (App.ChatService?.HasActiveChat == true)
                            App.OpenChat();
                        else
                            newPage = new Chat.ChatPage();
                        break;
                    case MenuItemActions.Logout:
                        // Logout pushes no page; the menu is rebuilt the next time the page
                        // appears.
                        AccountHelper.Logout();
                        break;
                    case MenuItemActions.HelpFindPart:

                        newPage = new Products.HelpMeFindItPage();

                        break;
                }

                // Clearing the selection lets the same item be tapped again; otherwise a second
                // tap on it would not raise ItemSelected.
                MenuListView.SelectedItem = null;

                // The push comes after the selection reset, so the list is already cleared when
                // the user returns to this page.
                if (newPage != null)
                    await NavigationHelper.PushAsync(newPage);
            }
        }
    }
}
