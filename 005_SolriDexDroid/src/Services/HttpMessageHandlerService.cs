/*
 * Gives callers an AndroidClientHandler that uses the cookie container they pass in, so requests
 * through it share that container.
 */
using System.Net.Http;
using Xamarin.Android.Net;
using SolriDex.Services;
using System.Net;

namespace SolriDex.Droid.Services
{
    public class HttpMessageHandlerService : IHttpMessageHandlerService
    {
        public HttpMessageHandler GetHandler(CookieContainer cookieContainer)
        {
            return new AndroidClientHandler { CookieContainer = cookieContainer };
        }
    }
}
