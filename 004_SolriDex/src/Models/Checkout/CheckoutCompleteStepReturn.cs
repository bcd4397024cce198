/*
 * Empty ICarouselStepReturn that carries no data beyond its type.
 */
namespace SolriDex.Models.Checkout
{
    public class CheckoutCompleteStepReturn : ICarouselStepReturn
    {
    }
}
