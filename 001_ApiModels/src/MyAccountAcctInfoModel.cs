/*
 * Extends MyAccountBaseModel with the user profile and, for payment, shipping type and ship-to, a
 * default string beside a sequence of options.
 */
using System.Collections.Generic;

namespace ApiModels
{
    public class MyAccountAcctInfoModel : MyAccountBaseModel
    {
        public SimpleUser UserProfile { get; set; }
        public string DefaultPaymentMethod { get; set; }
        public IEnumerable<PaymentOptions> PaymentOptions { get; set; }
        public string DefaultShipType { get; set; }
        public IEnumerable<ShipCharges> ShippingOptions { get; set; }
        public string DefaultShipTo { get; set; }
        public IEnumerable<AddressInfo> ShipToOptions { get; set; }
        
    }
}
