/*
 * Wraps OrdInfoLineViewModel rows with display options: a backorders-only flag, estimate text, PO
 * due date settings and pricing decimals.
 */
using System.Collections.Generic;

namespace ApiModels
{
    public class OpenBackorderViewModel
    {
        public bool ShowBackordersOnly { get; set; }
        public List<OrdInfoLineViewModel> OpenBackorders { get; set; }
        public string EstimatedArriveDateText { get; set; }
        public bool ShowPODueDate { get; set; }
        public int POEstimateDaysToAdd { get; set; }
        public int PricingDecimals { get; set; }
    }
}
