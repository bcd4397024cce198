/*
 * Everything the checkout page needs: cart lines and head, plus user-specific data such as ship-to
 * addresses, payment options, PO and tax flags, spending limit info, custom header fields and the
 * minimum order value.
 */
using System.Collections.Generic;

namespace ApiModels
{
    public class CheckoutModel
    {
        public IEnumerable<ShopCartLineModel> Lines { get; set; }
        public CartHeadModel Head { get; set; }

        //User specific stuff
        public List<CheckoutAddressInfo> ShipTos { get; set; }
        /// <summary>
        /// CartNo sits beside Head.CartNo; nothing in this class keeps the two equal.
        /// </summary>
        public long CartNo { get; set; }
        public string UsersName { get; set; }
        public List<PaymentOptions> PmtOptions { get; set; }
        public bool EnableAddrEntry { get; set; }
        public bool PORequired { get; set; }
        public bool Taxable { get; set; }
        public SpendingLimitModel SpendingLimitInfo { get; set; }
        public bool IsAnonymous { get; set; }
        public IEnumerable<CustomCartHeaderFields> CustomerHeaderFields { get; set; }
    public bool AllowRequestedShipDate { get; set; }
    public bool IsRetail { get; set; }
    public bool LocalAddressesDisabled { get; set; }
    public bool DisableCheckoutWhenExisting { get; set; }
    /// <summary>
    /// MinimumOrderValue is a decimal like ShopCart.MinimumOrderValue and starts at zero when not
    /// set.
    /// </summary>
    public decimal MinimumOrderValue { get; set; }
    }
}
