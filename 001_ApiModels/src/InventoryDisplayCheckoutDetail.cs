/*
 * Stock at one location: name and id, available and due-in counts, and an over-display-limit flag.
 */
namespace ApiModels
{
    public class InventoryDisplayCheckoutDetail
    {
        public string LocName { get; set; }
        public long Avail { get; set; }
        public long DueIn { get; set; }
        public long LocID { get; set; }
        public bool OverDisplayLimit { get; set; }
    }
}
