/*
 * ICarouselStepReturn holding only one CheckoutAddressInfo in Address.
 */
using ApiModels;

namespace SolriDex.Models.Checkout
{
    public class CheckoutShippingStepReturn : ICarouselStepReturn
    {
        public CheckoutAddressInfo Address { get; set; }
    }
}
