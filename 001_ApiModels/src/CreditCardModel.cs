/*
 * A card choice: a friendly name to show and an index value string.
 */
namespace ApiModels
{
    public class CreditCardModel
    {
        public string FriendlyName { get; set; }
        public string IndexValue { get; set; }
    }
}
