/*
 * Shows a review screen for a quick checkout built from an order template. The constructor starts
 * a server request for a checkout summary, and when it returns the labels are filled from it. The
 * user can then submit, with a PO number that is checked only when the summary asks for one. The
 * flags GotSummary, SubmittedCheckout and CancelledCheckout together decide whether the
 * server-side cart for CartNumber still has to be cancelled on back navigation or when the page is
 * finalized.
 */
using ApiModels;
using System;
using System.Collections.Generic;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using ApiModels2.Helpers;

namespace SolriDex.Pages.MyAccount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderTemplateQuickCheckoutSummaryPage : FirebaseContentPage, IPageNavigation
    {
        #region UI

        #region Private Properties
        private long HeaderId { get; set; }
        private IEnumerable<OrderTemplateItemDetail> Items { get; set; }
        private bool GotSummary { get; set; }
        private bool SubmittedCheckout { get; set; }
        private bool CancelledCheckout { get; set; }
        private long CartNumber { get; set; }
        private bool IsPORequired { get; set; }
        #endregion

        #region Constructor
        public OrderTemplateQuickCheckoutSummaryPage(long headerId, IEnumerable<OrderTemplateItemDetail> items)
        {
            this.HeaderId = headerId;
            this.Items = items;

            // The loader is shown before the page is built; GetCheckout hides it once the summary
            // request finishes, whatever the result.
            PopupHelper.ShowLoader("Getting Checkout...");
            Title = "Review Order";

            InitializeComponent();
            SubmitButton.Clicked += SubmitButton_Clicked;
            // GetCheckout is async void, so the constructor returns before the summary arrives and
            // the labels are filled later.
            GetCheckout();
        }

        /// <summary>
        /// Runs at garbage collection, at no fixed time; it cancels the cart only when a summary
        /// was obtained and the cart was neither submitted nor already cancelled by back
        /// navigation.
        /// </summary>
        ~OrderTemplateQuickCheckoutSummaryPage()
        {
            if (!CancelledCheckout && !SubmittedCheckout && GotSummary)
            {
                MyAccountHelper.CancelQuickCheckout(CartNumber);
            }
        }
        #endregion

        #region Form Events
        private async void SubmitButton_Clicked(object sender, EventArgs e)
        {
            // When no PO is required, POEntry is not validated and its text, possibly empty, is
            // sent as it is.
            if (!IsPORequired || ValidationHelper.CheckRequiredInput(POEntry))
            {
                // Stays true for both a null response and an unsuccessful one, so both show the
                // same generic failure alert.
                var showPopup = true;

                PopupHelper.ShowLoader("Submitting...");

                var submissionResponse = await ApiHelper.CurrentAccess.SubmitOrderTemplateQuickCheckout(this.CartNumber, this.POEntry.Text);

                await PopupHelper.HideLoader();

                if (submissionResponse != null)
                {
                    if (submissionResponse.IsSuccess)
                    {
                        // Set before the page is popped, so neither OnNavigatedFrom nor the
                        // finalizer cancels a cart that has been submitted.
                        this.SubmittedCheckout = true;
                        LogFirebaseEvent(FirebaseHelper.EventTypes.Order_Template_Quick_Checkout_Submitted, submissionResponse);

                        await PopupHelper.Alert($"Cart number: {CartNumber} has been submitted", "Checkout Complete", "Close");

                        await NavigationHelper.PopAsync();
                        showPopup = false;
                    }
                    else
                    {
                        // The exception is only logged, not thrown; control falls through to the
                        // failure alert.
                        new Exception(submissionResponse.ErrorInfo).Log(nameof(OrderTemplateQuickCheckoutSummaryPage), nameof(SubmitButton_Clicked), $"CartNumber: {CartNumber}, Items: {Items?.Stringify() ?? string.Empty}");
                    }
                }

                if (showPopup)
                {
                    await PopupHelper.Alert("Quick checkout has failed.\n\nPlease try again, or contact us for assistance.", "", "Close");
                }
            }
            else
            {
                MessageHelper.ShortToast("PO Number is required");
            }
        }
        #endregion

        #region Private Methods
        private async void GetCheckout()
        {
            var summary = await ApiHelper.CurrentAccess.GetOrderTemplateQuickCheckoutSummary(HeaderId, Items);

            HideLoader();

            if (summary != null)
            {
                // Set before the processability check, so a summary the helper rejects still
                // counts as obtained.
                GotSummary = true;

                LogFirebaseEvent(FirebaseHelper.EventTypes.Order_Template_Quick_Checkout_Summary_Created, summary);

                // On rejection, the callback cancels the cart using summary.CartNumber and reports
                // the scrubbed message; the early return leaves every label at its default.
                if (!MyAccountHelper.CanProcessQuickCheckout(summary, async message =>
                {
                    MyAccountHelper.CancelQuickCheckout(summary.CartNumber);
                    await NavigationHelper.HandlePageFailure(message.ScrubHtml(), false);
                }))
                {
                    return;
                }

                CartNumber = summary.CartNumber;
                IsPORequired = summary.PORequired;
                RequiredPOLabel.IsVisible = summary.PORequired;

                SubTotalLabel.Text = summary.SubTotal.ToString("C");
                // A negative estimate is shown as "--", while zero is shown as currency; for
                // example, -1 gives "--" and 0 gives "$0.00" under a US culture, since "C" uses
                // the current culture.
                EstimatedShippingLabel.Text = summary.ShippingEstimate >= 0 ? summary.ShippingEstimate.ToString("C") : "--";
                EstimatedTaxLabel.Text = summary.Tax >= 0 ? summary.Tax.ToString("C") : "--";
                EstimatedTotalLabel.Text = summary.Total.ToString("C");

                // The ship-to ID label stays hidden when the ID is empty or "0".
                if (!summary.ShipTo.ID.IsNullOrEmpty() && !summary.ShipTo.ID.Equals("0"))
                {
                    ShipToIDSpan.Text = summary.ShipTo.ID;
                    ShipToIDLabel.IsVisible = true;
                }

                AddressLabel.Text = summary.ShipTo.FormatAddressMultiline();
                DeliverySpan.Text = summary.ShipMethod.DisplayText;
                PaymentSpan.Text = summary.PaymentMethod.DisplayText;

                // The main layout is faded in over 250 ms only after all fields are set.
                await MainStackLayout.FadeTo(1, 250);
            }
            else
            {
                // GotSummary stays false here, so no later cancel is attempted.
                await NavigationHelper.HandlePageFailure($"Error creating Quick Checkout. Please ensure template is set up correctly.", true);
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper, so GetCheckout goes on rendering without waiting for the loader
        /// to close.
        /// </summary>
        private async void HideLoader()
        {
            await PopupHelper.HideLoader();
        }
        #endregion

        #region Interface
        public override void OnNavigatedTo(Controls.NavigationEventArgs args)
        {
            base.OnNavigatedTo(args);

            // None of these cases takes any action.
            switch (args.NavigationMode)
            {
                case NavigationMode.Back:
                    break;

                case NavigationMode.New:
                    break;

                case NavigationMode.Tabbed:
                    break;
            }
        }

        public override void OnNavigatedFrom(Controls.NavigationEventArgs args)
        {
            switch (args.NavigationMode)
            {
                case NavigationMode.Back:
                    // Cancels the pending cart when the user backs out, and sets CancelledCheckout
                    // so the finalizer does not cancel it a second time.
                    if (!SubmittedCheckout && GotSummary)
                    {
                        MyAccountHelper.CancelQuickCheckout(CartNumber);
                        CancelledCheckout = true;
                    }
                    break;
            }
        }
        #endregion

        #endregion
    }
}
