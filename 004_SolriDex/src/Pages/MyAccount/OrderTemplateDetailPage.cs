/*
 * Shows an order template's lines in a pull-to-refresh list and lets the user add the chosen
 * quantities to the cart or start a quick checkout. A page built from a header loads its detail at
 * once. A page built from an id waits for OnNavigatedTo, fetches the template list, finds the
 * matching header and then loads the detail. Loaded lines are wrapped in containers in ItemSource,
 * and their selected quantities feed the cart, queue and checkout payloads. Without internet
 * access, both actions go to the offline queue instead of the API.
 */
using Acr.UserDialogs;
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
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages.MyAccount
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderTemplateDetailPage : FirebaseContentPage, IPageNavigation
	{
		private OrderTemplateHeader Header { get; set; }
		private ListView ItemListView { get; set; }
		private ObservableCollection<OrderTemplateDetailContainer> ItemSource { get; set; }
		private OrderTemplateDetailModel OrderTemplateDetail { get; set; }
		/// <summary>
		/// Set only by the id constructor; it makes OnNavigatedTo fetch the template, since Header
		/// is still unset.
		/// </summary>
		private bool GetById { get; set; }
		private long OrderTemplateId { get; set; }

		public OrderTemplateDetailPage(string templateId, string templateName) : base("MyAccount-OrderTemplateDetail", templateId)
		{
			Title = templateName;
			GetById = true;
			Init();
			// Assigned after Init, but it is first read in OnNavigatedTo. Convert.ToInt64 throws
			// if templateId is not numeric.
			OrderTemplateId = Convert.ToInt64(templateId);
		}

		public OrderTemplateDetailPage(OrderTemplateHeader header)
		{
			Title = header.Name;
			Header = header;
			Init();
			GetDetail();
		}

		private void Init()
		{
			ToolbarHelper.Initialize(this);
			InitializeComponent();
			ItemSource = new ObservableCollection<OrderTemplateDetailContainer>();
			// The list is built in code and inserted at index 0, so it sits above the XAML content
			// of MainStackLayout. Pull-to-refresh reruns GetDetail, which clears IsRefreshing when
			// it finishes.
			ItemListView = new ListView
			{
				ItemTemplate = DataTemplateHelper.GetOrderTemplateDetailTemplate(),
				ItemsSource = ItemSource,
				HasUnevenRows = true,
				VerticalOptions = LayoutOptions.FillAndExpand,
				IsPullToRefreshEnabled = true,
				RefreshCommand = new Command(GetDetail)
			};
			ItemListView.ItemSelected += ItemListView_ItemSelected;
			MainStackLayout.Children.Insert(0, ItemListView);
			AddToCartButton.Clicked += AddToCartButton_Clicked;
		}

		private void HandleQuickCheckoutSetup()
		{
			// Needs both Header and OrderTemplateDetail to be loaded. All three conditions must
			// hold for the button to appear.
			if (Header.AllowQuickCheckout && OrderTemplateDetail.IsQuickCheckoutPermitted && !StorageHelper.GetIsRetail())
			{
				var quickCheckoutButton = new CustomButton()
				{
					Style = StyleHelper.GetStyle("ButtonPrimary"),
					Text = "Quick Checkout",
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Margin = new Thickness(10),
					CustomCornerRadius = RadiusType.None
				};
				if (Device.RuntimePlatform == Device.iOS)
				{
					quickCheckoutButton.Padding = new Thickness(0, 30);
				}
				quickCheckoutButton.Clicked += QuickCheckoutButton_Clicked;
				// Placed in column 1, row 0 of the ButtonStack grid.
				ButtonStack.Children.Add(quickCheckoutButton, 1, 0);
			}
		}

		private void ItemListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (sender is ListView view)
			{
				// Clearing the selection keeps rows from staying highlighted when tapped.
				view.SelectedItem = null;
			}
		}

		private async void AddToCartButton_Clicked(object sender, EventArgs e)
		{
			if (CanAddItems())
			{
				// Includes every line, even those with quantity zero, unlike BuildQueueableItems.
				// The query is lazy, so the API call and LogFirebaseEvent each enumerate it again.
				var cartAdds = ItemSource.Select(l => new OrderTemplateAddCartItem
				{
					OrderQuantity = l.SelectedQuantity,
					PartNo = l.Item.PartNo,
					UOM = l.Item.UOM
				});
				if (Connectivity.NetworkAccess == NetworkAccess.Internet)
				{
					PopupHelper.ShowLoader("Adding to Cart...");
					var response = await ApiHelper.CurrentAccess.AddOrderTemplateItemsToCart(cartAdds);
					await PopupHelper.HideLoader();
					if (response != null)
					{
						if (response.IsSuccess)
						{
							MessageHelper.ShortToast("Items Successfully Added to Cart.", ToastPosition.Bottom);
							LogFirebaseEvent(FirebaseHelper.EventTypes.Add_To_Cart, cartAdds);
						}
						else
						{
							await PopupHelper.Alert(response.ErrorInfo);
						}
					}
					else
					{
						await PopupHelper.Alert("There was an error adding the items to the cart.\n\nPlease try again, or contact us for assistance.");
					}
				}
				else
				{
					// The builder is passed as a delegate, so the queue reads the current
					// quantities when it invokes it.
					await OfflineQueueHelper.Enqueue(QueueTypes.AddToCart, AddedFromLocations.OrderTemplate, $"OT {Header.Name}", BuildQueueableItems, "Successfully queued Add To Cart", "There was an error adding the items to the queue.");
				}
			}
			else
			{
				await PopupHelper.Alert("Cart quantity cannot be zero.");
			}
		}

		private bool CanAddItems()
		{
			// True when at least one line has a positive quantity, so an empty list gives false.
			return ItemSource.Any(l => l.SelectedQuantity > 0);
		}

		private async void GetOrderTemplate(long templateId)
		{
			var templates = await ApiHelper.CurrentAccess.GetOrderTemplates();
			string error = "Could not load Order Template.";
			if (templates != null)
			{
				// Matches on UID. A loaded list without the id is treated as a lack of access.
				var header = templates.FirstOrDefault(t => t.UID == templateId);
				if (header != null)
				{
					Header = header;
					error = string.Empty;
					GetDetail();
				}
				else
				{
					error = "You don't have access to this template.";
				}
			}
			// error is emptied only on a match, so null templates keep the default "Could not
			// load" message.
			if (!error.IsNullOrEmpty())
			{
				await NavigationHelper.HandlePageFailure(error);
			}
		}

		private async void GetDetail()
		{
			// Both a null detail and a detail with zero lines show NoneFound.
			OrderTemplateDetail = await MyAccountHelper.GetOrderTemplate(Header.UID);
			Loader.IsVisible = false;
			if (OrderTemplateDetail != null && OrderTemplateDetail.Lines.Count() > 0)
			{
				HandleQuickCheckoutSetup();
				FillInfo(OrderTemplateDetail.Lines);
				MainStackLayout.IsVisible = true;
				NoneFound.IsVisible = false;
			}
			else
			{
				MainStackLayout.IsVisible = false;
				NoneFound.IsVisible = true;
			}
			ItemListView.IsRefreshing = false;
		}

		private async void QuickCheckoutButton_Clicked(object sender, EventArgs e)
		{
			if (CanAddItems())
			{
				// An account flagged as missing terms is stopped here, before either the online or
				// the queued path.
				if (!OrderTemplateDetail.PreventQuickCheckoutMissingTerms)
				{
					if (Connectivity.NetworkAccess == NetworkAccess.Internet)
					{
						await NavigationHelper.PushAsync(new OrderTemplateQuickCheckoutSummaryPage(Header.UID, BuildItemsWithQtys()));
					}
					else
					{
						await OfflineQueueHelper.Enqueue(QueueTypes.QuickCheckout, AddedFromLocations.OrderTemplate, $"OT {Header.Name}", BuildQueueableItems, "Successfully queued Quick Checkout", "There was an error adding the Quick Checkout to the queue.", null, Header.UID);
					}
				}
				else
				{
					await PopupHelper.Alert("Your account is not configured to allow purchasing On Account.");
				}
			}
			else
			{
				await PopupHelper.Alert("Cart quantity cannot be zero.");
			}
		}

		private IEnumerable<QueueableItem> BuildQueueableItems()
		{
			return ItemSource.Select(i => new QueueableItem
			{
				PartNo = i.Item.PartNo,
				Quantity = i.SelectedQuantity,
				UOM = i.Item.UOM,
				PriceDisplay = i.Item.PricingString,
				Description = i.Item.PartDescription
			}).Where(i => i.Quantity > 0);
		}

		/// <summary>
		/// Writes SelectedQuantity into each item's DefaultOrderQty in place and keeps lines with
		/// quantity zero.
		/// </summary>
		private IEnumerable<OrderTemplateItemDetail> BuildItemsWithQtys()
		{
			List<OrderTemplateItemDetail> items = new List<OrderTemplateItemDetail>();
			foreach (var item in ItemSource)
			{
				var detail = item.Item;
				detail.DefaultOrderQty = item.SelectedQuantity;
				items.Add(detail);
			}
			return items;
		}

		private void FillInfo(IEnumerable<OrderTemplateItemDetail> lines)
		{
			// Clearing first makes a refresh replace the rows instead of appending to them.
			ItemSource.Clear();
			foreach (var line in lines)
			{
				ItemSource.Add(new OrderTemplateDetailContainer(line));
			}
		}

		public override void OnNavigatedTo(Controls.NavigationEventArgs args)
		{
			base.OnNavigatedTo(args);
			if (GetById)
			{
				// Reloads on first navigation, and on returning from the barcode scanning or login
				// pages; other back navigations keep the loaded data.
				switch (args.NavigationMode)
				{
					case Controls.NavigationMode.Back:
						var pageType = args.Page.GetType();
						if (pageType == typeof(BarcodeScanningPage) || pageType == typeof(LoginPage))
						{
							GetOrderTemplate(OrderTemplateId);
						}
						break;
					case Controls.NavigationMode.New:
						GetOrderTemplate(OrderTemplateId);
						break;
				}
			}
		}
	}
}
