/*
 * Describes one order line with item text, quantities, prices and the purchase order data tied to
 * it. SubAssemblyLines nests further OrdInfoLine objects, while OELineUID and ParentOELineUID are
 * held as strings.
 */
using System;
using System.Collections.Generic;

namespace ApiModels
{
	public class OrdInfoLine
	{
		public string PricingUnit { get; set; }
		public string PONumber { get; set; }
		public bool POLineComplete { get; set; }
		/// <summary>
		/// PO dates are non-nullable DateTime values, so a date that was never set reads as
		/// DateTime.MinValue.
		/// </summary>
		public DateTime POLineDateDue { get; set; }
		public DateTime POLineRequiredDate { get; set; }
		public DateTime POLineRecvDate { get; set; }
		public long POQtyReceived { get; set; }
		public string POType { get; set; }
		public DateTime POHdrDateDue { get; set; }
		public List<Notes> Notes { get; set; }
		public List<OrdInfoLine> SubAssemblyLines { get; set; }
		public string ParentOELineUID { get; set; }
		public string OELineUID { get; set; }
		public DateTime PickDate { get; set; }
		/// <summary>
		/// A double, while every other Qty property in this type is a long.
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
		/// An int, unlike the long UnitSize.
		/// </summary>
		public int PricingUnitSize { get; set; }
		public string UOM { get; set; }
		public string Disposition { get; set; }
		public long QtyAllocated { get; set; }
		public long QtyOnPickTicket { get; set; }
		/// <summary>
		/// Invoiced quantity converted to the line's unit of measure.
		/// </summary>
		public long QtyInvoicedUOMConverted { get; set; }
		public long QtyInvoiced { get; set; }
		public string ExtendedDesc { get; set; }
		public string CustomerPartNumber { get; set; }
		public double ExtendedPrice { get; set; }
	}
}
