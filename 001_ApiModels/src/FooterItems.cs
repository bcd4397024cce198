/*
 * Holds one footer row: two flag strings, a description and a double value.
 */
namespace ApiModels
{
    public class FooterItems
    {
        public string TaxFlag { get; set; }
        public string OtherFlag { get; set; }
        public string Description { get; set; }
        public double ItemVal { get; set; }
    }
}
