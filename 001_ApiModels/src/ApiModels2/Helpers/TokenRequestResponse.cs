/*
 * Result record for a token request: success flag, status and message strings, obtained
 * credentials, and the full HTTP response.
 */
using System.Net.Http;

namespace ApiModels2.Helpers
{
    public class TokenRequestResponse
    {
        public bool IsSuccess { get; set; }
        public string Status { get; set; }
        public string Message { get; set; }
        public IOAuthAccessCredentials AccessCredentials { get; set; }
        public HttpResponseMessage FullResponse { get; set; }
    }
}
