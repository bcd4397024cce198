namespace ApiModels
{
    /// <summary>
    /// A request for a new account; the server mails a PIN to EmailAddress.
    /// </summary>
    public class CreateAccountModel
    {
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
