/*
 * Cart page state: the lines plus cart-wide settings for tax, shipping, coupons, spending limit,
 * requested ship dates, unit handling, pricing precision and whether checkout is allowed.
 */
using System;
using System.Collections.Generic;

namespace ApiModels
{
    public class ShopCart
    {
        /// <summary>
        /// Sets Lines, ShipOptions and SpendingLimitInfo to empty objects so these three are not
        /// null on a new cart; TaxItems and the string fields start as null.
        /// </summary>
        public ShopCart()
        {
            Lines = new List<ShopCartLineModel>();
            ShipOptions = new List<ShipCharges>();
            SpendingLimitInfo = new SpendingLimitModel();
        }

        public IEnumerable<ShopCartLineModel> Lines { get; set; }

        public bool EnableNotes { get; set; }
        public decimal TaxRate { get; set; }
        public IEnumerable<string> TaxItems { get; set; }
        public bool TaxFreight { get; set; }
        public IEnumerable<ShipCharges> ShipOptions { get; set; }
        public string ShipZip { get; set; }
        public string SelectedShip { get; set; }
        public string SelectedShipType { get; set; }
        public string SelectedShipName { get; set; }
        public bool ShowExpressCheckout { get; set; }
        public bool IsPunchout { get; set; }
        public SpendingLimitModel SpendingLimitInfo { get; set; }
        public bool EnableCoupons { get; set; }
        public decimal CartWeight { get; set; }
        public string WebDiscount { get; set; }
        public string CartDisclaimer { get; set; }
        public string InfoData { get; set; }
        public decimal MinimumOrderValue { get; set; }
        public bool AllowMultipleUOM { get; set; }
        public bool ShowLinkToStockDetail { get; set; }
        public bool AllowRequestedShipDate { get; set; }
        /// <summary>
        /// Both ship dates are non-nullable DateTime values, so they hold DateTime.MinValue until
        /// set.
        /// </summary>
        public DateTime MinRequestedShipDate { get; set; }
        public DateTime DefaultRequestedShipDate { get; set; }
        /// <summary>
        /// PricingDecimals is an int count with no range enforced here; it starts at zero.
        /// </summary>
        public int PricingDecimals { get; set; }
        public bool HideInvInfo { get; set; }
        public bool PreventCheckout { get; set; }
        public long CartNumber { get; set; }
    }
}
