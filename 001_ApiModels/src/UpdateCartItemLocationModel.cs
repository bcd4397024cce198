/*
 * Request to change a cart item's location, with the new location id, part number, item id and
 * available quantity.
 */
namespace ApiModels
{
    public class UpdateCartItemLocationModel
    {
        public long Uid { get; set; }
        public long NewLocation { get; set; }
        public long MyProperty { get; set; }
        public string PartNo { get; set; }
        public string ItemId { get; set; }
        public long AvailQty { get; set; }
    }
}
