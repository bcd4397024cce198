/*
 * Settable implementation of IUserCredentials carrying a username and password string pair.
 */
namespace ApiModels2.Helpers
{
    public class UserCredentials : IUserCredentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
