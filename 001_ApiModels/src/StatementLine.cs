/*
 * Describes one statement row with invoice number, amounts, dates and PO; NetDueDate and
 * TermsDueDate are separate non-nullable dates.
 */
using System;

namespace ApiModels
{
    public class StatementLine
    {
        public double InvAmount { get; set; }
        public DateTime InvDate { get; set; }
        public string InvNumber { get; set; }
        public double InvOpenAmount { get; set; }
        public DateTime NetDueDate { get; set; }
        public string PONumber { get; set; }
        public DateTime TermsDueDate { get; set; }
    }
}
