/*
 * Lists the two queue kinds: quick checkout and add-to-cart.
 */
namespace SolriDex.Helpers
{
    public enum QueueTypes
    {
        QuickCheckout,
        AddToCart
    }
}
