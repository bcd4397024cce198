/*
 * Shows the final review step of checkout, built from the checkout model, finish data and estimate
 * handed to the constructor. Each UpdateStep call rebuilds, on the main thread, the shipping, cart
 * and payment labels and a grid of cart lines. The finish button stays disabled until that rebuild
 * ends. A click then submits the finish data either for approval, when the cart is over its
 * spending limit, or as an order, and passes the response on through ContinueToNextStep.
 */
using ApiModels;
using FFImageLoading.Forms;
using System;
using System.Linq;
using SolriDex.Controls.Products;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Models.Checkout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolriDex.Controls.Interface;

namespace SolriDex.Views.Checkout
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckoutReviewStepView : ContentView, ICheckoutStep<CheckoutReviewStepReturn>
    {
        /// <summary>
        /// Raised with this view as sender when the over-limit notifier's callback fires.
        /// </summary>
        public event SendEventHandler SpendingLimitDetailAlert;

        public event SendResultEventHandler<CheckoutReviewStepReturn> ContinueToNextStep;

        public CheckoutEstimateModel CheckoutEstimate { get; set; }
        /// <summary>
        /// Created on the first Init and kept, so repeated UpdateStep calls do not stack estimate
        /// views in the container.
        /// </summary>
        private CheckoutEstimate EstimateView { get; set; }

        private CheckoutModel Checkout { get; set; }
        private FinishCheckoutInput FinishCheckoutData { get; set; }

        public CheckoutReviewStepView(CheckoutModel checkout, FinishCheckoutInput finishCheckoutData, CheckoutEstimateModel checkoutEstimate)
        {
            this.FinishCheckoutData = finishCheckoutData;
            this.Checkout = checkout;
            InitializeComponent();
            // Kept disabled until Init has filled in the review, so the order cannot be submitted
            // before the step has been shown.
            FinishCheckoutButton.IsEnabled = false;
            FinishCheckoutButton.Clicked += FinishCheckoutButton_Clicked;
            this.CheckoutEstimate = checkoutEstimate;
        }

        private void Init()
        {
            FinishCheckoutButton.IsEnabled = false;

            if (EstimateView == null)
            {
                // Built from CheckoutEstimate as it is at the first Init; assigning the property
                // later does not replace this view.
                EstimateView = new CheckoutEstimate(CheckoutEstimate, false);
                CheckoutEstimateContainer.Children.Add(EstimateView);
            }

            if (Checkout.SpendingLimitInfo?.IsOverLimit == true)
            {
                // The count check stops a second notifier from being added when Init runs again.
                if (SpendingLimitInfoLayout.Children.Count() == 0)
                    SpendingLimitInfoLayout.Children.Add(new CartLimitExcededNotifier(() => 
                    { 
                        SpendingLimitDetailAlert?.Invoke(this);
                    }));
            }

            SelectedAddressInput address = FinishCheckoutData.CheckoutData.SelectedAddress;
            ShippingNameLabel.Text = address.Name;
            ShippingAddressLabel.Text = address.Address1;
            ShippingAddress2Label.Text = address.Address2;
            // Hides the second address line when it is empty, so no blank row shows.
            ShippingAddress2Label.IsVisible = !address.Address2.IsNullOrEmpty();
            ShippingCityStateZipLabel.Text = $"{address.City} {address.State}, {address.Zip}";
            ShippingPhoneLabel.Text = address.Phone;

            CartNumberLabel.Text = this.Checkout.CartNo.ToString();
            CartPlacedByLabel.Text = this.Checkout.UsersName;
            POLabel.Text = FinishCheckoutData.CheckoutData.PO;
            // PmtType is cast to the PaymentTypes enum and its member name shown; a value with no
            // matching member prints as its number.
            PaymentMethodLabel.Text = ((PaymentTypes)FinishCheckoutData.CheckoutData.SelectedPmtType.PmtType).ToString();

            int Row = 0;
            // Children and row definitions are both cleared so each Init rebuilds the grid from
            // scratch rather than appending.
            CheckoutItemSummaryGrid.Children.Clear();
            CheckoutItemSummaryGrid.RowDefinitions.Clear();
            foreach (ShopCartLineModel line in Checkout.Lines)
            {
                CachedImage productImage = new CachedImage()
                {
                    Source = SiteHelper.GetImageFromUrl(line.Image),
                    ErrorPlaceholder = "icon.png",
                    WidthRequest = 25
                };
                Label partLabel = new Label()
                {
                    Text = line.PartNo,
                    FontSize = 12,
                };
                Label QtyLabel = new Label()
                {
                    Text = line.OrderQty.ToString(),
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 12
                };
                FormattedString priceString = new FormattedString()
                {
                    Spans =
                    {
                        new Span()
                        {
                            // The "C" format gives a currency string in the current culture.
                            Text = line.Price.ToString("C"),
                            FontSize = 12,
                            ForegroundColor = Color.Red
                        },
                        new Span()
                        {
                            Text = "/" + line.PurchaseUOM,
                            FontSize = 10,
                            FontAttributes = FontAttributes.Italic
                        }
                    }
                };
                Label priceLabel = new Label()
                {
                    FormattedText = priceString,
                    HorizontalOptions = LayoutOptions.End
                };
                Label descriptionLabel = new Label()
                {
                    Text = line.CartDescription.ScrubHtml(),
                    FontSize = 11,
                };
                // Each cart line takes two rows: row Row holds image, part, quantity and price in
                // columns 0 to 3, and row Row+1 holds the description across columns 1 to 3, with
                // the image spanning both rows.
                CheckoutItemSummaryGrid.Children.Add(productImage, 0, Row);
                CheckoutItemSummaryGrid.Children.Add(partLabel, 1, Row);
                CheckoutItemSummaryGrid.Children.Add(QtyLabel, 2, Row);
                CheckoutItemSummaryGrid.Children.Add(priceLabel, 3, Row);
                CheckoutItemSummaryGrid.Children.Add(descriptionLabel, 1, Row + 1);
                Grid.SetRowSpan(productImage, 2);
                Grid.SetColumnSpan(descriptionLabel, 3);
                Row += 2;
                CheckoutItemSummaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                CheckoutItemSummaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // A one-pixel separator row follows every line except the last; with three lines
                // the rows run 0–1, separator 2, 3–4, separator 5, 6–7.
                if (line != Checkout.Lines.Last())
                {
                    HorizontalRow row = new HorizontalRow();
                    // Row++ places the separator at the current row, then moves on so the next
                    // line starts below it.
                    CheckoutItemSummaryGrid.Children.Add(row, 0, Row++);
                    Grid.SetColumnSpan(row, 4);
                    CheckoutItemSummaryGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                }
            }

            FinishCheckoutButton.IsEnabled = true;
        }

        private async void FinishCheckoutButton_Clicked(object sender, EventArgs e)
        {
            FinishCheckoutResponse response;

            // Uses the same over-limit test as Init, so the notifier and the approval path always
            // agree.
            if (Checkout.SpendingLimitInfo?.IsOverLimit == true)
            {
                PopupHelper.ShowLoader("Creating Approval...");
                response = await ApiHelper.CurrentAccess.SubmitForApproval(FinishCheckoutData);
            } else
            {
                PopupHelper.ShowLoader("Submitting Order...");
                response = await ApiHelper.CurrentAccess.FinishCheckout(FinishCheckoutData);
            }
            
            // A null response counts as failure: the loader is hidden before the alert, the page
            // is popped, and ContinueToNextStep is not raised.
            if (response == null)
            {
                await PopupHelper.HideLoader();
                await PopupHelper.Alert("There was an issue completing your checkout.\n\nPlease try again, or contact us for assistance.", "Error", "Close");
                await NavigationHelper.PopAsync();
                return;
            }
            // The event is raised before the loader is hidden, so its handler runs while the
            // loader is still showing.
            ContinueToNextStep?.Invoke(this, new CheckoutReviewStepReturn
            {
                Response = response
            });
            await PopupHelper.HideLoader();
        }

        public void UpdateStep()
        {
            // Init changes UI elements, so it is marshalled to the main thread and UpdateStep may
            // be called from any thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                Init();
            });
        }

        /// <summary>
        /// This step collects no input, so it always reports valid.
        /// </summary>
        public bool ValidateStep()
        {
            return true;
        }

        public CheckoutReviewStepReturn GetStepData()
        {
            // Returns null; this step's result is delivered only through ContinueToNextStep.
            return null;
        }
    }
}
