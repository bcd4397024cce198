/*
 * Shows a product price summary that rebuilds its whole content from Pricing each time Init runs.
 * Init picks one of five views: single price, price-break summary, hidden-price text, failure text
 * or a loading indicator. The Initialized flag tells the first empty state from a later one: it is
 * false only before the first Init or after a caller resets it, so a null Pricing shows loading at
 * first and failure afterward.
 */
using ApiModels;
using System;
using System.Linq;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Controls.Products
{
    public class SummaryPricingDisplay : ContentView
    {
        public bool Initialized { get; set; }
        public PriceDisplay Pricing
        {
            get { return (PriceDisplay)GetValue(PricingProperty); }
            set { SetValue(PricingProperty, value); }
        }

        public SummaryPricingDisplay()
        {
            Init();
        }

        /// <summary>
        /// this() first runs Init with no pricing and shows loading; the assignment then runs Init
        /// again through the change handler, unless pricing is null, which leaves the loading view
        /// because the value did not change.
        /// </summary>
        public SummaryPricingDisplay(PriceDisplay pricing) : this()
        {
            Pricing = pricing;
        }

        public void Init()
        {
            // Clears the old view and requests layout before the new one is chosen.
            Content = null;
            ForceLayout();
            
            if (Pricing != null)
            {
                if (Pricing.ShowPrice)
                {
                    // Hides the Price Breakdown Display (ex: "1-9; $12.50<br/>10-24; $10.00<br/>25-49; $9.50<br/>50-99; $9.00")
                    // Resorts to Defaulting to this if there is *no price breakdown,* or if there is a Single Price object
                    if (Pricing.SinglePriceDisplay != null && Pricing.SinglePriceDisplay.ShowPrice ||
                        Pricing.PriceBreakDisplays == null ||
                        Pricing.PriceBreakDisplays.Count() == 0)
                    {
                        Content = PricingDisplayHelper.GetSinglePriceDisplay(Pricing);
                    }
                    else
                    {
                        Content = PricingDisplayHelper.GetSummaryPrice(Pricing);
                    }
                }
                else
                {
                    Content = PricingDisplayHelper.GetHidePriceText(Pricing);
                }
            }
            else if (Initialized)
            {
                Content = PricingDisplayHelper.GetFailedPriceDisplay();
            }
            else
            {
                var loadingText = new LoadingLayout("Pricing...", 15, LoadingColor, LoadingColor);
                Content = loadingText;
            }

            // Set after every branch, so once constructed, a null Pricing leads to the failure
            // view.
            Initialized = true;
        }

        static readonly Color LoadingColor = StyleHelper.GetDefaultColor("DarkGray");

        public static readonly BindableProperty PricingProperty = BindableProperty.Create("Pricing",
            typeof(PriceDisplay),
            typeof(SummaryPricingDisplay),
            null,
            propertyChanged: (b, o, n) =>
            {
                var self = b as SummaryPricingDisplay;
                // Every change, including one to null, rebuilds the content.
                self?.Init();
            });
    }
}
