/*
 * Invoice header shape for order detail views, combining totals, dates, addresses, carrier
 * tracking and footer rows. Money fields are double. The DateTime fields are non-nullable, so any
 * date left unset reads as DateTime.MinValue rather than null.
 */
using System;
using System.Collections.Generic;

namespace ApiModels
{
    public class OrderInfoInvoiceHeaderViewModel
    {
        #region Properties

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
        /// Non-nullable like every date in this class, so a missing due date shows up as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime DiscDueDate { get; set; }
        public DateTime NetDueDate { get; set; }

        public bool Consolidated { get; set; }

        /// <summary>
        /// A consolidated invoice can hold child invoices of this same type, so the structure may
        /// nest. An unset list is null rather than empty.
        /// </summary>
        public List<OrderInfoInvoiceHeaderViewModel> SubInvoices { get; set; }

        public double OtherCharge { get; set; }

        public List<OrderInfoFooterItemsViewModel> FooterList {get;set;}
        public string DocType { get; set; }
        public string InvNumber { get; set; }
        public DateTime InvDate { get; set; }
        public string OrdNumber { get; set; }
        public OrderInfoERPSvcCustomerAddressViewModel Bill2Address { get; set; }
        public OrderInfoERPSvcCustomerAddressViewModel Ship2Address { get; set; }
        public string DirectShip { get; set; }
        public string COD { get; set; }
        public string CustomerID { get; set; }
        public string PONumber { get; set; }
        public string TermsDesc { get; set; }
        public string CarrierName { get; set; }
        public string TrackingNo { get; set; }
        public string TrackingLinkHref { get; set; }
        #endregion
    }
}
