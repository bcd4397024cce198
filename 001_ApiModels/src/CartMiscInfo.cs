/*
 * Holds a cart's double total weight and a discount text string.
 */
namespace ApiModels
{
	public class CartMiscInfo
	{
		public double TotalWeight { get; set; }
		public string DiscountText { get; set; }
	}
}
