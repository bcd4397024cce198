/*
 * Holds a customer statement: address, double aging amounts and total due, customer code, date,
 * and two StatementLine lists.
 */
using System;
using System.Collections.Generic;

namespace ApiModels
{
    public class Statement
    {
        public ERPSvcCustomerAddress CustomerAddress { get; set; }
        public double CurrentAmount { get; set; }
        public double PastDueAmount { get; set; }
        public double PastDue30Amount { get; set; }
        public double PastDue60Amount { get; set; }
        public double TotalDueAmount { get; set; }
        public string CustomerCode { get; set; }
        public DateTime StatementDate { get; set; }
        public List<StatementLine> StatementLines { get; set; }
        /// <summary>
        /// Reuses StatementLine, so payment rows are held in fields named for invoices.
        /// </summary>
        public List<StatementLine> PaymentLines { get; set; }
        
    }
}
