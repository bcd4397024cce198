/*
 * Links a cart number and date to a customer code, an ERP order number string and a PO number.
 */
using System;

namespace ApiModels
{
    public class OrderCartSummary
    {
        public DateTime CartDate { get; set; }
        public long CartNumber { get; set; }
        public string CustCode { get; set; }
        public string ERPOrderNumber { get; set; }
        public string PONumber { get; set; }
    }
}
