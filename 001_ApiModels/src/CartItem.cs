/*
 * Item to place in a cart: code, quantity as a long, location, UoM and where it was added from.
 */
using System.Net.Http;

namespace ApiModels
{
    public class CartItem
    {
        public string ItemCode { get; set; }
        public long Quantity { get; set; }
        public string Location { get; set; }
        public string UoM { get; set; }
        public string AddedFrom { get; set; }
    }
}
