/*
 * Reports an add-to-cart attempt: the item asked for, the cart id, whether it worked, a status
 * message and a list of additional SKUs.
 */
using System.Collections.Generic;

namespace ApiModels
{
    public class AddToCartResponse
    {
        public CartItem RequestedItem { get; set; }
        public long CartId { get; set; }
        public bool IsAddSuccessful { get; set; }
        public string StatusMessage { get; set; }
        public IEnumerable<SimpleSku> AdditionalItemList { get; set; }
    }
}
