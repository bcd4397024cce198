/*
 * Bundles a cart for display. It inherits company name, site address and phone from
 * MyAccountBaseModel, and adds the header, coupon response, line list and double totals.
 */
using System.Collections.Generic;

namespace ApiModels
{
    public class CartDetailModel : MyAccountBaseModel
    {
        public long CartNo { get; set; }
        public CartHeadModel CartHeader { get; set; }
        public WaCouponResponse CouponResponse { get; set; }
        public List<CartLine> CartLines { get; set; }
        public bool IsAnonymous { get; set; }
        /// <summary>
        /// Held apart from CartNo, so the cart shown and the current cart number can differ.
        /// </summary>
        public long CurrentCartNo { get; set; }
        public string ShippingAndHandlingLabelName { get; set; }
        public bool IsRetail { get; set; }
        public double CartTotal { get; set; }
        public double CartSubTotal { get; set; }
        public bool IsFreeGround { get; set; }
    }
}
