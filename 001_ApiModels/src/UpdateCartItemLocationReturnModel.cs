/*
 * Location name, id and inventory display text returned after a location change.
 */
namespace ApiModels
{
    public class UpdateCartItemLocationReturnModel
    {
        public string LocationName { get; set; }
        public long LocationID { get; set; }
        public string InventoryDisplay { get; set; }
    }
}
