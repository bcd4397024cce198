namespace ApiModels
{
    /// <summary>
    /// A request to expedite an order, with the contact details of whoever asks.
    /// </summary>
    public class ExpediteRequestInfo
    {
        public string OrderNumber { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Comments { get; set; }
        public string Misc1 { get; set; }
        public string Misc2 { get; set; }
        public string Misc3 { get; set; }
    }
}
