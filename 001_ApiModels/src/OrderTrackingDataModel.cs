/*
 * Flat record tying an invoice to its order, purchase order, customer and carrier tracking number.
 * InvoiceAmount is decimal, unlike the double totals in the invoice header view model.
 */
using System;

namespace ApiModels
{
    public class OrderTrackingDataModel
    {
        public DateTime InvDate { get; set; }
        public string InvNumber { get; set; }
        public string Carrier { get; set; }
        public string TrackingNumber { get; set; }
        public string OrderNumber { get; set; }
        public string PONumber { get; set; }
        public decimal InvoiceAmount { get; set; }
        public string CustomerCode { get; set; }
    }
}
