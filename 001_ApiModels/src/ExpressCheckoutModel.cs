/*
 * Express checkout state: why it may be disabled, plus the PO number and whether PO is shown or
 * required.
 */
namespace ApiModels
{
    public class ExpressCheckoutModel
    {
        public string DisableReason { get; set; }
        public string PONumber { get; set; }
        public bool ShowPO { get; set; }
        public bool PORequired { get; set; }
    }
}
