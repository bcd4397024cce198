namespace ApiModels
{
    /// <summary>
    /// A share of a cart line's quantity assigned to one place.
    /// </summary>
    public class CartLineAllocationQty
    {
    }
}
