/*
 * Describes one invoice header: document, order and PO numbers, dates, bill-to and ship-to
 * addresses, carrier tracking, and double money fields such as subtotal, tax, freight, payments
 * and discount. A consolidated invoice can list further InvoiceHeader objects in SubInvoices, so
 * the type forms a tree. FooterList carries extra labelled amounts.
 */
using System;
using System.Collections.Generic;

namespace ApiModels
{
    public class InvoiceHeader
    {
        public string PickTicketNo { get; set; }
        public string SalesrepName { get; set; }
        public string Taker { get; set; }
        public double SubTotal { get; set; }
        public double TaxTotal { get; set; }
        public double Freight { get; set; }
        public DateTime OrderDate { get; set; }
        public double TotalDue { get; set; }
        public double MemoAmt { get; set; }
        public double TermsTaken { get; set; }
        public double AppliedPayment { get; set; }
        public string PrintedFlag { get; set; }
        public DateTime PrintDate { get; set; }
        public string DeliveryInstr { get; set; }
        public double PreviouslyPaid { get; set; }
        public double DiscAmount { get; set; }
        /// <summary>
        /// DiscDueDate and NetDueDate are non-nullable, so a date that was never set reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime DiscDueDate { get; set; }
        public DateTime NetDueDate { get; set; }
        /// <summary>
        /// Stored apart from SubInvoices; nothing in this type ties the flag to the list's
        /// contents.
        /// </summary>
        public bool Consolidated { get; set; }
        public List<InvoiceHeader> SubInvoices { get; set; }
        public double OtherCharge { get; set; }
        public List<FooterItems> FooterList { get; set; }
        public string DocType { get; set; }
        public string InvNumber { get; set; }
        public DateTime InvDate { get; set; }
        public string OrdNumber { get; set; }
        public ERPSvcCustomerAddress Bill2Address { get; set; }
        public ERPSvcCustomerAddress Ship2Address { get; set; }
        public string DirectShip { get; set; }
        public string COD { get; set; }
        public string CustomerID { get; set; }
        public string PONumber { get; set; }
        public string TermsDesc { get; set; }

		public string CarrierName { get; set; }
		public string TrackingNo { get; set; }
		/// <summary>
		/// The link target is a plain string, kept beside the carrier name and tracking number.
		/// </summary>
		public string TrackingLinkHref { get; set; }
	}
}
