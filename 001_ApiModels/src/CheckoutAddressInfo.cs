/*
 * A selected address extended with default and web-address flags.
 */
namespace ApiModels
{
    public class CheckoutAddressInfo : SelectedAddressInput
    {
        public bool IsDefault { get; set; }
        public bool IsWebAddress { get; set; }
    }
}
