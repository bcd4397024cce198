/*
 * Input for applying a coupon: a coupon code together with the cart lines it is checked against.
 */
using System.Collections.Generic;

namespace ApiModels
{
    public class ApplyCouponModel
    {
        public List<ShopCartLineModel> Lines { get; set; }
        public string CouponCode { get; set; }
    }
}
