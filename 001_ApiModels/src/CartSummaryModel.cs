/*
 * Holds an item count and a subtotal string, which the constructor sets to empty rather than
 * leaving it null.
 */
namespace ApiModels
{
    public class CartSummaryModel
    {
        public CartSummaryModel()
        {
            SubTotal = "";
        }
        public int ItemCount { get; set; }
        public string SubTotal { get; set; }
    }
}
