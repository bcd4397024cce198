/*
 * Quantity and UOM for one cart line, keyed by its line id.
 */
namespace ApiModels
{
    public class PriceQtyModel
    {
        public long LineID { get; set; }
        public long Qty { get; set; }
        public string UOM { get; set; }
    }
}
