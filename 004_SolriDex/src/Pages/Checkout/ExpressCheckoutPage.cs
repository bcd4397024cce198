/*
 * Runs a two-step checkout with only review and complete. It fills in the shipping and billing
 * data itself from the cart head and the given PO number. It then builds the carousel by hand with
 * swiping off and shows the review step.
 */
using ApiModels;
using System;
using System.Collections.Generic;
using SolriDex.Controls;
using SolriDex.Helpers;
using SolriDex.Models.Checkout;
using SolriDex.Views.Checkout;
using Xamarin.Forms;

namespace SolriDex.Pages.Checkout
{
	public class ExpressCheckoutPage : CheckoutBasePage
	{
		public ExpressCheckoutPage(string poNumber) : base("Quick Checkout", "Gathering Checkout Data", nameof(ExpressCheckoutPage), Steps.Review, Steps.Complete)
		{
			Init(poNumber);
		}

		private async void Init(string poNumber)
		{
			var cart = await ApiHelper.CurrentAccess.GetCartNumber();
			var countryTask = ApiHelper.CurrentAccess.GetCountriesList();
			// Only the checkout data is awaited before the views are built.
			CheckoutData = await ApiHelper.CurrentAccess.GetCheckout(cart);

			if (CheckoutData != null)
			{
				// With no shipping or billing step, the order takes the cart head's address and
				// payment, the server's default ship method, and the PO given.
				UpdateData(new CheckoutShippingStepReturn { Address = CheckoutData.Head.ShipAddress });
				// The payment type comes from the head's PaymentMethod cast to int.
				UpdateData(new CheckoutBillingStepReturn { PO = poNumber, Payment = new SelectedPmtTypeInput { PmtType = (int)CheckoutData.Head.PaymentMethod } });
				// Price displays are filled here, since no shipping or billing view exists to
				// update the estimate.
				CheckoutEstimate.UpdatePriceDisplays(CheckoutData);

				ReviewStepView = new CheckoutReviewStepView(CheckoutData, FinishCheckoutData, CheckoutEstimate);
				CompleteStepView = new CheckoutCompleteStepView(CheckoutData, FinishCheckoutData, CheckoutEstimate);

				ReviewStepView.ContinueToNextStep += View_ContinueToCompleteStep;
				ReviewStepView.SpendingLimitDetailAlert += View_SpendingLimitDetailAlert;
				CompleteStepView.BackToReviewStep += CompleteStep_ToReviewStep;


				ViewList = new List<View>
				{
					ReviewStepView,
					CompleteStepView
				};

				// The carousel is built directly instead of through InitCarousel. With swiping
				// off, moves happen only through the step events.
				StepCarousel = new CarouselLayout(true)
				{
					ItemTemplate = new DataTemplate(() =>
					{
						var view = new ContentView();
						// Each item template shows a view item by binding its ContentView.Content
						// to the item's Content property.
						view.SetBinding(ContentView.ContentProperty, "Content");

						return view;
					}),
					ItemsSource = ViewList,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					IsSwipeEnabled = false
				};

				MainContentLayout.Children.Add(StepCarousel);

				StepCarousel.SelectedIndexChanged += (carousel, eventArgs) =>
				{
					if (eventArgs != null)
					{
						((ICheckoutStepBase)ViewList[eventArgs.NewIndex]).UpdateStep();
					}

					return;
				};

				Loader.IsVisible = false;
				// The first step is refreshed directly, since the handler above runs only on index
				// changes.
				ReviewStepView.UpdateStep();
			}
			else
			{
				await NavigationHelper.HandlePageFailure("Failed to gather checkout data.", true);
			}
		}
	}
}
