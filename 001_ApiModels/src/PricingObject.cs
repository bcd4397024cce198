/*
 * Holds a price both as a decimal amount and as display text, with its currency, decimal count and
 * culture. ToString returns only the display text.
 */
namespace ApiModels
{
    public class PricingObject
    {
        public string PriceString { get; set; }
        public string CurrencySymbol { get; set; }
        public int PricingDecimals { get; set; }
        public decimal RawPrice { get; set; }
        public string CultureInfoString { get; set; }
        public string UOM { get; set; }
        public override string ToString()
        {
            return this.PriceString;
        }
    }
}
