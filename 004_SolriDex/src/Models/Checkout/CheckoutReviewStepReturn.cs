/*
 * ICarouselStepReturn holding only the FinishCheckoutResponse in Response.
 */
using ApiModels;

namespace SolriDex.Models.Checkout
{
    public class CheckoutReviewStepReturn : ICarouselStepReturn
    {
        public FinishCheckoutResponse Response { get; set; }
    }
}
