/*
 * Contracts for an access and refresh token pair, a username and password pair, and an
 * asynchronous supplier of user credentials; every property is settable.
 */
using System.Threading.Tasks;

namespace ApiModels2.Helpers
{
    public interface IOAuthAccessCredentials
    {
        string AccessToken { get; set; }
        string RefreshToken { get; set; }
    }
    
    public interface IUserCredentials
    {
        string Username { get; set; }
        string Password { get; set; }
    }

    public interface IUserCredentialsGenerator
    {
        Task<IUserCredentials> GetUserCredentials();
    }
}
