/*
 * Unit data: UOMDetails holds a name and decimal size, and UOMDisplay adds display text and a
 * default-sales-unit flag.
 */
namespace ApiModels
{
    public class UOMDisplay : UOMDetails
    {
        public string UOMDisplayText { get; set; }
        public bool IsDefaultSalesUnit { get; set; }
    }

    public class UOMDetails
    {
        public string UOMName { get; set; }
        public decimal UOMSize { get; set; }
    }
}
