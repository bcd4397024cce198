/*
 * Home page with a menu of four account shortcuts and a card showing how many items sit in the
 * current user's queue. The constructor sets a per-platform icon and title, builds the menu, reads
 * the queue size, and subscribes to list selection and to queue changes. The queue card can be
 * closed with a tap; after that, queue changes no longer update its count. Menu selections and
 * three click handlers each push a new page through NavigationHelper.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WAChat;
using WAChat.Models;
using SolriDex.Controls;
using Xamarin.Essentials;
using SolriDex.Controls.Interface;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Rg.Plugins.Popup.Extensions;
using SolriDex.Models;
using Acr.UserDialogs;
using SolriDex.Services;
using SolriDex.Helpers;
using SolriDex.Pages.MyAccount;
using SolriDex.Pages.Products;
using SolriDex.Pages.WishLists;

namespace SolriDex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineHomePage : FirebaseContentPage
    {
        /// <summary>
        /// Set only by the close tap and never reset here, so once the card is dismissed the count
        /// text stays frozen for this page instance.
        /// </summary>
        bool CountDismissed = false;
        public OfflineHomePage ()
		{
			if (Device.RuntimePlatform == Device.Android)
			{
                this.Icon = "icon.png";
                // On the master branch the title comes from the stored site settings' company
                // name, with a literal fallback when that name is null or empty; on other branches
                // the configured app title is used.
                this.Title = App.AppConfig.IsMasterBranch ? StorageHelper.GetSiteSettings()?.CompanyName.IfNullOrEmpty("TaldaTro Mobile") : App.AppConfig.AppTitle;
                ToolbarHelper.Initialize(this);
			}
            else if (Device.RuntimePlatform == Device.iOS)
            {
                this.Icon = "ic_home.png";
                this.Title = "Home";
                NavigationPage.SetHasNavigationBar(this, false);
            }

			// The named XAML elements used below are created by this call, so it must run before
			// any of them is touched.
			InitializeComponent ();

            // Each item's Action picks the page to open in the ItemSelected switch.
            OfflineNavListView.ItemsSource = new List<MainMenuItem>()
            {
                new MainMenuItem() { Icon = "menu_order_template", Title = "Order Templates", Action = MenuItemActions.OrderTemplates },
                new MainMenuItem() { Icon = "menu_wish_list", Title = "Wish Lists", Action = MenuItemActions.WishLists },
                new MainMenuItem() { Icon = "menu_favorites", Title = "Favorites", Action = MenuItemActions.Favorites },
                new MainMenuItem() { Icon = "menu_queue", Title = "Manage Queue", Action = MenuItemActions.Queue },
            };

            // Counted for the signed-in username when the page is built; later updates arrive
            // through QueueChanged.
            QueuedItemsCountSpan.Text = OfflineQueueHelper.GetQueueSize(SecureStorageHelper.GetUsername()).ToString();

            // Attach gesture recognizer to image
            QueueCloseButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(async () => {
                // Set before the 250 ms fade so a queue change during the animation does not
                // rewrite the count.
                CountDismissed = true;
                await QueueCountCard.FadeTo(0, 250);
                QueueCountCard.IsVisible = false;
                })
            });
            OfflineNavListView.ItemSelected += OfflineNavListView_ItemSelected;
            OfflineQueueHelper.QueueChanged += OfflineQueueHelper_QueueChanged;
		}

        private void OfflineQueueHelper_QueueChanged(object sender, EventArgs e)
        {
            // Skips the refresh once the card has been dismissed.
            if (CountDismissed == false)
            {
                QueuedItemsCountSpan.Text = OfflineQueueHelper.GetQueueSize(SecureStorageHelper.GetUsername()).ToString();
            }
        }
        private async void OfflineNavListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again; this raises ItemSelected
            // again with a null item, which the type check below ignores.
            OfflineNavListView.SelectedItem = null;
            if (e.SelectedItem is MainMenuItem selectedItem)
            {
                switch (selectedItem.Action)
                {
                    case MenuItemActions.OrderTemplates:
                        await NavigationHelper.PushAsync(new OrderTemplatesOverviewPage());
                        break;
                    case MenuItemActions.WishLists:
                        await NavigationHelper.PushAsync(new WishListsPage(false));
                        break;
                    case MenuItemActions.Favorites:
                        await NavigationHelper.PushAsync(new FavoritesOverviewPage());
                        break;
                    case MenuItemActions.Queue:
                        await NavigationHelper.PushAsync(new QueuePage());
                        break;
                }
            }
        }
        /// <summary>
        /// Opens the same page as the Favorites menu entry.
        /// </summary>
        private async void FavoritesButton_Clicked(object sender, EventArgs e)
        {
            await NavigationHelper.PushAsync(new FavoritesOverviewPage());
        }

        private async void WishListsButton_Clicked(object sender, EventArgs e)
        {
            await NavigationHelper.PushAsync(new WishListsPage(false));
        }

        private async void OrderTemplatesButton_Clicked(object sender, EventArgs e)
        {
            await NavigationHelper.PushAsync(new OrderTemplatesOverviewPage());
        }
    }
}
