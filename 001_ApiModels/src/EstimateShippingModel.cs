namespace ApiModels
{
    /// <summary>
    /// The address a shipping estimate is asked for.
    /// </summary>
    public class EstimateShippingModel
    {
        public AddressInfo Address { get; set; }
    }
}
