/*
 * Describes one invoice line with item codes and text, long ordered, shipped and remaining
 * quantities, and both plain double prices and PricingObject forms.
 */
namespace ApiModels
{
    public class InvoiceLine
    {
        public string UOM { get; set; }
        public string Disposition { get; set; }
        public string ExtDesc { get; set; }
        public double ExtPrice { get; set; }
        public double UnitPrice { get; set; }
        public PricingObject Pricing { get; set; }
        public PricingObject ExtendedPricing { get; set; }
        public string ItemDesc { get; set; }
        public string ItemID { get; set; }
        public long RemainingQty { get; set; }
        public long ShipQty { get; set; }
        public long OrdQty { get; set; }
        /// <summary>
        /// A long here, unlike the string OELineUID in OrdInfoLine.
        /// </summary>
        public long OE_Line_UID { get; set; }
        public string OtherChargeItem { get; set; }
        public string TaxItem { get; set; }
        public string InvLineType { get; set; }
        public string AltCode { get; set; }
        public string SerialNumber { get; set; }
    }
}
