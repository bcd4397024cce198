/*
 * Builds Xamarin.Forms views that show product prices from a PriceDisplay: a single price, a table
 * of quantity breaks, a low-to-high range or hidden-price text. It also picks the break price for
 * a wish-list quantity and rounds prices to the site's decimal setting. Most labels use the shared
 * SkuPricing style from StyleHelper.
 */
using ApiModels;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using SolriDex.Models;
using Xamarin.Forms;

namespace SolriDex.Helpers
{
    public static class PricingDisplayHelper
    {
        public static View GetSinglePriceDisplay(PriceDisplay pricing, double? size = null)
        {
            // Font size defaults to 14 when none is given.
            double textSize = size.HasValue ? size.Value : 14;
            FormattedString priceText;
            // ShowPrice chooses between two forms. One is a red price with an optional gray unit
            // span, for example "5.00" followed by " / EA". The other is the red hidden-price text
            // alone.
            if (pricing.SinglePriceDisplay.ShowPrice)
            {
                priceText = new FormattedString
                {
                    Spans = {
                        new Span {
                            Text = pricing.SinglePriceDisplay.PriceText,
                            ForegroundColor = Color.Red,
                            FontSize = textSize
                        }
                    }
                };
                if (!pricing.SinglePriceDisplay.UomText.IsNullOrEmpty())
                {
                    priceText.Spans.Add(new Span { Text = " / " + pricing.SinglePriceDisplay.UomText, ForegroundColor = Color.Gray, FontSize = textSize });
                }

            }
            else
            {
                priceText = new FormattedString
                {
                    Spans = {
                        new Span {
                            Text = pricing.SinglePriceDisplay.HidePriceText,
                            ForegroundColor = Color.Red,
                            FontSize = textSize
                        }
                    }
                };
            }
            return new Label
            {
                FormattedText = priceText
            };
        }


        public static View GetPriceBreakDisplay(PriceDisplay pricing)
        {
            // Two auto-width columns: the quantity range on the left, the price on the right.
            var grid = new Grid
            {
                ColumnDefinitions = {
                        new ColumnDefinition{ Width = GridLength.Auto },
                        new ColumnDefinition{ Width = GridLength.Auto }
                    }
            };

            var i = 0;
            var priceRowStyle = StyleHelper.GetStyle("SkuPricing");
            foreach (var p in pricing.PriceBreakDisplays)
            {
                grid.Children.Add(new Label
                {
                    Text = GetBreakText(p.StartBreak, p.BreakSize)
                }, 0, i);
                // i++ comes after the second label, so both labels of one break share a row and
                // the next break moves down one row.
                grid.Children.Add(new Label
                {
                    Text = p.PriceBreakDisplayDetail.PriceText,
                    Style = priceRowStyle
                }, 1, i++);
            }
            return grid;
        }

        internal static View GetFailedPriceDisplay()
        {
            return new Label
            {
                Text = "Call For Pricing",
                Style = StyleHelper.GetStyle("SkuPricing")
            };
        }

        /// <summary>
        /// Non-greedy tag match, so "&lt;a&gt;Log in&lt;/a&gt;" loses both tags and keeps "Log in".
        /// </summary>
        private static Regex htmlRegex = new Regex("<.*?>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        public static View GetHidePriceText(PriceDisplay pricing, double? size = null)
        {
            // The fallback used when the server gives no hide text depends on login state.
            string text = StorageHelper.GetIsLoggedIn() ? "Call" : "Please log in";
            if (pricing.SinglePriceDisplay != null && pricing.SinglePriceDisplay.HidePriceText != null)
            {
                text = pricing.SinglePriceDisplay.HidePriceText.Trim();
            }

            // Tags are stripped only when the text starts with an anchor tag; other markup is
            // shown as it is.
            if (text.StartsWith("<a"))
            {
                text = htmlRegex.Replace(text, "");
            }

            var label = new Label
            {
                Text = text,
                Style = StyleHelper.GetStyle("SkuPricing")
            };
            if (size.HasValue)
            {
                label.FontSize = size.Value;
            }
            return label;
        }
        /// <summary>
        /// Shows "low - high" using the price texts of the cheapest and the dearest break.
        /// </summary>
        public static View GetSummaryPrice(PriceDisplay pricing)
        {
            var lowHigh = GetLowHighPrices(pricing);
            var lowPrice = lowHigh.Item1;
            var highPrice = lowHigh.Item2;
            return new Label
            {
                Style = StyleHelper.GetStyle("SkuPricing"),
                Text = lowPrice + " - " + highPrice
            };
        }

        private static string GetBreakText(long startBreak, long breakSize)
        {
            // Range starting at startBreak and covering breakSize units; for example, 10 and 5
            // give "10 - 14". A size of 999999 or more shows as open-ended, for example "50+".
            return $"{startBreak}{(breakSize >= 999999 ? "+" : " - " + (startBreak + (breakSize - 1)))}";
        }
        private static (string, string) GetLowHighPrices(PriceDisplay pricing)
        {
            // Pairs each numeric price with its text, so Min and Max compare by price first (value
            // tuples compare item by item) and return the matching text. An empty break list makes
            // Min throw.
            var breaksList = pricing.PriceBreakDisplays.Select(p => (p.Price, p.PriceBreakDisplayDetail.PriceText));
            return (breaksList.Min().Item2, breaksList.Max().Item2);
        }

        public static double GetWishListItemAccuratePrice(PriceDisplay pricing, int qty)
        {
            // Starts from the single-unit price and takes the first break whose inclusive
            // StartBreak..EndBreak range holds qty. For example, breaks 1-9 at 5.00 and 10-49 at
            // 4.50 give 4.50 for qty 12; when no break matches, the single-unit price is kept.
            var accuratePrice = pricing.QtyOnePrice;
            if (pricing.PriceBreaks.Count() > 0)
            {
                foreach (var priceBreak in pricing.PriceBreaks)
                {
                    if (qty >= priceBreak.StartBreak && qty <= priceBreak.EndBreak)
                    {
                        accuratePrice = priceBreak.Price;
                        break;
                    }
                }
            }
            return accuratePrice;
        }

        public static double AdjustPrecision(double value)
        {
            return AdjustPrecision(value, StorageHelper.GetSiteSettings(false));
        }
        public static double AdjustPrecision(double value, Settings settings)
        {
            // Uses the site's PriceDecimals, or 2 when settings or that value are missing.
            return AdjustPrecision(value, settings?.PriceDecimals ?? 2);
        }
        public static double AdjustPrecision(double value, int precision)
        {
            // Math.Round with no mode rounds midpoints to even, so 2.5 at precision 0 gives 2.
            return Math.Round(value, precision);
        }
    }
}
