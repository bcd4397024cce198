/*
 * Keeps the checkout price figures for Xamarin.Forms binding: subtotal, coupon value, estimated
 * shipping, estimated tax and estimated total. Each decimal is paired with a display string that
 * its property-changed callback rewrites, as currency text or as a placeholder. The update methods
 * fill the decimals from a cart, a checkout, a pickup location, a tax API call or a plain shipping
 * amount, and then recompute the total. Recomputing the total also decides whether a disclaimer
 * shows and what it says. Order matters because tax is derived from subtotal, coupon and shipping,
 * so those must be set before tax, and the total is rebuilt after tax.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ApiModels;
using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Controls.Products
{
    public class CheckoutEstimateModel : BindableObject
    {
        /// <summary>
        /// Shown for any amount that is zero or negative. It is also the default of every text
        /// property, so each text matches its decimal, which starts at zero, before anything is
        /// set.
        /// </summary>
        private const string DEFAULT_PRICE_TEXT = "---";
        /// <summary>
        /// Standard .NET currency format using the current culture; for example 12.5m becomes
        /// "$12.50" under en-US.
        /// </summary>
        private const string PRICE_TEXT_FORMAT = "C";

        /// <summary>
        /// The callback runs only when the value actually changes. It rewrites SubtotalText, so a
        /// subtotal of 0 shows "---" and 19.99 shows as currency; the tax, shipping, total and
        /// coupon properties below follow the same pattern for their own text.
        /// </summary>
        public readonly BindableProperty SubtotalProperty =
            BindableProperty.Create(
                nameof(CheckoutEstimateModel.Subtotal),
                typeof(decimal),
                typeof(CheckoutEstimateModel),
                propertyChanged: (b, o, n) =>
                {
                    var estimateModel = b as CheckoutEstimateModel;
                    if (estimateModel != null && n is decimal)
                    {
                        var v = (decimal)n;
                        estimateModel.SubtotalText = v <= decimal.Zero
                            ? CheckoutEstimateModel.DEFAULT_PRICE_TEXT
                            : v.ToString(CheckoutEstimateModel.PRICE_TEXT_FORMAT);
                    }
                });

        public readonly BindableProperty SubtotalTextProperty =
            BindableProperty.Create(
                nameof(CheckoutEstimateModel.SubtotalText),
                typeof(string),
                typeof(CheckoutEstimateModel),
                CheckoutEstimateModel.DEFAULT_PRICE_TEXT);

        public readonly BindableProperty EstimatedTaxProperty =
            BindableProperty.Create(
                nameof(CheckoutEstimateModel.EstimatedTax),
                typeof(decimal),
                typeof(CheckoutEstimateModel),
                propertyChanged: (b, o, n) =>
                {
                    var estimateModel = b as CheckoutEstimateModel;
                    if (estimateModel != null && n is decimal)
                    {
                        var v = (decimal)n;
                        estimateModel.EstimatedTaxText = v <= decimal.Zero
                            ? CheckoutEstimateModel.DEFAULT_PRICE_TEXT
                            : v.ToString(CheckoutEstimateModel.PRICE_TEXT_FORMAT);
                    }
                });

        public readonly BindableProperty EstimatedTaxTextProperty =
            BindableProperty.Create(
                nameof(CheckoutEstimateModel.EstimatedTaxText),
                typeof(string),
                typeof(CheckoutEstimateModel),
                CheckoutEstimateModel.DEFAULT_PRICE_TEXT);

        public readonly BindableProperty EstimatedShippingProperty =
            BindableProperty.Create(
                nameof(CheckoutEstimateModel.EstimatedShipping),
                typeof(decimal),
                typeof(CheckoutEstimateModel),
                propertyChanged: (b, o, n) =>
                {
                    var estimateModel = b as CheckoutEstimateModel;
                    if (estimateModel != null && n is decimal)
                    {
                        var v = (decimal)n;
                        estimateModel.EstimatedShippingText = v <= decimal.Zero
                            ? CheckoutEstimateModel.DEFAULT_PRICE_TEXT
                            : v.ToString(CheckoutEstimateModel.PRICE_TEXT_FORMAT);
                    }
                });

        public readonly BindableProperty EstimatedShippingTextProperty =
            BindableProperty.Create(
                nameof(CheckoutEstimateModel.EstimatedShippingText),
                typeof(string),
                typeof(CheckoutEstimateModel),
                CheckoutEstimateModel.DEFAULT_PRICE_TEXT);

        public readonly BindableProperty EstimatedTotalProperty =
            BindableProperty.Create(
                nameof(CheckoutEstimateModel.EstimatedTotal),
                typeof(decimal),
                typeof(CheckoutEstimateModel),
                propertyChanged: (b, o, n) =>
                {
                    var estimateModel = b as CheckoutEstimateModel;
                    if (estimateModel != null && n is decimal)
                    {
                        var v = (decimal)n;
                        estimateModel.EstimatedTotalText = v <= decimal.Zero
                            ? CheckoutEstimateModel.DEFAULT_PRICE_TEXT
                            : v.ToString(CheckoutEstimateModel.PRICE_TEXT_FORMAT);
                    }
                });

        public readonly BindableProperty EstimatedTotalTextProperty =
            BindableProperty.Create(
                nameof(CheckoutEstimateModel.EstimatedTotalText),
                typeof(string),
                typeof(CheckoutEstimateModel),
                CheckoutEstimateModel.DEFAULT_PRICE_TEXT);

        /// <summary>
        /// The coupon value is held and displayed as a positive amount; it is subtracted only when
        /// the total and the tax base are computed.
        /// </summary>
        public readonly BindableProperty TotalCouponValueProperty =
            BindableProperty.Create(
                nameof(CheckoutEstimateModel.TotalCouponValue),
                typeof(decimal),
                typeof(CheckoutEstimateModel),
                propertyChanged: (b, o, n) =>
                {
                    var estimateModel = b as CheckoutEstimateModel;
                    if (estimateModel != null && n is decimal)
                    {
                        var v = (decimal)n;
                        estimateModel.TotalCouponValueText = v <= decimal.Zero
                            ? CheckoutEstimateModel.DEFAULT_PRICE_TEXT
                            : v.ToString(CheckoutEstimateModel.PRICE_TEXT_FORMAT);
                    }
                });

        public readonly BindableProperty TotalCouponValueTextProperty =
            BindableProperty.Create(
                nameof(CheckoutEstimateModel.TotalCouponValueText),
                typeof(string),
                typeof(CheckoutEstimateModel),
                CheckoutEstimateModel.DEFAULT_PRICE_TEXT);

        /// <summary>
        /// No default is given, so this starts as false until SetCouponValue runs.
        /// </summary>
        public readonly BindableProperty CouponValidProperty =
            BindableProperty.Create(
                nameof(CheckoutEstimateModel.CouponValid),
                typeof(bool),
                typeof(CheckoutEstimateModel));

        public readonly BindableProperty ShowDisclaimerProperty =
            BindableProperty.Create(
                nameof(CheckoutEstimateModel.ShowDisclaimer),
                typeof(bool),
                typeof(CheckoutEstimateModel),
                false);

        public readonly BindableProperty DisclaimerTextProperty =
            BindableProperty.Create(
                nameof(CheckoutEstimateModel.DisclaimerText),
                typeof(string),
                typeof(CheckoutEstimateModel),
                string.Empty);

        /// <summary>
        /// The precision is the number of decimal places AdjustPrecision rounds to; Math.Round
        /// throws ArgumentOutOfRangeException at rounding time if it is outside 0 to 28.
        /// </summary>
        public CheckoutEstimateModel(int pricePrecision)
        {
            this.PricePrecision = pricePrecision;
        }

        #region public properties
        public decimal Subtotal
        {
            get
            {
                return (decimal)this.GetValue(SubtotalProperty);
            }

            set
            {
                this.SetValue(SubtotalProperty, value);
            }
        }

        public string SubtotalText
        {
            get
            {
                return (string)this.GetValue(SubtotalTextProperty);
            }

            set
            {
                this.SetValue(SubtotalTextProperty, value);
            }
        }

        public decimal EstimatedTax
        {
            get
            {
                return (decimal)this.GetValue(EstimatedTaxProperty);
            }

            set
            {
                this.SetValue(EstimatedTaxProperty, value);
            }
        }

        public string EstimatedTaxText
        {
            get
            {
                return (string)this.GetValue(EstimatedTaxTextProperty);
            }

            set
            {
                this.SetValue(EstimatedTaxTextProperty, value);
            }
        }

        public decimal EstimatedShipping
        {
            get
            {
                return (decimal)this.GetValue(EstimatedShippingProperty);
            }

            set
            {
                this.SetValue(EstimatedShippingProperty, value);
            }
        }

        public string EstimatedShippingText
        {
            get
            {
                return (string)this.GetValue(EstimatedShippingTextProperty);
            }

            set
            {
                this.SetValue(EstimatedShippingTextProperty, value);
            }
        }

        public decimal EstimatedTotal
        {
            get
            {
                return (decimal)this.GetValue(EstimatedTotalProperty);
            }

            set
            {
                this.SetValue(EstimatedTotalProperty, value);
            }
        }

        public string EstimatedTotalText
        {
            get
            {
                return (string)this.GetValue(EstimatedTotalTextProperty);
            }

            set
            {
                this.SetValue(EstimatedTotalTextProperty, value);
            }
        }

        public decimal TotalCouponValue
        {
            get
            {
                return (decimal)this.GetValue(TotalCouponValueProperty);
            }

            set
            {
                this.SetValue(TotalCouponValueProperty, value);
            }
        }

        public string TotalCouponValueText
        {
            get
            {
                return (string)this.GetValue(TotalCouponValueTextProperty);
            }

            set
            {
                this.SetValue(TotalCouponValueTextProperty, value);
            }
        }

        public bool ShowDisclaimer
        {
            get
            {
                return (bool)this.GetValue(ShowDisclaimerProperty);
            }

            set
            {
                this.SetValue(ShowDisclaimerProperty, value);
            }
        }

        public string DisclaimerText
        {
            get
            {
                return (string)this.GetValue(DisclaimerTextProperty);
            }

            set
            {
                this.SetValue(DisclaimerTextProperty, value);
            }
        }

        public int PricePrecision { get; private set; }

        /// <summary>
        /// TaxFreight and TaxRate are plain properties with no change notification;
        /// UpdatePriceDisplays copies them from the cart and CalculateEstimatedTax reads them.
        /// </summary>
        public bool TaxFreight { get; set; }

        public decimal TaxRate { get; set; }

        public bool CouponValid
        {
            get
            {
                return (bool)this.GetValue(CouponValidProperty);
            }

            set
            {
                this.SetValue(CouponValidProperty, value);
            }
        }

        #endregion

        #region private methods

        private decimal AdjustPrecision(decimal value)
        {
            // Math.Round defaults to banker's rounding (MidpointRounding.ToEven), so with
            // precision 2, 2.345 becomes 2.34 and 2.355 becomes 2.36.
            return Math.Round(value, this.PricePrecision);
        }

        private void SetCouponValue(CouponReturn coupon)
        {
            // Zeroing first means an absent or unusable coupon clears any value left from an
            // earlier update.
            this.TotalCouponValue = decimal.Zero;

            if (coupon != null && coupon.Usable)
            {
                this.TotalCouponValue = coupon.Value;
                this.CouponValid = true;
            }
            else
            {
                this.CouponValid = false;
            }
        }

        private void UpdateCartSummaryText()
        {
            // The disclaimer is hidden only when all three amounts are positive. Otherwise the
            // message is chosen in order: both shipping and tax non-positive, then tax
            // non-positive, and in every other case the shipping message.
            if (this.Subtotal > decimal.Zero &&
                        this.EstimatedTax > decimal.Zero &&
                        this.EstimatedShipping > decimal.Zero)
            {
                this.ShowDisclaimer = false;
                this.DisclaimerText = "";
            }
            else
            {
                this.ShowDisclaimer = true;
                if (this.EstimatedShipping <= decimal.Zero &&
                    this.EstimatedTax <= decimal.Zero)
                {
                    this.DisclaimerText = "Shipping and Tax will be calculated at time of shipment.";
                }
                else if (this.EstimatedTax <= decimal.Zero)
                {
                    this.DisclaimerText = "Tax will be calculated at time of shipment";
                }
                else
                {
                    this.DisclaimerText = "Shipping charges will be calculated at time of shipment";
                }
            }
        }

        private void SetSubtotal(System.Collections.Generic.IEnumerable<ShopCartLineModel> lines)
        {
            // Each += goes through SetValue, so SubtotalText is rewritten after every line. An
            // empty sequence leaves the subtotal at 0, which shows "---".
            this.Subtotal = decimal.Zero;

            foreach (var line in lines)
            {
                // The unit price is rounded before it is multiplied by quantity: with precision 2,
                // a price of 1.005 rounds to 1.00, and 3 units add 3.00.
                this.Subtotal += (this.AdjustPrecision(line.Price) * (decimal)line.OrderQty);
            }
        }

        private void UpdateEstimatedTotal()
        {
            // Total is subtotal minus coupon plus tax plus shipping, each rounded first; for
            // example 100 − 10 + 7.20 + 5 = 102.20. If the coupon exceeds the rest, the total goes
            // negative and its text shows "---".
            this.EstimatedTotal =
                this.AdjustPrecision(this.Subtotal) -
                this.AdjustPrecision(this.TotalCouponValue) +
                this.AdjustPrecision(this.EstimatedTax) +
                this.AdjustPrecision(this.EstimatedShipping);

            // The disclaimer is re-evaluated on every total recompute, so it always reflects the
            // latest tax and shipping.
            this.UpdateCartSummaryText();
        }

        private decimal CalculateEstimatedTax()
        {
            // Shipping joins the taxable base only when TaxFreight is set. With subtotal 100,
            // coupon 10, shipping 5 and rate 0.08, the tax is 7.60 with freight and 7.20 without.
            // The product itself is not rounded here; rounding is applied when the total is
            // computed.
            return (this.AdjustPrecision(this.Subtotal) - this.AdjustPrecision(this.TotalCouponValue) +
                (this.TaxFreight ? this.AdjustPrecision(this.EstimatedShipping) : decimal.Zero)) * this.TaxRate;
        }

        /// <summary>
        /// Both this method and the update paths that call it store the tax and then rebuild the
        /// total, so the total and the disclaimer follow immediately.
        /// </summary>
        public void SetEstimatedTax(decimal taxAmount)
        {
            this.EstimatedTax = taxAmount;
            this.UpdateEstimatedTotal();
        }

        private void SetShippingAmount(ShipChargeModel shipping)
        {
            this.EstimatedShipping = decimal.Zero;

            if (shipping != null)
            {
                // Picks the ship option whose Uid matches SelectedUid. If none matches, or the
                // option's TotalShip is not positive, shipping stays 0. The gate tests TotalShip,
                // while the amount stored is ShipValue.
                var shipOption = shipping.ShipOptions.Where(s => s.Uid == shipping.SelectedUid).FirstOrDefault();

                if (shipOption != null && shipOption.TotalShip > decimal.Zero)
                {
                    this.EstimatedShipping = shipOption.ShipValue;
                }
            }
        }
        #endregion

        public void ResetPrices()
        {
            // Clears subtotal, coupon, shipping and total, which resets their texts to "---".
            // EstimatedTax, CouponValid and the disclaimer are not touched here.
            this.Subtotal = decimal.Zero;
            this.TotalCouponValue = decimal.Zero;
            this.EstimatedShipping = decimal.Zero;
            this.EstimatedTotal = decimal.Zero;
        }
        #region internal methods

        internal void UpdatePriceDisplays(ShopCart cart, CouponReturn coupon, ShipChargeModel shipping)
        {
            // Subtotal, coupon and shipping are set first, and the cart's freight flag and rate
            // are copied before tax is calculated, because CalculateEstimatedTax reads all of
            // them.
            this.SetSubtotal(cart.Lines);
            this.SetCouponValue(coupon);
            this.SetShippingAmount(shipping);

            this.TaxFreight = cart.TaxFreight;
            this.TaxRate = cart.TaxRate;

            this.SetEstimatedTax(this.CalculateEstimatedTax());
            this.UpdateEstimatedTotal();
        }

        /// <summary>
        /// This overload leaves shipping and tax at their current values; the total is rebuilt from
        /// those together with the new subtotal and coupon.
        /// </summary>
        internal void UpdatePriceDisplays(CheckoutModel checkout)
        {
            this.SetSubtotal(checkout.Lines);
            this.SetCouponValue(checkout.Head.Coupon);
            this.UpdateEstimatedTotal();
        }

        public async Task GetUpdatedTax(CheckoutAddressInfo address)
        {
            // Tax is zeroed before the await, so EstimatedTaxText shows "---" while the request is
            // pending. The total is not rebuilt until the result arrives; if EstimateTax throws,
            // tax stays at zero and the total stays unchanged.
            this.EstimatedTax = decimal.Zero;

            // The request carries the current EstimatedShipping, so shipping should be set before
            // this is called.
            var taxResult = await ApiHelper.CurrentAccess.EstimateTax(
                                            new CheckoutTaxInfo()
                                            {
                                                Address = address,
                                                SelectedShipMethodAmount = this.EstimatedShipping
                                            });

            // A null result or a null TotalTaxToCollect counts as zero tax, which then drives the
            // disclaimer's tax message.
            this.SetEstimatedTax(taxResult?.TotalTaxToCollect ?? decimal.Zero);
        }

        internal void UpdateTaxEstimate(PickupLocations pickupLocation)
        {
            // Without a pickup location the tax becomes 0, and the total is still rebuilt through
            // SetEstimatedTax.
            decimal tax = default(decimal);

            if (pickupLocation != null)
            {
                var chargeTax = pickupLocation.ChargeTaxOnFreight;
                // Unlike CalculateEstimatedTax, this base uses unrounded amounts along with the
                // pickup location's own rate and freight flag. For example, subtotal 50, coupon 0,
                // shipping 10, freight charged and rate 0.1 give a tax of 6.
                decimal amount = this.Subtotal - this.TotalCouponValue;

                if (chargeTax)
                {
                    amount += this.EstimatedShipping;
                }

                tax = amount * pickupLocation.TaxRate;
            }

            this.SetEstimatedTax(tax);
        }

        /// <summary>
        /// Only shipping and the total change here; tax is not recomputed, so a tax that depends on
        /// shipping needs one of the tax updates run afterward.
        /// </summary>
        internal void SetEstimatedShipping(decimal newShippingAmount)
        {
            this.EstimatedShipping = newShippingAmount;
            this.UpdateEstimatedTotal();
        }

        #endregion
    }
}
