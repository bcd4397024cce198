/*
 * Result record for an OAuth client call, combining the raw HTTP response, a success flag, status
 * text and code, any caught exception, and returned credentials.
 */
using System;
using System.Net;
using System.Net.Http;

namespace ApiModels2.Helpers
{
    public class OAuthClientResponse
    {
        public HttpResponseMessage ClientResponseMessage { get; set; }
        public bool IsSuccess { get; set; }
        public string StatusMessage { get; set; }
        public Exception ExceptionObject { get; set; }
        public IOAuthAccessCredentials AccessCredentials { get; set; }
        public HttpStatusCode StatusCode { get; set; }
    }
}
