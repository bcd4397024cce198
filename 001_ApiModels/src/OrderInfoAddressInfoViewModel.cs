namespace ApiModels
{
    /// <summary>
    /// The address lines shown on an order's detail.
    /// </summary>
    public class OrderInfoAddressInfoViewModel
    {
        public string Name { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
    }
}
