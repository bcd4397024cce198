/*
 * Builds page toolbars with cart, search, an optional menu and items from the caller. On Android a
 * chat item is added while a chat is active. Every item goes through one helper that skips any
 * whose text is already present, so repeated setup adds no duplicates.
 */
namespace SolriDex.Helpers
{
	using System;
	using System.Linq;
	using SolriDex;
	using SolriDex.Controls;
	using SolriDex.Pages.Checkout;
	using SolriDex.Pages.Products;
	using SolriDex.Views;
	using Xamarin.Forms;

	public static class ToolbarHelper
	{
		public static void SetToolbar(ContentPage page, Type controlTemplate)
		{
			NavigationPage.SetHasNavigationBar(page, false);
			page.ControlTemplate = new ControlTemplate(controlTemplate);
			// The page becomes its own binding context, so the control template binds to the
			// page's properties.
			page.BindingContext = page;
		}

		public static void Initialize(Page page, bool showCart = true, bool showSearch = true, Action<object, EventArgs> menuAction = null, params ToolbarItem[] toolbarItems)
		{
			var isiOS = Device.RuntimePlatform == "iOS";

			// Here chat is shown only on Android with an active chat; AddChatItem adds it without
			// this check.
			if (App.ChatService?.HasActiveChat == true)
			{
				if (Device.RuntimePlatform == "Android")
				{
					AddToolbarItem(page, BuildChatToolbarItem());
				}
			}

			// Cart and search take priorities 0 and 1 in the primary area, and on iOS their icons
			// are empty strings.
			if (showCart)
				AddToolbarItem(
					page,
					new ToolbarItem(
						"Cart",
						Device.RuntimePlatform == "iOS" ? "" : "cartIcon.png",
						async () =>
							await NavigationHelper.PushAsync(new CartPage()),
						order: ToolbarItemOrder.Default,
						priority: 0
				));

			if (showSearch)
				AddToolbarItem(
					page,
					new ToolbarItem(
						"Search",
						isiOS ? "" : "searchIcon.png",
						async () =>
							await NavigationHelper.PushAsync(new SearchPage()),
						order: ToolbarItemOrder.Default,
						priority: 1
				));

			if (toolbarItems != null && toolbarItems.Count() > 0)
			{
				foreach (var i in toolbarItems)
				{
					AddToolbarItem(
						page,
						i);
				}
			}

			if (menuAction != null)
			{
				// The menu sits in the secondary area at priority 10, after the chat item at
				// priority -1.
				var menuItem = new ToolbarItem() {
					Icon = isiOS ? "" : "vertMenuIcon.png",
					Text = "Menu",
					Order = ToolbarItemOrder.Secondary,
					Priority = 10,
				};

				menuItem.Clicked += (sender, e) => {
					menuAction.Invoke(sender, e);
				};

				AddToolbarItem(page, menuItem);
			}
		}

		private static ToolbarItem BuildChatToolbarItem()
		{
			return new ToolbarItem("Chat", "wa_chatIcon.png", () => App.OpenChat(), order: ToolbarItemOrder.Secondary, priority: -1);
		}

		public static void AddToolbarItem(Page page, ToolbarItem item)
		{
			// Matching is by Text alone, so a second item also named "Cart" is ignored even if its
			// action differs.
			if (!page.ToolbarItems.Any((t) => t.Text == item.Text))
			{
				page.ToolbarItems.Add(item);
			}
		}

		internal static void AddChatItem(Page page)
		{
			var chatItem = BuildChatToolbarItem();
			if (!page.ToolbarItems.Any((t) => t.Text == chatItem.Text))
			{
				page.ToolbarItems.Add(chatItem);
			}
		}

		public static void RemoveToolbarItem(Page page, ToolbarItem item)
		{
			if (page.ToolbarItems.Any((t) => t.Text == item.Text))
			{
				page.ToolbarItems.Remove(item);
			}
		}
	}
}
