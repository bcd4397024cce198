/*
 * Has the same four properties as FooterItems: two flag strings, a description and a double value.
 */
namespace ApiModels
{
    public class OrderInfoFooterItemsViewModel
    {
        public string TaxFlag { get; set; }
        public string OtherFlag { get; set; }
        public string Description { get; set; }
        public double ItemVal { get; set; }
    }
}
