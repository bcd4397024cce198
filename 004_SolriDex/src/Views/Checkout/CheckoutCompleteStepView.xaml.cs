/*
 * Final checkout step view that shows the finished order and logs a checkout-completed analytics
 * event. The host passes in the checkout model, finish input and estimate, then calls UpdateStep.
 * When the order is over its spending limit, the content stays hidden behind a locked approvers
 * dialog until the user submits an approval request or backs out.
 */
using CustomAlertDialogs;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Models.Checkout;
using SolriDex.Controls.Products;
using SolriDex.Pages;

namespace SolriDex.Views.Checkout
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CheckoutCompleteStepView : ContentView, ICheckoutStep<CheckoutCompleteStepReturn>
	{
		public event SendEventHandler SpendingLimitDetailAlert;
		public event SendResultEventHandler<CheckoutCompleteStepReturn> ContinueToNextStep;

		public CheckoutEstimateModel CheckoutEstimate { get; set; }
		/// <summary>
		/// Invoked when the user backs out of the approval dialog instead of submitting.
		/// </summary>
		public EventHandler BackToReviewStep { get; set; }

		ApiModels.CheckoutModel CheckoutModel { get; set; }
		ApiModels.FinishCheckoutInput FinishCheckoutInput { get; set; }

		public CheckoutCompleteStepView(ApiModels.CheckoutModel checkoutModel, ApiModels.FinishCheckoutInput finishCheckoutInput, CheckoutEstimateModel checkoutEstimate)
		{
			InitializeComponent();

			CheckoutModel = checkoutModel;
			FinishCheckoutInput = finishCheckoutInput;
			CheckoutEstimate = checkoutEstimate;

			ContinueShoppingButton.Clicked += ContinueShoppingButton_Clicked;
		}

		void ContinueShoppingButton_Clicked(object sender, EventArgs e)
		{
			// On iOS the Home tab is selected first and that tab's own navigation stack is popped
			// to root; any exception is logged instead of propagating.
			if (Device.RuntimePlatform == Device.iOS) {
				try {
					MainTabs mainTabs = NavigationHelper.GetMainTabbedPage();

					mainTabs.SetTab(typeof(HomePage));

					mainTabs.CurrentPage.Navigation.PopToRootAsync();
				}
				catch (Exception ex) {
					ex.Log("CheckoutStep4View", "ContinueShoppingButton_Clicked");
				}
			}
			else {
				NavigationHelper.GetCurrentPage().Navigation.PopToRootAsync();
			}
		}

		public async void UpdateStep()
		{
			// Over-limit orders need approval, so both layouts stay hidden while the locked
			// approvers dialog is open.
			if (CheckoutModel.SpendingLimitInfo != null && CheckoutModel.SpendingLimitInfo.IsOverLimit) {
				MainStackLayout.IsVisible = false;
				DefaultLayout.IsVisible = false;

				var approversPopup = new ApproversPopupView();
				var dialog = approversPopup.GetLockedDialog();

				approversPopup.DecisionMade += async (sender, args) => {
					if (args.Submit) {
						PopupHelper.ShowLoader("Submitting for Approval...");

						var requestResponse = await ApiHelper.CurrentAccess.SubmitApprovalRequestV2(args.Request);

						await PopupHelper.HideLoader();

						// On success the response's ErrorInfo text is shown as the approval
						// message, the dialog closes, the cart is reset, its count refreshed, and
						// completion is logged as an approval request; on failure the dialog stays
						// open.
						if (requestResponse.IsSuccess) {
							ApprovalLayout.IsVisible = true;
							ApprovalLayout.Children.Add(new Label() { Text = requestResponse.ErrorInfo, HorizontalOptions = LayoutOptions.Center, FontSize = 18, HorizontalTextAlignment = TextAlignment.Center });

							await PopupHelper.RemovePopup(dialog);

							MainStackLayout.IsVisible = true;

							await ApiHelper.CurrentAccess.ResetCart();

							NavigationHelper.UpdateCartItemCount();

							LogCheckoutCompleted($"{CheckoutModel.CartNo}", isApprovalRequest: true);
						}
						else {
							await PopupHelper.Alert(requestResponse.ErrorInfo);
						}
					}
					else {
						BackToReviewStep?.Invoke(this, null);

						await PopupHelper.RemovePopup(dialog);
					}
				};

				await PopupHelper.AddPopup(dialog);
			}
			else {
				// Orders within the limit are logged with the approval flag left false.
				LogCheckoutCompleted($"{CheckoutModel.CartNo}");
			}
		}

		void LogCheckoutCompleted(string cartNumber, bool isApprovalRequest = false)
		{
			FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Checkout_Completed, new Dictionary<string, string>()
			{
				{ "CartNumber", cartNumber },
				{ "IsApprovalRequest", $"{isApprovalRequest}" }
			});
		}

		/// <summary>
		/// This step has no input to check, so validation always passes.
		/// </summary>
		public bool ValidateStep()
		{
			return true;
		}

		public CheckoutCompleteStepReturn GetStepData()
		{
			return null;
		}
	}
}
