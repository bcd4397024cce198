/*
 * Shipping options for a cart, the selected option's id, pickup location, info text and free-ship
 * item strings.
 */
using System.Collections.Generic;

namespace ApiModels
{
    public class ShipChargeModel
    {
        public List<ShipCharges> ShipOptions { get; set; }
        public long SelectedUid { get; set; }
        public string PickupLocation { get; set; }
        public string Info { get; set; }
        public IEnumerable<string> FreeShipItems { get; set; }
    }
}
