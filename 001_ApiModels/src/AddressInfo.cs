namespace ApiModels
{
    /// <summary>
    /// A customer's address, as listed for ship-to choices and kept with orders and lists.
    /// </summary>
    public class AddressInfo
    {
        public string ID { get; set; }
        public string ShipToID { get; set; }
        public string FullAddr { get; set; }
        public string CustCode { get; set; }
        public string Name { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Phone { get; set; }
        public string County { get; set; }
        public string Country { get; set; }
        public string ShipRoute { get; set; }
        public string TaxCode { get; set; }
        public string OTaxCode { get; set; }
        public string ClsTaxCode { get; set; }
        public bool IsResidential { get; set; }
        public bool? Taxable { get; set; }
    }
}
