using ApiModels;
using SolriDex.Models;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace SolriDex.Pages.MyAccount
{
    /// <summary>
    /// Summary Model for display on Cell 
    /// </summary>
    public class OrderCartSummaryContainer
    {
        public OrderCartSummaryContainer(OrderCartSummary summary)
        {
            Summary = summary;
        }

        public OrderCartSummary Summary { get; set; }

        public bool ShowOrderNumber
        {
            get
            {
                // An ERP number counts only when present and not the literal "PENDING"; a null
                // Summary or a missing or pending number yields false.
                return Summary != null
                    && !Summary.ERPOrderNumber.IsNullOrEmpty()
                    && Summary.ERPOrderNumber != "PENDING";
            }
        }
        
        /// <summary>
        /// Display Cart Number until an Order Number is available
        /// </summary>
        public string OrderNumber
        {
            get
            {
                // A null Summary gives null; otherwise the cart number is shown until an ERP
                // number is assigned.
                return !ShowOrderNumber ? Summary?.CartNumber.ToString() : Summary?.ERPOrderNumber;
            }
        }
    }
}
