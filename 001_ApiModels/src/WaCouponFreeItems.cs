/*
 * Pairs a part number with a long free quantity.
 */
namespace ApiModels
{
    public class WaCouponFreeItems
    {
        public string PartNo { get; set; }
        public long FreeQty { get; set; }
    }
}
