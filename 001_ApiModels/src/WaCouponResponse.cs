/*
 * Result of a coupon lookup: found and applicable flags, a message, free shipping, free items and
 * a dollar value held as a double.
 */
using System;
using System.Collections.Generic;

namespace ApiModels
{
    public class WaCouponResponse
    {
        public Boolean IsCouponFound { get; set; }
        public Boolean CanBeApplied { get; set; }
        public String Info { get; set; }
        public Boolean FreeShipping { get; set; }
        public List<WaCouponFreeItems> FreeItems { get; set; }
        public double DollarValue { get; set; }
    }

}
