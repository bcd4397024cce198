/*
 * Gathers one order: header values, ship-to address, line list, notes, shipments, invoices and
 * many dates. Every date is a non-nullable DateTime, so an unset one defaults to DateTime.MinValue
 * rather than null.
 */
using System;
using System.Collections.Generic;

namespace ApiModels
{
	public class OrderInfo
	{
		public DateTime PmDate { get; set; }
		public DateTime ExpectedCompletionDate { get; set; }
		public DateTime RequestedShipDate { get; set; }
		public DateTime PromiseDate { get; set; }
		public DateTime OriginalPromiseDate { get; set; }
		public DateTime DateOrderCompleted { get; set; }
		public DateTime RequestedDate { get; set; }
		public List<Notes> Notes { get; set; }
		public DateTime CloseDate { get; set; }
		public bool Completed { get; set; }
		public List<Shipments> Shipments { get; set; }
		public List<InvoiceHeader> Invoices { get; set; }
		public string Packing_Basis { get; set; }
		public string ShipInstr { get; set; }
		public AddressInfo Address { get; set; }
		public string PONumber { get; set; }
		public List<OrdInfoLine> ItemList { get; set; }
		public bool IsQuote { get; set; }
		public string ShipToName { get; set; }
		public DateTime OrderDate { get; set; }
		public string CustomerCode { get; set; }
		public string OrderNo { get; set; }
		/// <summary>
		/// A plain bool, so false is both the default and an explicit result.
		/// </summary>
		public bool IsValid { get; set; }
		public DateTime ExpediteDate { get; set; }
		public DateTime AcknowledgementDate { get; set; }
	}
}
