/*
 * Supplies an HttpMessageHandler built around the given cookie container.
 */
using System.Net;
using System.Net.Http;

namespace SolriDex.Services
{
    public interface IHttpMessageHandlerService
    {
        HttpMessageHandler GetHandler(CookieContainer cookieContainer);
    }
}
