/*
 * One checkout form field: label, value, a required flag with its text, and a field type string.
 */
namespace ApiModels
{
    public class CartCheckoutFieldDetails
    {
        public string Label { get; set; }
        public string Value { get; set; }
        public bool Required { get; set; }
        public string RequiredText { get; set; }
        public string FieldType { get; set; }
    }
}
