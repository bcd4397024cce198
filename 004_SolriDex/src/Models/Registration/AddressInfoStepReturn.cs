/*
 * ICarouselStepReturn holding only one AddressInfo in Address.
 */
using ApiModels;

namespace SolriDex.Models.Registration
{
    public class AddressInfoStepReturn : ICarouselStepReturn
    {
        public AddressInfo Address { get; set; }
    }
}
