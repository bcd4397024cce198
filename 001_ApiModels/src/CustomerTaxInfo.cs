/*
 * One tax line for a customer: ids for the line, tax group and jurisdiction, their descriptions,
 * and the tax percentage as a decimal.
 */
namespace ApiModels
{
    public class CustomerTaxInfo
    {
        public string LineId { get; set; }
        public string Id { get; set; }
        public string Tax_Group_Id { get; set; }
        public string Jurisdiction_Id { get; set; }
        public string Jurisdiction_Description { get; set; }
        public decimal Tax_Percentage { get; set; }
        /// <summary>
        /// Outgoing_Freight and Taxable are strings next to the bools TaxOutgoingFreight and
        /// IsTaxable; this class does not tie each pair together.
        /// </summary>
        public string Outgoing_Freight { get; set; }
        public string Tax_Group_Description { get; set; }
        public string Taxable { get; set; }
        public bool TaxOutgoingFreight { get; set; }
        public bool IsTaxable { get; set; }
    }
}
