/*
 * Runs a checkout carousel whose steps are shipping, billing, review and complete. It gathers each
 * step's return data into one FinishCheckoutInput that is shared with the step views. Subclasses
 * build the step views, set CheckoutData and wire the view events to the protected handlers here.
 * Moving forward through SetStep validates and harvests each step passed on the way.
 * FinishedCheckout stops SetStep navigation after a successful order until the complete step sends
 * the user back to review.
 */
using ApiModels;
using System;
using System.Linq;
using SolriDex.Controls;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Models.Checkout;
using SolriDex.Views;
using SolriDex.Views.Checkout;
using Xamarin.Forms;

namespace SolriDex.Pages.Checkout
{
	public abstract class CheckoutBasePage : CarouselBasePage
	{
		/// <summary>
		/// CheckoutProgress and FinishedCheckout alias the base members Progress and Finished, so
		/// setting them changes the base carousel's state directly.
		/// </summary>
		protected ProgressBar CheckoutProgress { get => Progress; set => Progress = value; }
		protected FinishCheckoutInput FinishCheckoutData { get; set; }
		protected CheckoutModel CheckoutData { get; set; }
		protected CheckoutShippingStepView ShippingStepView { get; set; }
		protected CheckoutBillingStepView BillingStepView { get; set; }
		protected CheckoutReviewStepView ReviewStepView { get; set; }
		protected CheckoutCompleteStepView CompleteStepView { get; set; }
		protected bool FinishedCheckout { get => Finished; set => Finished = value; }
		protected Controls.Products.CheckoutEstimateModel CheckoutEstimate { get; set; }
		/// <summary>
		/// Index of Review among the constructor's steps; it stays 0 when no Review step is given,
		/// so it is 2 for CheckoutPage and 0 for ExpressCheckoutPage.
		/// </summary>
		private int ReviewStepIndex { get; set; }

		/// <summary>
		/// The order of steps fixes the carousel indices, and their enum names are passed to the
		/// base constructor.
		/// </summary>
		public CheckoutBasePage(string title, string loaderText, string className, params Steps[] steps) : base
			(
				title,
				className,
				steps.Select(s => s.ToString()),
				loaderText
			)
		{
			ToolbarHelper.Initialize(this);

			// If Review were listed twice, the last index found would win.
			for (var i = 0; i < steps.Length; i++)
			{
				if (steps[i] == Steps.Review)
				{
					ReviewStepIndex = i;
				}
			}

			var settings = StorageHelper.GetSiteSettings();
			FinishCheckoutData = new FinishCheckoutInput();
			// The estimate is built with the site's PriceDecimals from stored settings before any
			// step view exists, so every view can share it.
			CheckoutEstimate = new Controls.Products.CheckoutEstimateModel(settings.PriceDecimals);
		}

		protected async void View_SpendingLimitDetailAlert(object source)
		{
			await PopupHelper.Alert(CheckoutData.SpendingLimitInfo.OverlimitMessage, "Cart Exceeds Limit", "Close");
		}

		protected void View_ContinueToBillingStep(object source, CheckoutShippingStepReturn returnObj)
		{
			// Data is recorded before the move, so the next step sees the updated address or
			// payment.
			UpdateData(returnObj);
			NextStep();
		}

		protected void View_ContinueToReviewStep(object source, CheckoutBillingStepReturn returnObj)
		{
			UpdateData(returnObj);
			NextStep();
		}

		/// <summary>
		/// Moving to the complete step is queued on the main thread, while the finished flag and
		/// cart count are set at once; NextStep skips SetStep, so FinishedCheckout does not block it.
		/// </summary>
		protected async void View_ContinueToCompleteStep(object source, CheckoutReviewStepReturn returnObj)
		{
			var response = returnObj.Response;

			if (response.Success)
			{
				Device.BeginInvokeOnMainThread(() => NextStep());
				FinishedCheckout = true;
				NavigationHelper.UpdateCartItemCount();
			}
			else
			{
				// HTML is stripped from the server's message, and a generic text is used when it
				// is empty; the page stays on the review step.
				await PopupHelper.Alert(response.Info.ScrubHtml().IfNullOrEmpty("Please contact us if this issue persists."), "Failed to complete checkout", "Close");
			}
		}

