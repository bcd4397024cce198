/*
 * Records one shipment's date with tracking info, tracking number and shipment number strings.
 */
using System;

namespace ApiModels
{
    public class Shipments
    {
        public DateTime ShipmentDate { get; set; }
        public string TrackingInfo { get; set; }
        public string TrackingNumber { get; set; }
        public string ShipmentNumber { get; set; }
    }
}
