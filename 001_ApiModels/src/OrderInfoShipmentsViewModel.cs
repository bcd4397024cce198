/*
 * One shipment row: its date plus tracking and shipment identifiers held as plain strings.
 */
using System;

namespace ApiModels
{
    public class OrderInfoShipmentsViewModel
    {
        public DateTime ShipmentDate { get; set; }
        public string TrackingInfo { get; set; }
        public string TrackingNumber { get; set; }
        public string ShipmentNumber { get; set; }
    }
}