		protected void UpdateData(CheckoutShippingStepReturn returnObj)
		{
			CheckoutData.Head.ShipAddress = returnObj.Address;
			// Only the container is created here; the address reaches SelectedAddress later
			// through the billing overload, so shipping data must be applied before billing data.
			FinishCheckoutData.CheckoutData = FinishCheckoutData.CheckoutData ?? new CheckoutDataInput();
		}

		protected void UpdateData(CheckoutBillingStepReturn returnObj)
		{
			FinishCheckoutData.CCData = returnObj.CCData;
			// Every field is reassigned on each call, so running the billing step again replaces
			// all earlier values; fields the steps never supply are reset to fixed values.
			FinishCheckoutData.CheckoutData = FinishCheckoutData.CheckoutData ?? new CheckoutDataInput();
			FinishCheckoutData.CheckoutData.AddAddressToAccount = false;
			FinishCheckoutData.CheckoutData.BrowserInfo = null;
			FinishCheckoutData.CheckoutData.CarrierInfo = null;
			FinishCheckoutData.CheckoutData.CartNo = CheckoutData.CartNo;
			FinishCheckoutData.CheckoutData.CreateNewAccount = false;
			FinishCheckoutData.CheckoutData.CustomerHeaderFields = null;
			FinishCheckoutData.CheckoutData.Email = returnObj.Email;
			FinishCheckoutData.CheckoutData.Password = null;
			FinishCheckoutData.CheckoutData.PickupLocation = returnObj.PickupLocationData;
			FinishCheckoutData.CheckoutData.PO = returnObj.PO;
			FinishCheckoutData.CheckoutData.SaveAddress = false;
			FinishCheckoutData.CheckoutData.SelectedAddress = CheckoutData.Head.ShipAddress;
			FinishCheckoutData.CheckoutData.SelectedPmtType = returnObj.Payment;
			FinishCheckoutData.CheckoutData.SelectedShipMethod = returnObj.SelectedShipMethod;
			FinishCheckoutData.CheckoutData.ShipComplete = returnObj.ShipComplete;
			FinishCheckoutData.CheckoutData.ShipInstruction = returnObj.ShipInstruction;
			FinishCheckoutData.CheckoutData.UsersName = CheckoutData.UsersName;
			// Tax is copied from the estimate as it stands when billing data is taken.
			FinishCheckoutData.CheckoutData.EstimatedTax = CheckoutEstimate.EstimatedTax;
		}

		protected void CompleteStep_ToReviewStep(object sender, EventArgs e)
		{
			// The flag is cleared so back navigation and SetStep work again; UpdateStep itself
			// moves the carousel without the flag check.
			FinishedCheckout = false;
			UpdateStep(ReviewStepIndex);
		}

		protected override void SetStep(int step)
		{
			var currStep = Step;

			// While FinishedCheckout is true, every move through SetStep is ignored.
			if (step != currStep && !FinishedCheckout)
			{
				if (step > currStep)
				{
					// Example: going from 0 to 2 validates step 0 and pulls shipping data, then
					// validates step 1 and pulls billing data, landing on 2. If billing fails
					// validation, the loop stops and the page lands on 1.
					if (step <= MaxStep)
					{
						var index = currStep;

						// Pull data from each step since the last
						while (index < step && ((ICheckoutStepBase)ViewList[index]).ValidateStep())
						{
							GetDataFromStep(index);

							index++;
						}

						UpdateStep(index);
					}
				}
				else if (step >= 0)
				{
					// Moving back skips validation and data collection.
					UpdateStep(step);
				}
			}
		}

		private void GetDataFromStep(int step)
		{
			// This method is able to be a little less flexible as long as the 2 implmemented classes
			// correctly have each step as 0 = Shipping, 1 = Billing, 2 = Review, 3 = Complete,
			// which could change in the future...
			switch (step)
			{
				case 0:
					UpdateData(ShippingStepView.GetStepData());
					break;
				case 1:
					UpdateData(BillingStepView.GetStepData());
					break;
				// The review and complete steps give back no data to merge.
				case 2:
				case 3:
				default:
					break;
			}
		}

		/// <summary>
		/// The values match the step indices used by CheckoutPage.
		/// </summary>
		public enum Steps
		{
			Shipping = 0,
			Billing = 1,
			Review = 2,
			Complete = 3
		}
	}
}
