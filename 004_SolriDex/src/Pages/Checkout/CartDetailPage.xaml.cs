using System.Collections.Generic;
using ApiModels;
using SolriDex.Controls;
using SolriDex.Helpers;
using SolriDex.Pages.Products;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages.Checkout
{
	/// <summary>
	/// Read-only record of one past web cart, opened from My Orders: header, ship-to address, lines
	/// and totals.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CartDetailPage : FirebaseContentPage
	{
		#region Properties

		private long CartNumber { get; set; }

		#endregion

		public CartDetailPage(long cartNumber) : base("MyAccount-CartDetail", cartNumber.ToString())
		{
			CartNumber = cartNumber;
			Title = "Cart - " + cartNumber;

			// Must run before GetCartData, because FillCartData writes to the named elements.
			InitializeComponent();

			GetCartData();
		}

		#region Data

		/// <summary>
		/// A constructor cannot await, so the load runs fire-and-forget while the Loader shows.
		/// </summary>
		private async void GetCartData()
		{
			var cart = await ApiHelper.CurrentAccess.GetCartDetail(CartNumber);
			FillCartData(cart);
		}

		private async void FillCartData(CartDetailModel cart)
		{
			// A missing cart or header goes to the failure handler, and MainLayout stays hidden.
			if (cart != null && cart.CartHeader != null)
			{
				var header = cart.CartHeader;

				CartNumberLabel.Text = cart.CartNo.ToString();
				PONumberLabel.Text = header.PONumber;
				ShipToAddressLabel.Text = header.ShipAddress.FormatAddressMultiline();
				OrderDateLabel.Text = header.OrderDate.ToLongDateString() + ", " +
									  header.OrderDate.ToShortTimeString();

				if (!header.SpecialInstr.IsNullOrEmpty())
				{
					ShipInstructionLabel.Text = header.SpecialInstr;
					ShipInstructionsStack.IsVisible = true;
				}

				if (cart.CartLines != null)
				{
					foreach (var line in cart.CartLines)
					{
						// Quantity reads "3/EA" when a UOM is set and "3" otherwise; the price is
						// the unit price in the current culture's currency format.
						MyAccountHelper.InsertItemRow(DetailGrid, line.PartNo,
							line.OrderQty + line.ItemUOM.IfNotNullOrEmpty(() => "/" + line.ItemUOM), line.Price.ToString("C"),
							line.PartDesc,
							new Command(async () =>
							{
								await NavigationHelper.PushAsync(new SkuDetailPage(
									new SimpleSku
									{
										PartNo = line.PartNo,
										AppDesc = line.PartDesc
									},
									true, AddedFromLocations.Orders));
							}));
					}
				}

				SubTotalLabel.Text = cart.CartSubTotal.ToString("C");
				TotalLabel.Text = cart.CartTotal.ToString("C");

				MainLayout.IsVisible = true;
				LogFirebaseEvent(FirebaseHelper.EventTypes.View_Cart_Record,
					new Dictionary<string, string>
					{
						{"CartNumber", cart.CartNo.ToString()},
						{"PONumber", header.PONumber}
					}
				);
			}
			else
			{
				await NavigationHelper.HandlePageFailure("Failed to retrieve Cart Details.", true);
			}

			// Runs on both paths, so the spinner never outlives the load.
			Loader.IsVisible = false;
		}

		#endregion
	}
}
