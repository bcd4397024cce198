using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Controls.Products
{
    /// <summary>
    /// Price summary bound to a CheckoutEstimateModel: subtotal, coupon (only while the coupon is
    /// valid), shipping, tax and the estimated total, followed by the model's disclaimer when it
    /// has one. The lines follow the model as it changes.
    /// </summary>
    public class CheckoutEstimate : ContentView
    {
        /// <summary>
        /// canShipToday is true only for the cart, where the summary takes the cart's
        /// CartEstimate style; the checkout steps pass false and get the CheckoutEstimate style.
        /// </summary>
        public CheckoutEstimate(CheckoutEstimateModel model, bool canShipToday)
        {
            BindingContext = model;

            var couponLine = GetLine("Coupon", nameof(CheckoutEstimateModel.TotalCouponValueText));
            couponLine.SetBinding(IsVisibleProperty, nameof(CheckoutEstimateModel.CouponValid));

            var totalLine = GetLine("Estimated Total", nameof(CheckoutEstimateModel.EstimatedTotalText));
            foreach (var label in totalLine.Children)
            {
                ((Label)label).FontAttributes = FontAttributes.Bold;
            }

            var disclaimerLabel = new Label { Style = StyleHelper.GetStyle(Styles.CartShippingTaxCalcLabel) };
            disclaimerLabel.SetBinding(Label.TextProperty, nameof(CheckoutEstimateModel.DisclaimerText));
            var disclaimer = new StackLayout
            {
                Style = StyleHelper.GetStyle(Styles.CartShippingTaxCalc),
                Children = { disclaimerLabel }
            };
            disclaimer.SetBinding(IsVisibleProperty, nameof(CheckoutEstimateModel.ShowDisclaimer));

            Content = new StackLayout
            {
                Style = StyleHelper.GetStyle(canShipToday ? Styles.CartEstimate : Styles.CheckoutEstimate),
                Children =
                {
                    GetLine("Subtotal", nameof(CheckoutEstimateModel.SubtotalText)),
                    couponLine,
                    GetLine("Estimated Shipping", nameof(CheckoutEstimateModel.EstimatedShippingText)),
                    GetLine("Estimated Tax", nameof(CheckoutEstimateModel.EstimatedTaxText)),
                    new HorizontalRow(),
                    totalLine,
                    disclaimer
                }
            };
        }

        /// <summary>
        /// One line: the caption on the left and the bound amount text on the right.
        /// </summary>
        private static StackLayout GetLine(string caption, string textPath)
        {
            var amountLabel = new Label { HorizontalOptions = LayoutOptions.End };
            amountLabel.SetBinding(Label.TextProperty, textPath);

            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label { Text = caption, HorizontalOptions = LayoutOptions.FillAndExpand },
                    amountLabel
                }
            };
        }
    }
}
