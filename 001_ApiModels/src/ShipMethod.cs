/*
 * Describes one ship method with a long Uid, display text, string ShipMethodID, int ShipExcpValID
 * and a ShipTypes value.
 */
namespace ApiModels {
    public class ShipMethod {
        public long Uid { get; set; }
        public string DisplayText { get; set; }
        public string ShipMethodID { get; set; }
        public int ShipExcpValID { get; set; }
        public ShipTypes ShipType { get; set; }
    }
}
