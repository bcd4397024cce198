/*
 * One payment choice: id, display text, payment type, rule string, sort order and whether it is
 * selected.
 */
namespace ApiModels
{
    public class PaymentOptions
    {
        public long UID { get; set; }
        public string DisplayText { get; set; }
        public PaymentTypes PmtType { get; set; }
        public string PmtRules { get; set; }
        public int SortOrder { get; set; }
        public bool IsSelected { get; set; }
    }
}
