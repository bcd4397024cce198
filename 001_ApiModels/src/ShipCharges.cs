/*
 * One shipping option with its type, display texts, method id, zips, weight, account, costs and
 * raw XML text.
 */
namespace ApiModels
{
    public class ShipCharges
    {
        public long Uid { get; set; }
        public string ExtraInfoMessage { get; set; }
        public ShipTypes ShipType { get; set; }
        public long ShipExcpValID { get; set; }
        public string OneLineDisplay { get; set; }
        public string DisplayText { get; set; }
        public string ShipMethodID { get; set; }
        public decimal ShipValue { get; set; }
        public decimal HandlingFee { get; set; }
        /// <summary>
        /// TotalShip is stored on its own; this class does not compute it from ShipValue and
        /// HandlingFee.
        /// </summary>
        public decimal TotalShip { get; set; }
        public string ShipFromZip { get; set; }
        public string ShipToZip { get; set; }
        public decimal ShipWeight { get; set; }
        public string ShipAccount { get; set; }
        public string RawXML { get; set; }
    }
}
