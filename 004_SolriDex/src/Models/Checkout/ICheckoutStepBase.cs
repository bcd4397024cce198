/*
 * Adds a checkout estimate, a refresh call and a spending-limit alert event to the carousel step
 * contract.
 */
using SolriDex.Controls.Products;

namespace SolriDex.Models.Checkout
{
    public interface ICheckoutStepBase : ICarouselStepBase
    {
        CheckoutEstimateModel CheckoutEstimate { get; set; }

        void UpdateStep();

        event SendEventHandler SpendingLimitDetailAlert;
    }
}
