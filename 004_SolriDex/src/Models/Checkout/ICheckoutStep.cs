namespace SolriDex.Models.Checkout
{
    /// <summary>
    /// Checkout step that continues with a typed result.
    /// </summary>
    public interface ICheckoutStep<T> : ICarouselStep<T>, ICheckoutStepBase where T : ICarouselStepReturn
    {
    }
}
