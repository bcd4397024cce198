/*
 * Extends MyAccountBaseModel with one InvoiceHeader and its lines, the current cart number,
 * customer code, statement address and two RMA settings.
 */
using System.Collections.Generic;

namespace ApiModels
{
    public class MyAccountInvoiceViewModel : MyAccountBaseModel
    {
        public InvoiceHeader InvoiceHeader { get; set; }
        public List<InvoiceLine> InvoiceLines { get; set; }
        public long CurrentCartNo { get; set; }
        public string CustCode { get; set; }
        public bool EnableRMA { get; set; }
        public int MaxEnableRMADays { get; set; }
        public string StatementAddress { get; set; }
    }
}
