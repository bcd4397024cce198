/*
 * Tax summary: rate, freight flag, totals to collect and taxable, taxed item strings and per-line
 * tax details.
 */
using System.Collections.Generic;

namespace ApiModels
{
    public class TaxModel
    {
        public bool TaxFreight { get; set; }
        public decimal TaxRate { get; set; }
        public decimal TotalTaxToCollect { get; set; }
        public decimal TotalTaxableAmount { get; set; }
        public IEnumerable<string> TaxItems { get; set; }
        public IEnumerable<CustomerTaxInfo> TaxInfoList { get; set; }
    }
}
