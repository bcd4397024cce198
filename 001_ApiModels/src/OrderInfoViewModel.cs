/*
 * Full order detail view that gathers header fields, address, line items, notes, shipments and
 * invoices into one object for display. It holds no logic. Every date here is a non-nullable
 * DateTime, so an order that lacks, for example, an expedite or acknowledgement date carries
 * DateTime.MinValue.
 */
using System;
using System.Collections.Generic;

namespace ApiModels
{
    public class OrderInfoViewModel
    {

        #region Properties

        public bool Completed { get; set; }

        public List<OrderInfoShipmentsViewModel> Shipments { get; set; }

        /// <summary>
        /// Invoices reuse OrderInfoInvoiceHeaderViewModel, which can itself nest sub-invoices.
        /// </summary>
        public List<OrderInfoInvoiceHeaderViewModel> Invoices { get; set; }

        public String Packing_Basis { get; set; }

        public string ShipInstr { get; set; }

        public OrderInfoAddressInfoViewModel Address { get; set; }

        public DateTime CloseDate { get; set; }

        public string PONumber { get; set; }

        public bool IsQuote { get; set; }

        public string ShipToName { get; set; }

        public DateTime OrderDate { get; set; }

        public string CustomerCode { get; set; }

        public string OrderNo { get; set; }

        public bool IsValid { get; set; }

        /// <summary>
        /// Each line item may carry sub-assembly lines, so this list is the top level of a possible
        /// tree.
        /// </summary>
        public List<OrdInfoLineViewModel> ItemList { get; set; }

        public List<OrderInfoNotesViewModel> Notes { get; set; }

        public DateTime RequestedDate { get; set; }

        public DateTime DateOrderCompleted { get; set; }

        public DateTime OriginalPromiseDate { get; set; }

        public DateTime PromiseDate { get; set; }

        public DateTime RequestedShipDate { get; set; }

        public DateTime ExpectedCompletionDate { get; set; }

        public DateTime PmDate { get; set; }

        public DateTime ExpediteDate { get; set; }

        public DateTime AcknowledgementDate { get; set; }
        #endregion
    }
}
