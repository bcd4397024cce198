/*
 * Data for the order-complete view: the cart lines, the cart head, buyer identity and account
 * names, and analytics ids.
 */
using System.Collections.Generic;

namespace ApiModels
{
    public class CheckoutCompleteModel
    {
        /// <summary>
        /// Starts with an empty line list, a new ShopCart (whose constructor builds its own empty
        /// lists) and an empty user name, so these three are not null on a fresh instance;
        /// UserEmail and the other strings start as null.
        /// </summary>
        public CheckoutCompleteModel()
        {
            CartLines = new List<ShopCartLineModel>();
            CartHead = new ShopCart();
      UsersName = "";
        }
        public IEnumerable<ShopCartLineModel> CartLines { get; set; }
        public ShopCart CartHead { get; set; }
        public string UsersName { get; set; }
        public string UserEmail { get; set; }
        public string AccountName { get; set; }
        public string ProfileName { get; set; }
        public bool IsAnonymous { get; set; }
        public string WebDiscount { get; set; }
        public bool ShowRequestedShipDate { get; set; }
        public string GoogleAnalyticsId { get; set; }
        public string GoogleTagManagerId { get; set; }
    }
}
