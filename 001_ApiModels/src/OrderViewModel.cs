/*
 * Order summary wrapper plus the shape of an order line used inside order detail. OrderViewModel
 * points at a full OrderInfoViewModel and adds cart and pricing settings. OrdInfoLineViewModel
 * describes one line with quantities, pricing and any linked purchase order data, and it nests
 * sub-assembly lines of its own type.
 */
using System;
using System.Collections.Generic;

namespace ApiModels
{
    public class OrderViewModel
    {
        public OrderInfoViewModel OrderInfo { get; set; }

        public string OrderNumber { get; set; }
        public double Total { get; set; }
        public bool HasExistingCart { get; set; }
        public int EstimateDaysToAdd { get; set; }
        public int PricingDecimals { get; set; }
    }
    public class OrdInfoLineViewModel
    {

        public string PricingUnit { get; set; }
        public string PONumber { get; set; }
        public bool POLineComplete { get; set; }
        public DateTime POLineDateDue { get; set; }
        public DateTime POLineRequiredDate { get; set; }
        public DateTime POLineRecvDate { get; set; }
        public long POQtyReceived { get; set; }
        public string POType { get; set; }
        public DateTime POHdrDateDue { get; set; }
        public List<OrderInfoNotesViewModel> Notes { get; set; }
        /// <summary>
        /// Child lines of the same type. ParentOELineUID and OELineUID are string identifiers
        /// stored alongside them, and nothing in this class keeps them consistent with this list.
        /// </summary>
        public List<OrdInfoLineViewModel> SubAssemblyLines { get; set; }
        public string ParentOELineUID { get; set; }
        public string OELineUID { get; set; }
        public DateTime PickDate { get; set; }
        /// <summary>
        /// QtyCanceled is a double, while every other quantity on the line is a long.
        /// </summary>
        public double QtyCanceled { get; set; }
        public string Complete { get; set; }
        public DateTime OrdDate { get; set; }
        
        public string OrderNo { get; set; }
        public string ItemCode { get; set; }
        public string Description { get; set; }
        public long Qty { get; set; }
        public long UnitSize { get; set; }
        public double Price { get; set; }
        /// <summary>
        /// Price is a raw double, while Pricing carries its own formatted string and decimal
        /// amount, so the two can be filled independently.
        /// </summary>
        public PricingObject Pricing { get; set; }
        public int PricingUnitSize { get; set; }
        public string UOM { get; set; }
        public string Disposition { get; set; }
        public long QtyAllocated { get; set; }
        public long QtyOnPickTicket { get; set; }
        public long QtyInvoicedUOMConverted { get; set; }
        public long QtyInvoiced { get; set; }
        public string ExtendedDesc { get; set; }
        public string CustomerPartNumber { get; set; }
        public double ExtendedPrice { get; set; }
    }
}
