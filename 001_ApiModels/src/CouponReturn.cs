/*
 * Result of checking a coupon: code, display text, value, whether it is usable, and which cart
 * lines it applies to, ships free or adds free.
 */
using System.Collections.Generic;

namespace ApiModels
{
    public class CouponReturn
    {
        public IEnumerable<SimpleCartLineModel> FreeShipItems { get; set; }
        public bool IsFreeShip { get; set; }
        public IEnumerable<WaCouponFreeItemDetails> FreeItems { get; set; }
        public string DisplayText { get; set; }
        public decimal Value { get; set; }
        public bool Usable { get; set; }
        public string CouponCode { get; set; }
        public IEnumerable<SimpleCartLineModel> ApplicableItems { get; set; }
    }

    /// <summary>
    /// Adds a description to the free-item record from WaCouponFreeItems.
    /// </summary>
    public class WaCouponFreeItemDetails : WaCouponFreeItems
    {
        public string Description { get; set; }
    }
}
