namespace ApiModels
{
    /// <summary>
    /// A request for help finding a part, with an optional photo.
    /// </summary>
    public class FindItHelpModel
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public string PartInfo { get; set; }
        public string ImageName { get; set; }
        public byte[] ImageData { get; set; }
    }
}
