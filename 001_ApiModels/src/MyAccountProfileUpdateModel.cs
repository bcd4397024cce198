namespace ApiModels
{
    /// <summary>
    /// The profile defaults a user changes; each default is text matching one of the options
    /// listed in MyAccountAcctInfoModel.
    /// </summary>
    public class MyAccountProfileUpdateModel
    {
        public SimpleUser UserProfile { get; set; }
        public string DefaultPaymentMethod { get; set; }
        public string DefaultShipType { get; set; }
        public string DefaultShipTo { get; set; }
    }
}
