/*
 * Runs the full four-step checkout. It first gets the cart number, then loads countries and
 * checkout data together. It builds the four step views over the shared CheckoutData,
 * FinishCheckoutData and estimate, wires their events to the base handlers, and starts the
 * carousel. The back button walks back one step until the order is finished.
 */
using ApiModels;
using System;
using System.Collections.Generic;
using System.Linq;
using SolriDex.Controls;
using SolriDex.Helpers;
using SolriDex.Models.Checkout;
using SolriDex.Views.Checkout;
using Xamarin.Forms;

namespace SolriDex.Pages.Checkout
{
	public class CheckoutPage : CheckoutBasePage
	{
		private IEnumerable<CountryModel> Countries { get; set; }
		private bool IsQuickCheckout { get; set; }
		private ShipCharges Shipping { get; set; }

		/// <summary>
		/// The shipping charges are given only to the billing view.
		/// </summary>
		public CheckoutPage(ShipCharges shipping) : base("Checkout", "Gathering Checkout Data", nameof(CheckoutPage), Steps.Shipping, Steps.Billing, Steps.Review, Steps.Complete)
		{
			Shipping = shipping;
			Init();
		}

		private async void Init()
		{
			// Step indices 1 to 3 get AddStepClick; step 0 does not.
			AddStepClick(1);
			AddStepClick(2);
			AddStepClick(3);
			var access = ApiHelper.CurrentAccess;
			// The cart number is awaited first because the checkout request needs it; the other
			// two requests then run at the same time.
			var cart = await access.GetCartNumber();
			var countryTask = access.GetCountriesList();
			var checkoutDataTask = access.GetCheckout(cart);

			await ApiHelper.AwaitMultipleCalls(countryTask, checkoutDataTask);
			// Reading Result relies on AwaitMultipleCalls having awaited both tasks.
			Countries = countryTask.Result;
			CheckoutData = checkoutDataTask.Result;
			Loader.IsVisible = false;

			if (CheckoutData != null)
			{
				if (CheckoutData.MinimumOrderValue != 0 &&
					CheckoutData.MinimumOrderValue > CheckoutData.Lines.Sum(x => x.Price * x.OrderQty))
				{
					await NavigationHelper.HandlePageFailure($"Minimum order is {CheckoutData.MinimumOrderValue:C}. Add items to the cart to proceed.", false);
				}

				// The views are created in Steps order, matching the indices in ViewList below.
				ShippingStepView = new CheckoutShippingStepView(CheckoutData, FinishCheckoutData, Countries, CheckoutEstimate);
				BillingStepView = new CheckoutBillingStepView(CheckoutData, FinishCheckoutData, Countries, CheckoutEstimate, Shipping);
				ReviewStepView = new CheckoutReviewStepView(CheckoutData, FinishCheckoutData, CheckoutEstimate);
				CompleteStepView = new CheckoutCompleteStepView(CheckoutData, FinishCheckoutData, CheckoutEstimate);

				ShippingStepView.ContinueToNextStep += View_ContinueToBillingStep;
				BillingStepView.ContinueToNextStep += View_ContinueToReviewStep;
				ReviewStepView.ContinueToNextStep += View_ContinueToCompleteStep;
				ShippingStepView.SpendingLimitDetailAlert += View_SpendingLimitDetailAlert;
				BillingStepView.SpendingLimitDetailAlert += View_SpendingLimitDetailAlert;
				ReviewStepView.SpendingLimitDetailAlert += View_SpendingLimitDetailAlert;
				CompleteStepView.BackToReviewStep += CompleteStep_ToReviewStep;

				ViewList = new List<View>
				{
					ShippingStepView,
					BillingStepView,
					ReviewStepView,
					CompleteStepView
				};

				InitCarousel(false);

				StepCarousel.SelectedIndexChanged += (carousel, eventArgs) =>
				{
					// Each newly shown step view is refreshed when the carousel index changes.
					if (eventArgs != null)
					{
						((ICheckoutStepBase)ViewList[eventArgs.NewIndex]).UpdateStep();
					}

					return;
				};
			}
			else
			{
				await NavigationHelper.HandlePageFailure("Failed to gather checkout data.", true);
			}
		}

		protected override bool OnBackButtonPressed()
		{
			// IsQuickCheckout is never set in this class, so it stays false here.
			if (Step > 0 && !FinishedCheckout && !IsQuickCheckout)
			{
				SetStep(Step - 1);

				return true;
			}

			return base.OnBackButtonPressed();
		}
	}
}
