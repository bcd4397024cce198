/*
 * Shows and edits the shopping cart: it loads the cart from the API, builds one item view per
 * line, and keeps a coupon, a shipping estimate and a price estimate in step with it. The Cart,
 * Coupon and Shipping properties are shared state. Each change to them ends in
 * CheckoutEstimate.UpdatePriceDisplays, and the estimate view shows the result. LoadCart must fill
 * Cart before the menu, coupon, shipping or checkout handlers use it. Line edits change only the
 * local Cart until UpdateCart saves them.
 */
using System;
using System.Linq;
using SolriDex.Controls;
using SolriDex.Controls.Products;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages.Checkout
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CartPage : FirebaseContentPage, IPageNavigation
	{
		/// <summary>
		/// Two-way bindable flag. It becomes true only after LoadCart finds a cart with lines, and
		/// the menu does nothing while it is false.
		/// </summary>
		public static readonly BindableProperty CheckoutEnabledProperty = BindableProperty.Create(
			nameof(CheckoutEnabled),
			typeof(Boolean),
			typeof(CartPage),
			false,
			BindingMode.TwoWay);

		public Boolean CheckoutEnabled
		{
			get { return (Boolean)GetValue(CheckoutEnabledProperty); }
			set { SetValue(CheckoutEnabledProperty, value); }
		}

		/// <summary>
		/// Marks line edits not yet saved to the server. A line update sets it, and LoadCart or a
		/// successful UpdateCart clears it.
		/// </summary>
		public static readonly BindableProperty IsEditedProperty = BindableProperty.Create(
			nameof(IsEdited),
			typeof(Boolean),
			typeof(CartPage),
			false,
			BindingMode.TwoWay);

		public Boolean IsEdited
		{
			get { return (Boolean)GetValue(IsEditedProperty); }
			set { SetValue(IsEditedProperty, value); }
		}

		/// <summary>
		/// Last coupon result. Null or a coupon that is not Usable shows the add button instead of
		/// the remove button.
		/// </summary>
		public ApiModels.CouponReturn Coupon { get; set; }
		
		private ApiModels.ShopCart Cart { get; set; }
		private ApiModels.ShipChargeModel Shipping { get; set; }
		
		/// <summary>
		/// Built with the site's price decimals and shared with EstimateView, so every
		/// UpdatePriceDisplays call here redraws the estimate on screen.
		/// </summary>
		private readonly CheckoutEstimateModel CheckoutEstimate;
		private CheckoutEstimate EstimateView { get; set; }

		/// <summary>
		/// Stops repeated taps from stacking a second coupon popup while one is open.
		/// </summary>
		private Boolean CouponPopupOpen { get; set; }
		
		public CartPage()
		{
			// Binding to the page itself lets the XAML read CheckoutEnabled and IsEdited directly.
			BindingContext = this;

			Icon = "ic_shopping_cart.png";
			Title = "Shopping Cart";

			ToolbarHelper.Initialize(this, false, false, Menu_Clicked);

			var siteSettings = StorageHelper.GetSiteSettings();

			CheckoutEstimate = new CheckoutEstimateModel(siteSettings.PriceDecimals);

			InitializeComponent();

			// Must follow InitializeComponent, because CartEstimateContainer only exists once the
			// XAML has loaded.
			EstimateView = new CheckoutEstimate(CheckoutEstimate, true);

			CartEstimateContainer.Content = EstimateView;
			
			CheckoutButton.Clicked += CheckoutButton_Clicked;
			EstimateShippingButton.Clicked += EstimateShippingButton_Clicked;
			AddCouponButton.Clicked += AddCouponButton_Clicked;
			RemoveCouponButton.Clicked += RemoveCouponButton_Clicked;
			UpdateCartButton.Clicked += UpdateCartButton_Clicked;
		}
		
		private async void Menu_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (CheckoutEnabled)
				{
					var actions = new System.Collections.Generic.List<string> { "Checkout", "Update Cart", "Clear Cart" };

					// Express checkout is offered only when the server allows it for this cart.
					if (Cart.ShowExpressCheckout)
						actions.Insert(1, "Express Checkout");

					var action = await DisplayActionSheet("Menu", "Cancel", null, actions.ToArray());

					// The chosen action runs on the main thread because it shows popups, reloads
					// views and pushes pages.
					Device.BeginInvokeOnMainThread(async () =>
					{
						switch (action)
						{
							case "Clear Cart":

								var confirmClear = await PopupHelper.Confirm("Are you sure you want to clear your cart?");

								if(confirmClear)
								{
									// The coupon is cleared locally first, so the coupon buttons
									// reset and prices are redone before the server reset.
									Coupon = null;
									HandleNewCoupon(Coupon);

									PopupHelper.ShowLoader("Clearing Cart...");

									var response = await ApiHelper.CurrentAccess.ResetCart();
									// The cart reloads even when the reset failed, so the view
									// matches whatever the server now holds.
									await LoadCart();

									await PopupHelper.HideLoader();

									if (!response.IsSuccess)
									{
										await PopupHelper.Alert("Failed to clear cart.\n\nPlease try again, or contact us for assistance.");
									}
								}
								break;
							case "Checkout":
								HandleCheckout();
								break;
							case "Express Checkout":
								HandleCheckout(true);
								break;
							case "Update Cart":
								await UpdateCart();
								break;
						}
					});
					
				}
			}
			catch (Exception ex)
			{
				ex.Log(nameof(CartPage), nameof(Menu_Clicked));
			}
		}

		private void UpdateCartButton_Clicked(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				await UpdateCart();
			});
		}

		private async void RemoveCouponButton_Clicked(object sender, EventArgs e)
		{
			// The local coupon is cleared after the delete call returns, then buttons and prices
			// follow through HandleNewCoupon.
			await ApiHelper.CurrentAccess.DeleteCoupon();
			Coupon = null;
			HandleNewCoupon(Coupon);
		}

		private async void AddCouponButton_Clicked(object sender, EventArgs e)
		{
			if (!CouponPopupOpen)
			{
				CouponPopupOpen = true;

				var couponView = new Views.Checkout.CartAddCouponPopupView();

				var dialog = couponView.GetInputAlertDialog<ApiModels.CouponReturn>();
				dialog.Appearing += (viewSender, args) =>
				{
					couponView.OnAppearing();
				};

				couponView.SendCouponInfo += (vSender, couponInfo) =>
				{
					dialog.PageClosedTaskCompletionSource.SetResult(couponInfo);
				};

				await PopupHelper.AddPopup(dialog, true);

				// Waits until the popup view raises SendCouponInfo, which completes this task.
				// Only then is the popup removed and the coupon applied.
				Coupon = await dialog.PageClosedTask;

				await PopupHelper.RemovePopup(dialog, true);

				HandleNewCoupon(Coupon);

				CouponPopupOpen = false;
			}
		}
		
		private async void EstimateShippingButton_Clicked(object sender, EventArgs e)
		{
			// The popup gets the current Cart to estimate against, and whatever it sends back
			// replaces Shipping.
			var shippingView = new Views.Checkout.CartEstimateShippingPopupView(Cart);

			var dialog = shippingView.GetInputAlertDialog<ApiModels.ShipChargeModel>();
			dialog.Appearing += (viewSender, args) =>
			{
				shippingView.OnAppearing();
			};

			shippingView.SendShippingInfo += (vSender, shippingInfo) =>
			{				
				dialog.PageClosedTaskCompletionSource.SetResult(shippingInfo);
			};

			await PopupHelper.AddPopup(dialog, true);

			Shipping = await dialog.PageClosedTask;

			await PopupHelper.RemovePopup(dialog, true);

			CheckoutEstimate.UpdatePriceDisplays(Cart, Coupon, Shipping);
		}

		/// <summary>
		/// Toggles the coupon buttons, tells every item view about the coupon, then reprices.
		/// Pricing reads the Coupon property rather than the parameter, so callers set Coupon
		/// before calling.
		/// </summary>
		private void HandleNewCoupon(ApiModels.CouponReturn coupon)
		{
			if (coupon != null && coupon.Usable)
			{
				AddCouponButton.IsVisible = false;
				RemoveCouponButton.Text = "Remove Coupon: " + coupon.CouponCode;
				RemoveCouponButton.IsVisible = true;
			}
			else
			{
				AddCouponButton.IsVisible = true;
				RemoveCouponButton.IsVisible = false;
			}

			foreach (var item in CartItemList.Children)
			{
				// The cast holds because CartItemList is filled only with views from
				// GetCartItemView.
				var cartItem = (Views.Checkout.CartItemView)item;

				cartItem.CouponApplied(coupon);
			}

			CheckoutEstimate.UpdatePriceDisplays(Cart, Coupon, Shipping);
		}

		private void CheckoutButton_Clicked(object sender, EventArgs e)
		{
			HandleCheckout();
		}

		private void HandleCheckout(bool express = false)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				// Unsaved edits are saved first. UpdateCart reloads Cart, so the checks below see
				// the saved cart.
				if (IsEdited)
				{
					await UpdateCart();
				}

				// Checks run in order: missing or invalid lines or a server block, then the
				// minimum order, then an optional password prompt. For example, a
				// MinimumOrderValue of 50 with an EstimatedTotal of 42.10 stops here, with the
				// minimum shown in the current culture's currency format.
				if (Cart.PreventCheckout || Cart.Lines == null || Cart.Lines.Count() == 0 || Cart.Lines.Any(l => l.IsInvalid) == true)
				{
					await PopupHelper.Alert("There are items in your cart that are no longer available for purchase. Remove these items to proceed.", "Items Not Available");
				}
				else if (Cart.MinimumOrderValue > CheckoutEstimate.EstimatedTotal)
				{
					await PopupHelper.Alert("Minimum order is " + Cart.MinimumOrderValue.ToString("C") + ". Add items to the cart to proceed.", "Min Order");
				}
				else
				{
					var preferences = StorageHelper.GetAppPreferences();

					// Logged-in users who chose to require a password must pass the login dialog.
					// If the dialog returns false, nothing opens.
					if (StorageHelper.GetIsLoggedIn() && preferences.RequirePasswordOnCheckout)
					{
						if (await AccountHelper.OpenLoginDialogBool())
						{
							OpenCheckout();
						}
					}
					else
					{
						OpenCheckout();
					}

					void OpenCheckout()
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							// Express checkout has no shipping or billing step, so only the PO is
							// asked for; a cancelled prompt gives null and opens nothing.
							if (express)
							{
								var poNumber = await PopupHelper.GetTextInput("PO Number", "Express Checkout", string.Empty, "Continue", "Cancel", false);
								if (poNumber != null)
									await NavigationHelper.PushAsync(new ExpressCheckoutPage(poNumber));
								return;
							}

							// The chosen shipping option is found by SelectedUid in the last
							// estimate. Null is passed when no estimate was made or nothing
							// matches.
							await NavigationHelper.PushAsync(new CheckoutPage(Shipping?.ShipOptions?.Find(s => s.Uid == Shipping?.SelectedUid)));

							LogFirebaseEvent(FirebaseHelper.EventTypes.Checkout_Started, new System.Collections.Generic.Dictionary<string, string> {{ "CartNumber", Cart.CartNumber.ToString()}});
						});
					}
				}
			});
		}

		/// <summary>
		/// Runs on the main thread and shows the loader. Coupon is cleared locally only, not on the
		/// server.
		/// </summary>
		private void ResetCartView()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				CartItemList.Children.Clear();
				CheckoutEstimate.ResetPrices();
				Coupon = null;
				ItemLoader.IsVisible = true;
				NoItemsInCartLabel.IsVisible = false;
				CheckoutEnabled = false;
			});
		}

		/// <summary>
		/// With loadQuietly the existing item views are kept and updated in place, avoiding the
		/// loader and a full rebuild. Otherwise the view is reset and rebuilt from the fetched
		/// lines.
		/// </summary>
		private async System.Threading.Tasks.Task LoadCart(Boolean loadQuietly = false)
		{
			if (!loadQuietly)
				ResetCartView();


			Device.BeginInvokeOnMainThread(() =>
			{
				IsEdited = false;
			});


			long cartNumber = await ApiHelper.CurrentAccess.GetCartNumber();

			// A cart number of zero or less means there is no cart, so the empty-cart label is
			// shown.
			if (cartNumber <= 0)
			{
				ResetCartView();

				Device.BeginInvokeOnMainThread(() =>
				{
					ItemLoader.IsVisible = false;
					NoItemsInCartLabel.IsVisible = true;
				});
				
				return;
			}

			Cart = await ApiHelper.CurrentAccess.GetCart(cartNumber);

			// A failed fetch leaves checkout disabled and ends with an error alert.
			if (Cart == null)
			{
				ItemLoader.IsVisible = false;
				CheckoutEnabled = false;

				await PopupHelper.Alert("Failed to retrieve cart.\n\nPlease try again.", "Error");

				return;
			}

			if(!Cart.CartDisclaimer.IsNullOrEmpty())
			{
				CartMessageContainer.IsVisible = true;

				var fontStyle = "html { font-family:Arial,san-serif; }";

				// The disclaimer HTML is wrapped with a font style so it renders in a sans-serif
				// font inside the web view.
				CartMessageView.Source = new HtmlWebViewSource { Html = WebViewHelper.GetWebiewContent(Cart.CartDisclaimer, fontStyle) };
			}

			CouponStackLayout.IsVisible = Cart.EnableCoupons;

			if (Cart.Lines.Count() == 0)
			{
				Device.BeginInvokeOnMainThread(() => {
					NoItemsInCartLabel.IsVisible = true;
					ItemLoader.IsVisible = false;
				});
			}
			else
			{
				CheckoutEstimate.UpdatePriceDisplays(Cart, Coupon, Shipping);
				
				Device.BeginInvokeOnMainThread(() =>
				{
					ItemLoader.IsVisible = false;
					CheckoutEnabled = true;
				});

				// Each server line replaces the view with the same ID at the same index, so the
				// list order is kept. A line with no matching view is appended at the end.
				if (loadQuietly)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						foreach (var cartLine in Cart.Lines)
						{
							//Check if already included

							Boolean included = false;

							for (int i = 0; i < CartItemList.Children.Count(); i++)
							{
								var child = CartItemList.Children[i];
							
								var cartItem = (Views.Checkout.CartItemView)child;

								if (cartItem.ShopCartLine.ID == cartLine.ID)
								{
									included = true;

									CartItemList.Children.RemoveAt(i);

									CartItemList.Children.Insert(i, GetCartItemView(cartLine));

									break;
								}
							}

							if (!included)
							{
								CartItemList.Children.Add(GetCartItemView(cartLine));
							}
						}
					});
				}
				else
				{
					CartItemList.Children.Clear();

					foreach (var cartLine in Cart.Lines)
					{
						CartItemList.Children.Add(GetCartItemView(cartLine));
					}
				}
			}
		}

		private Views.Checkout.CartItemView GetCartItemView(ApiModels.ShopCartLineModel line)
		{
			var cartLine = new Views.Checkout.CartItemView
			{
				ShopCartLine = line,
			};

			// A line edit only updates the local Cart and prices. Saving waits for UpdateCart, and
			// IsEdited records that a save is pending.
			cartLine.UpdatedLine += (sender, updatedLine) =>
			{
				UpdateCartLine(updatedLine);

				Device.BeginInvokeOnMainThread(() =>
				{
					IsEdited = true;
				});
			};

			cartLine.DeleteLine += async (sender, id) =>
			{
				var confirmDelete = await PopupHelper.Confirm("Are you sure you want to delete this item from your cart?", "Delete Item", "Delete", "Cancel");

				if (confirmDelete)
				{
					// The view and the local line are removed only after the server confirms the
					// delete, so a failure leaves both in place.
					var response = await ApiHelper.CurrentAccess.DeleteCartLineItem(id);

					if (response != null && response.IsSuccess)
					{
						NavigationHelper.UpdateCartItemCount();

						CartItemList.Children.Remove(cartLine);

						// After the filter, Cart.Lines is a lazy LINQ query over the previous
						// sequence rather than a new list.
						Cart.Lines = Cart.Lines.Where(l => l.ID != id);

						// Removing the last line resets the cart on the server and reloads, which
						// shows the empty-cart state.
						if (Cart.Lines.Count() == 0)
						{
							Device.BeginInvokeOnMainThread(async () =>
							{
								PopupHelper.ShowLoader("Resetting Cart...");

								await ApiHelper.CurrentAccess.ResetCart();
								await LoadCart();

								await PopupHelper.HideLoader();
							});
						}
						else
						{
							CheckoutEstimate.UpdatePriceDisplays(Cart, Coupon, Shipping);
						}
					}
					else
					{
						await PopupHelper.Alert("The item failed to delete, please check your connection and try again.\n\nIf the issue persists, please contact us for assistance.", "Failed to delete", "Close");
					}
				}
			};

			return cartLine;
		}

		private async System.Threading.Tasks.Task UpdateCart()
		{
			PopupHelper.ShowLoader("Saving Cart...");

			// The whole Cart is sent, including every local line edit.
			var response = await ApiHelper.CurrentAccess.UpdateCartData(Cart);

			var message = "Failed to update cart";

			if (response != null && response.IsSuccess)
			{
				NavigationHelper.UpdateCartItemCount();
				message = "Successfully updated cart";
				IsEdited = false;
			}

			await PopupHelper.HideLoader();

			MessageHelper.ShortToast(message);

			// The cart reloads quietly whether or not the save worked, so item views show server
			// values.
			await LoadCart(true);

			if (Coupon != null && Coupon.Usable)
			{
				// The coupon is applied again after the save, so its discount is worked out
				// against the saved cart.
				Coupon = await ApiHelper.CurrentAccess.ApplyCoupon(Coupon.CouponCode);

				if (Coupon != null)
				{
					HandleNewCoupon(Coupon);
				}
			}
		}
		
		/// <summary>
		/// Works on a copied list and replaces the first line with a matching ID. With no match,
		/// the lines stay as they were, apart from being copied.
		/// </summary>
		private void UpdateCartLine(ApiModels.ShopCartLineModel line)
		{
			var lines = Cart.Lines.ToList();

			for (int i = 0; i < lines.Count(); i++)
			{
				if (lines[i].ID == line.ID)
				{
					lines[i] = line;

					break;
				}
			}

			Cart.Lines = lines;

			CheckoutEstimate.UpdatePriceDisplays(Cart, Coupon, Shipping);
		}

		public override async void OnNavigatedTo(Controls.NavigationEventArgs args)
		{
			base.OnNavigatedTo(args);

			switch (args.NavigationMode)
			{
				case NavigationMode.Back:
					// Coming back from InventoryDetailPage keeps the current view. Any other back
					// navigation reloads the cart in full.
					if(args.Page.GetType() != typeof(Products.InventoryDetailPage))
						await LoadCart();
					break;
				case NavigationMode.New:
					await RefreshCart();
					break;
				case NavigationMode.Tabbed:
					// A tab switch onto a page with pushed pages above the root pops to the root
					// instead of refreshing here.
					if(Navigation.NavigationStack.Count > 1)
					{
						await NavigationHelper.PopToRootAsync();
					}
					else
					{
						await RefreshCart();
					}
					break;
			}

			async System.Threading.Tasks.Task RefreshCart()
			{
				// A refresh drops any server-side coupon before loading, so a newly opened cart
				// starts with no coupon.
				await ApiHelper.CurrentAccess.DeleteCoupon();
				await LoadCart();

				if(Cart != null)
					LogFirebaseEvent(FirebaseHelper.EventTypes.View_Cart, new System.Collections.Generic.Dictionary<string, string> { { "CartNumber", Cart.CartNumber.ToString() } });
			}

			// Runs on every arrival, after any awaited reload above has finished.
			NavigationHelper.UpdateCartItemCount();
		}
	}
}
