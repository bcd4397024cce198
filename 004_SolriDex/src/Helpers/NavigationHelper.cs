/*
 * Keeps the app's root page, navigation stack and menus in line with network access and login
 * state. Connectivity events go to HandleConnectivityChanged, which compares them with a stored
 * snapshot and, on loss or return, rebuilds the root page through HandleInitialPage.
 * HandleInitialPage picks the start page when online, or a platform shell (tabs on iOS, side menu
 * elsewhere) when offline. Each push goes through CanNavigate, which checks login state against
 * two page-type lists and sends a blocked page to a login page instead. Cart and chat badges are
 * written either to the iOS tabbed root or to Android toolbar items, which are found by their
 * visible text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ApiModels;
using Rg.Plugins.Popup.Extensions;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Models;
using SolriDex.Pages;
using SolriDex.Pages.Chat;
using SolriDex.Pages.Checkout;
using SolriDex.Pages.MyAccount;
using SolriDex.Pages.Products;
using SolriDex.Pages.WishLists;
using SolriDex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using SolriDex.Views.Popup;

namespace SolriDex.Helpers
{
	public static class NavigationHelper
	{

		#region Connectivity changes.		
		/// <summary>
		/// Last known state, read only by HandleConnectivityChanged. It is updated there so that
		/// only a real change from online to offline, or back, triggers a popup or a page rebuild.
		/// </summary>
		private static bool Connected = Connectivity.NetworkAccess == NetworkAccess.Internet;

		/// <summary>
		/// Declared so that the snapshot above is taken at the first use of the class, not at the
		/// first read of the field, which may come only once the connection has changed.
		/// </summary>
		static NavigationHelper() { }

		/// <summary>
		/// async void, so callers cannot await it, and any exception thrown after an await is not
		/// returned to them. beforeChangeFunc runs just before the root page is replaced, on both
		/// the reconnect path and the "Go Offline" path.
		/// </summary>
		internal static async void HandleConnectivityChanged(ConnectivityChangedEventArgs args, Action beforeChangeFunc)
		{
			if (args.NetworkAccess == NetworkAccess.Internet && !Connected)
			{
				// An open actionable popup here means the lost-connection prompt is still showing.
				// Closing it is enough, because the user stayed on the current pages.
				if (PopupHelper.IsActionablePopupOpen())
				{
					await PopupHelper.HideActionableLoader();
					MessageHelper.ShortToast("Connection Re-established", position: ToastPosition.Top);
				}
				else
				{
					// Reached when the user already went offline and the offline shell is showing,
					// so the online root has to be rebuilt.
					PopupHelper.ShowLoader("Reconnecting...");
					beforeChangeFunc.Invoke();
					HandleInitialPage();
				}
			}
			else if (args.NetworkAccess == NetworkAccess.None && Connected)
			{
				// Waits for the user's choice. "Go Offline" closes the popup and rebuilds the root
				// page, which HandleInitialPage sets to the offline menu while there is no
				// Internet. The flag is set first so that a reconnect during the wait is seen.
				Connected = false;
				await PopupHelper.ShowActionableLoader("\nYou have lost internet access.\nAttempting to reconnect...\n",
										   new ActionParam("Go Offline", async () =>
										   {
											   await PopupHelper.HideActionableLoader();
											   beforeChangeFunc.Invoke();
											   HandleInitialPage();
										   }));
				// Returns early so the final assignment does not run after the await.
				return;
			}

			// Covers every other case, for example any other NetworkAccess value. That sets
			// Connected to false without a prompt, so a later return to Internet takes the
			// reconnect branch.
			Connected = args.NetworkAccess == NetworkAccess.Internet;
		}
		#endregion


		#region Pages

		/// <summary>
		/// For an anonymous user, these pages open only if AllowAnonymousUsage is set.
		/// </summary>
		private static readonly IEnumerable<Type> RestrictedPages = new List<Type>()
		{
			typeof(SkuDetailPage),
			typeof(CartPage),
			typeof(CheckoutPage),
			typeof(BarcodeScanningPage)
		};
		
		/// <summary>
		/// For an anonymous user, these pages never open; HandlePush sends the user to a login page
		/// instead.
		/// </summary>
		private static readonly IEnumerable<Type> LockedPages = new List<Type>()
		{
			typeof(MyAccountHomePage),
			typeof(FavoritesOverviewPage),
			typeof(WishListsPage),
			typeof(WishListDetailPage),
			typeof(CartDetailPage),
			typeof(CompanyOrdersPage),
			typeof(CurrentStatementPage),
			typeof(FrequentPurchasesPage),
			typeof(InvoiceDetailPage),
			typeof(InvoicesPage),
			typeof(MyOrdersPage),
			typeof(MyProfilePage),
			typeof(OpenBackordersPage),
			typeof(OrderDetailPage),
			typeof(OrderTemplateDetailPage),
			typeof(OrderTemplatesOverviewPage),
			typeof(QuoteDetailPage),
			typeof(QuotesPage),
			typeof(QueuePage),
			typeof(SalesrepSelectionPage)
		};

		public static MainMenu GetMainMenuPage()
		{
			// Returns null when the root is some other page, for example the start page wrapped in
			// a navigation page. The cast throws if Application.Current is not an App.
			return ((App)Application.Current).MainPage as MainMenu;
		}

		public static MainTabs GetMainTabbedPage()
		{
			return ((App)Application.Current).MainPage as MainTabs;
		}

		/// <summary>
		/// On iOS, the page of the selected tab; elsewhere, the side menu's Detail. Null when the
		/// root is neither shell.
		/// </summary>
		public static Page GetCurrentPage()
		{
			if (Device.RuntimePlatform == Device.iOS)
				return GetMainTabbedPage()?.CurrentPage;
			return GetMainMenuPage()?.Detail;
		}

		internal static async Task PopToRootAsync()
		{
			try
			{
				// When there is no current page, the await receives null and throws. The catch
				// below logs it.
				await GetCurrentPage()?.Navigation?.PopToRootAsync();
			}
			catch (Exception e)
			{
				e.Log("NavigationHelper", "PopToRootAsync", "");
			}
		}

		internal static void EnsureChatToolbarItemShows()
		{
			if (Device.RuntimePlatform == Device.iOS)
				return;
			try
			{
				var currentPage = GetCurrentPage();
				// The toolbar belongs to the top page of the stack, not to the navigation
				// container returned by GetCurrentPage.
				var toolbarPage = currentPage?.Navigation.NavigationStack.LastOrDefault();

				if (toolbarPage != null)
				{
					var chatToolbarItem =
						toolbarPage.ToolbarItems.FirstOrDefault(t => t.Text == "Chat");

					// Checks first so that repeated calls do not add a second "Chat" item.
					if (chatToolbarItem == null)
					{
						ToolbarHelper.AddChatItem(toolbarPage);
					}
				}
			}
			catch (Exception e)
			{
				e.Log("NavigationHelper", "UpdateCartItemCount-Android", "");
			}
		}

		internal static void EnsureChatToolbarItemHidden()
		{
			if (Device.RuntimePlatform == Device.iOS)
				return;
			try
			{
				var currentPage = GetCurrentPage();
				var toolbarPage = currentPage?.Navigation.NavigationStack.LastOrDefault();

				if (toolbarPage != null)
				{
					var chatToolbarItem =
						toolbarPage.ToolbarItems.FirstOrDefault(t => t.Text == "Chat");

					if (chatToolbarItem != null)
					{
						ToolbarHelper.RemoveToolbarItem(toolbarPage, chatToolbarItem);
					}
				}
			}
			catch (Exception e)
			{
				e.Log("NavigationHelper", "EnsureChatToolbarItemHidden-Android", "");
			}
		}

		internal static async Task HandlePageFailure(string message, bool useTryAgainText = true)
		{
			// The alert is awaited, so the page is popped only after the user closes it.
			await PopupHelper.Alert(message + (useTryAgainText ? "\n\nPlease try again, or contact us for assistance." : ""), "", "Close");
			await PopAsync();
		}
		#endregion


		#region Navigation Actions

		#region Push
		public static async Task PushAsync(Page page)
		{
			await HandlePush(page, null);
		}

		public static async Task PushAsync(Page page, bool animate)
		{
			await HandlePush(page, animate);
		}

		/// <summary>
		/// When animate is null, the overload without the flag is used, so the platform default
		/// applies.
		/// </summary>
		private static async Task HandlePush(Page page, bool? animate)
		{
			var current = GetCurrentPage();

			if (CanNavigate(page))
			{
				if (animate.HasValue)
					await current.Navigation.PushAsync(page, animate.Value);
				else
					await current.Navigation.PushAsync(page);
			}
			else if (current.Navigation.NavigationStack?.Last()?.GetType() != typeof(LoginPage))
			{
				await current.Navigation.PushAsync(new LoginPage(page));
			}
		}
		#endregion

		#region Pop
		public static async Task PopAsync()
		{
			try
			{
				var current = GetCurrentPage();
				await current.Navigation.PopAsync();
			}
			catch (Exception e)
			{
				e.Log("NavigationHelper", "PopAsync", "");
			}
		}

		/// <summary>
		/// Unlike the overload above, this one does not catch, so exceptions reach the caller,
		/// including ReplaceCurrentPage.
		/// </summary>
		public static async Task PopAsync(bool animate)
		{
			var current = GetCurrentPage();
			await current.Navigation.PopAsync(animate);
		}
		#endregion

		/// <summary>
		/// A logged-in user may open any page. For example, an anonymous user gets false for
		/// CartPage when AllowAnonymousUsage is false, false for MyProfilePage in any case, and
		/// true for a page in neither list.
		/// </summary>
		public static bool CanNavigate(Page page)
		{
			var pageType = page.GetType();

			var result = true;

			if (!StorageHelper.GetIsLoggedIn())
			{
				if (LockedPages.Contains(pageType))
					result = false;
				else if (RestrictedPages.Contains(pageType))
					result = App.AppConfig.AllowAnonymousUsage;
			}

			return result;
		}

		/// <summary>
		/// Inserts first, then pops, so the new page is already underneath when current leaves and
		/// becomes the visible page. The pop acts on the stack from GetCurrentPage, so current must
		/// be the top page of that stack.
		/// </summary>
		public static async Task ReplaceCurrentPage(Page page, Page current, bool animate = false)
		{
			InsertPageBefore(page, current);
			await PopAsync(animate);
		}

		public static void InsertPageBefore(Page page, Page current)
		{
			current.Navigation.InsertPageBefore(page, current);
		}

		public static void SetRootPage(Page page)
		{
			((App)Application.Current).MainPage = page;
		}

		/// <summary>
		/// Each call builds a new root page, so the previous navigation stack is discarded.
		/// </summary>
		public static void HandleInitialPage()
		{
			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
				((App)Application.Current).MainPage = new TransitionNavigationPage(new StartPage());
			else
			{
				// The offline shell is styled from an empty style list.
				StyleHelper.MergeStyles(new List<ApiModels.Style>());

				if (Device.RuntimePlatform == Device.iOS)
					((App)Application.Current).MainPage = new MainTabs();
				else
					((App)Application.Current).MainPage = new MainMenu();
			}

		}

		/// <summary>
		/// Does nothing while offline. async void: failures are logged here and never reach the
		/// caller.
		/// </summary>
		public static async void UpdateCartItemCount()
		{
			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				if (Device.RuntimePlatform == Device.iOS)
				{
					try
					{
						var tabbedPage = GetMainTabbedPage();

						if (tabbedPage != null)
						{
							var summary = await GetCartSummary();

							// A null summary shows a count of 0 on the tab.
							if (summary != null)
								tabbedPage.SetCartItemCount(summary.ItemCount);
							else
								tabbedPage.SetCartItemCount(0);
						}
					}
					catch (Exception e)
					{
						e.Log("NavigationHelper", "UpdateCartItemCount-IOS", "");
					}

				}
				else if (Device.RuntimePlatform == Device.Android)
				{
					try
					{
						var currentPage = GetCurrentPage();
						if (currentPage != null)
						{
							var toolbarPage = currentPage.Navigation.NavigationStack.LastOrDefault();

							if (toolbarPage != null)
							{
								// The cart button is found by its text, so the badge is set only
								// on pages whose toolbar has an item titled "Cart".
								var cartToolbarItem =
									toolbarPage.ToolbarItems.FirstOrDefault(t => t.Text == "Cart");

								if (cartToolbarItem != null)
								{
									var badgeService = DependencyService.Get<IToolbarItemBadgeService>();

									if (badgeService != null)
									{
										var summary = await GetCartSummary();

										// The badge is set inside Device.BeginInvokeOnMainThread
										// so the toolbar change is made on the UI thread after the
										// summary request. A null summary gives an empty badge
										// text.
										Device.BeginInvokeOnMainThread(
											() =>
											{
												badgeService.SetBadge(
													toolbarPage,
													cartToolbarItem,
													summary?.ItemCount.ToString() ?? string.Empty,
													StyleHelper.GetDefaultColor("Tertiary"),
													Color.White);
											});
									}
								}
							}
						}
					}
					catch (Exception e)
					{
						e.Log("NavigationHelper", "UpdateCartItemCount-Android", "");
					}
				}
			}
		}

		async static Task<CartSummaryModel> GetCartSummary()
		{		
			return await ApiHelper.CurrentAccess.GetCartSummary();
		}

		/// <summary>
		/// iOS receives the raw count. On Android, the badge is left empty for a count of zero or
		/// less, so no "0" badge is shown.
		/// </summary>
		internal static void UpdateMissedChatCount()
		{
			if (Device.RuntimePlatform == Device.iOS)
			{
				try
				{
					var tabbedPage = GetMainTabbedPage();

					if (tabbedPage != null)
					{
						tabbedPage.SetMissedChatCount(App.MissedChatMessages);
					}
				}
				catch (Exception e)
				{
					e.Log("NavigationHelper", "UpdateMissedChatCount-IOS", "");

				}

			}
			else if (Device.RuntimePlatform == Device.Android)
			{
				try
				{
					var currentPage = GetCurrentPage();
					if (currentPage != null)
					{
						var toolbarPage = currentPage.Navigation.NavigationStack.LastOrDefault();

						if (toolbarPage != null)
						{
							var chatToolbarItem =
								toolbarPage.ToolbarItems.FirstOrDefault(t => t.Text == "Chat");

							if (chatToolbarItem != null)
							{
								var badgeService = DependencyService.Get<IToolbarItemBadgeService>();

								badgeService?.SetBadge(
												toolbarPage,
												chatToolbarItem,
												App.MissedChatMessages > 0 ? App.MissedChatMessages.ToString() : string.Empty,
												StyleHelper.GetDefaultColor("Tertiary"),
												Color.White);
							}
						}
					}
				}
				catch (Exception e)
				{
					e.Log("NavigationHelper", "UpdateMissedChatCount-Android", "");
				}
			}
		}

		#endregion


		#region Menu Items

		/// <summary>
		/// The offline menu ignores isLoggedIn and lists only Order Templates, Wish Lists,
		/// Favorites, Manage Queue, Settings and Help.
		/// </summary>
		public static ObservableCollection<MenuGroup> GetNavigationItems(bool isLoggedIn)
		{
			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
				return BuildOnlineMenu(isLoggedIn);

			return BuildOfflineMenu();
		}


		private static ObservableCollection<MenuGroup> BuildOfflineMenu()
		{
			return new ObservableCollection<MenuGroup>
			{
				new MenuGroup
				{
					new MainMenuItem
					{
						Title = "Order Templates",
						Icon = "menu_order_template",
						Action = MenuItemActions.OrderTemplates
					},
					new MainMenuItem
					{
						Title = "Wish Lists",
						Icon = "menu_wish_list",
						Action = MenuItemActions.WishLists
					},
					new MainMenuItem
					{
						Title = "Favorites",
						Icon = "menu_favorites",
						Action = MenuItemActions.Favorites
					}
				},
				new MenuGroup
				{
					new MainMenuItem
					{
						Title = "Manage Queue",
						Icon = "menu_queue",
						Action = MenuItemActions.Queue
					}
				},
				new MenuGroup
				{
					new MainMenuItem
					{
						// IsMasterBranch picks the label; the action is the same either way.
						Title = App.AppConfig.IsMasterBranch ? "Settings" : "Preferences",
						Icon = "settingsIcon.png",
						Action = MenuItemActions.Settings
					},
					new MainMenuItem
					{
						Title = "Help",
						Icon = "menuFeedback.png",
						Action = MenuItemActions.AppHelp
					}
				}
			};
		}

		private static ObservableCollection<MenuGroup> BuildOnlineMenu(bool isLoggedIn)
		{
			var menuGroup1 = new MenuGroup
			{
				new MainMenuItem
				{
					Title = "Home",
					Icon = "menuHome.png",
					Action = MenuItemActions.Home
				},
				new MainMenuItem
				{
					Title = "Search",
					Icon = "menuSearch.png",
					Action = MenuItemActions.Search
				},
				new MainMenuItem
				{
					Title = "Shopping Cart",
					Icon = "menuCart.png",
					Action = MenuItemActions.Cart
				},
				new MainMenuItem
				{
					Title = "Categories",
					Icon = "menuList.png",
					Action = MenuItemActions.Categories
				}
			};

			// Manage Queue appears in the online menu only for logged-in users.
			if (isLoggedIn)
			{
				menuGroup1.Add(new MainMenuItem
				{
					Title = "Manage Queue",
					Icon = "menu_queue",
					Action = MenuItemActions.Queue
				});
			}

			var menuGroup2 = new MenuGroup
			{
				new MainMenuItem
				{
					Title = "My Account",
					Icon = "menuUser.png",
					Action = MenuItemActions.MyAccount
				},
				new MainMenuItem
				{
					Title = "Find a Branch",
					Icon = "menuBranch.png",
					Action = MenuItemActions.BranchLocator
				}
			};

			// Chat is listed only when site settings exist and enable it; missing settings hide
			// it.
			if (StorageHelper.GetSiteSettings(false)?.UseWAChatOnMobile ?? false)
			{
				menuGroup2.Add(new MainMenuItem
				{
					Title = "Online Chat",
					Icon = "menuChat.png",
					Action = MenuItemActions.Chat
				});
			}

			menuGroup2.Add(new MainMenuItem
			{
				Title = "Contact Us",
				Icon = "menuContact.png",
				Action = MenuItemActions.Contact
			});

			return new ObservableCollection<MenuGroup>
			{
				menuGroup1,
				menuGroup2,

				new MenuGroup
				{
					new MainMenuItem
					{
						Title = "Help",
						Icon = "menuFeedback.png",
						Action = MenuItemActions.AppHelp
					},
					new MainMenuItem
					{
						Title = "Find Part",
						Icon = "menuFindIt.png",
						Action = MenuItemActions.HelpFindPart
					},
					new MainMenuItem
					{
						Title = App.AppConfig.IsMasterBranch ? "Settings" : "Preferences",
						Icon = "settingsIcon.png",
						Action = MenuItemActions.Settings
					},
					new MainMenuItem
					{
						Title = isLoggedIn ? "Logout" : "Login",
						Icon = isLoggedIn ? "menuExit.png" : "menuLock.png",
						Action = isLoggedIn ? MenuItemActions.Logout : MenuItemActions.Login
					}
				}
			};
		}

		/// <summary>
		/// Rows bind to each item's Icon and Title, and group headers to the group's Name. The
		/// negative top margin lifts the list by 8 units.
		/// </summary>
		public static ListView GetMenuListView(DataTemplate groupHeaderTemplate)
		{
			var listView =
				new ListView
				{
					Margin = new Thickness(0, -8, 0, 0),
					ItemTemplate = new DataTemplate(() =>
					{
						var cell = new ViewCell();
						var layout = new StackLayout
						{
							Orientation = StackOrientation.Horizontal,
							Padding = new Thickness(15, 10)
						};
						var image = new Image
						{
							WidthRequest = 25,
							HeightRequest = 25
						};
						image.SetBinding(Image.SourceProperty, "Icon");
						var label = new Label
						{
							VerticalOptions = LayoutOptions.Center,
							Margin = new Thickness(10, 0, 0, 0)
						};
						label.SetBinding(Label.TextProperty, "Title");

						layout.Children.Add(image);
						layout.Children.Add(label);
						cell.View = layout;
						return cell;
					}),
					HasUnevenRows = true,
					IsGroupingEnabled = true,
					GroupDisplayBinding = new Binding("Name"),
					GroupHeaderTemplate = groupHeaderTemplate,
					VerticalOptions = LayoutOptions.FillAndExpand,
					SeparatorVisibility = SeparatorVisibility.None
				};

			return listView;
		}

		#endregion


		#region Opening other stuff


		public async static void OpenAppFeedback()
		{
			// With IsMasterBranch set, the user only sees an alert; no event is logged and no
			// store page opens.
			if (App.AppConfig.IsMasterBranch)
			{
				await PopupHelper.Alert("This feature is not available for the app demo.", "", "Close");
			}
			else
			{
				FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Clicked_App_Feedback);

				// Opens the store review page for the current platform. The Android address is
				// built from the package name returned by IVersions.
				if (Device.RuntimePlatform == Device.Android)
					Device.OpenUri(new System.Uri($"https://play.google.com/store/apps/details?id={DependencyService.Get<IVersions>()?.GetPackageName()}"));
				else if (Device.RuntimePlatform == Device.iOS)
					Device.OpenUri(new System.Uri($"itms-apps://itunes.apple.com/app/id{App.AppConfig.IOSAppId}?action=write-review"));
			}
		}

		#endregion


		#region Buttons

		public static CustomButton BuildOpenChatButton(string text = null, Xamarin.Forms.Style style = null)
		{
			var chatButton = new CustomButton
			{
				Text = (text ?? "Need help? Let's chat!").IfNullOrEmpty("Need help? Let's chat!"),
				Style = style ?? StyleHelper.GetStyle("ButtonTertiary"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(15.0)
			};

			chatButton.Clicked += async (sender, args) =>
			{
				// An active chat is reopened directly. Without one, iOS switches to the chat tab,
				// and other platforms push a new ChatPage through PushAsync, so CanNavigate
				// applies.
				if (App.ChatService?.HasActiveChat ?? false)
				{
					App.OpenChat();
				}
				else if (Device.RuntimePlatform == Device.iOS)
				{
					GetMainTabbedPage()?.SetTab(typeof(ChatPage));
				}
				else
				{
					await PushAsync(new ChatPage());
				}
			};

			return chatButton;
		}

		#endregion

	}
}
