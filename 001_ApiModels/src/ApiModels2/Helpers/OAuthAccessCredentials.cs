/*
 * Settable implementation of IOAuthAccessCredentials holding an access and refresh token pair.
 */
namespace ApiModels2.Helpers
{
    public class OAuthAccessCredentials : IOAuthAccessCredentials
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }
}
