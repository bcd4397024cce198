/*
 * Summarises an invoice for lists with number, date, value, PO and order numbers; consolidated
 * invoices nest further InvoiceHeaderModel entries in SubInvoices.
 */
using System;
using System.Collections.Generic;

namespace ApiModels
{
    public class InvoiceHeaderModel
    {
        public string InvoiceNumber { get; set; }
        public DateTime InvoiceDate { get; set; }
        public double InvoiceValue { get; set; }
        public string PONumber { get; set; }
        public string OrderNumber { get; set; }
        public bool IsConsolidated { get; set; }
        public IEnumerable<InvoiceHeaderModel> SubInvoices { get; set; }
    }
}
