/*
 * Plain data holder pairing an access token string with a refresh token string.
 */
namespace ApiModels2.Helpers
{
    public class AccessResponse
    {
        public string Access_Token { get; set; }
        public string Refresh_Token { get; set; }
    }
}
