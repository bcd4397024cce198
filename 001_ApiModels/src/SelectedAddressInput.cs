namespace ApiModels
{
    /// <summary>
    /// An address chosen or entered at checkout.
    /// </summary>
    public class SelectedAddressInput
    {
        public string ID { get; set; }
        public string ShipToID { get; set; }
        public string Name { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string Phone { get; set; }
        public string ShipRoute { get; set; }
        public bool IsResidential { get; set; }
        public bool? Taxable { get; set; }
    }
}
