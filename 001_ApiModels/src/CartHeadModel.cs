/*
 * Header data for one cart at checkout: cart number, ship-to address, payment method, PO number,
 * pickup location, instructions, applied coupon, order date and source strings.
 */
using System;

namespace ApiModels
{
    public class CartHeadModel
    {
        public long CartNo { get; set; }
        public CheckoutAddressInfo ShipAddress { get; set; }
        public PaymentTypes PaymentMethod { get; set; }
        public string PONumber { get; set; }
        public string PickupLoc { get; set; }
        public string SpecialInstr { get; set; }
        public bool ShipComplete { get; set; }
        /// <summary>
        /// Coupon holds the full CouponReturn, with its value and usable flag, not just the code.
        /// </summary>
        public CouponReturn Coupon { get; set; }
        public DateTime OrderDate { get; set; }
        public string CreationSource { get; set; }
        public string CompletionSource { get; set; }
    }
}
