/*
 * Reports an exception to a remote error endpoint. It reads the app config, picks a site address
 * with a fallback, builds an OAuth client and requests an access token, then posts the exception
 * details as a JSON body. The token request must come first because the post sends that token's
 * credentials.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using ApiModels;
using ApiModels2.Helpers;
using Newtonsoft.Json;
using SolriDex;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Forms;

namespace UnhandledExceptionSender
{
    public static class ApiExceptionHandler
    {
        public async static void SendException(Exception ex)
        {
            // A null exception sends nothing.
            if (ex != null)
            {
                IAppConfig appConfig = ConfigLocator.GetAppConfig();
                var siteAddress = BuildSiteAddress(appConfig.ApiAddress);

                var client = new OAuthClient(appConfig.AppId, appConfig.AppSecret, siteAddress);

                // When the address starts with this prefix, compared case-insensitively, a "theme"
                // header is added to every request this client makes.
                if (siteAddress.ToLower().StartsWith("p3431-"))
                {
                    client.DefaultRequestHeaders.Add("theme", "template1");
                }

                var oauthResponse = client.GetAccessToken(new UserCredentials() { Username = "", Password = "" });

                // MethodName and Notes are fixed strings, so every report sent through here
                // carries the same labels.
                await client.PostAsync($"{appConfig.BaseApiPath}/v2/Error", ToHttpContent(new AppExceptionModel()
                {
                    Exception = ex,
                    MethodName = "UNHANDLED EXCEPTION",
                    Notes = "Last resort exception handling",
                    Platform = ExceptionHelper.GetPlatformName(),
                    AppVersion = appConfig.AppVersion,
                    OSVersion = DependencyService.Get<IVersions>().GetOSVersion()
                }),
                    oauthResponse.AccessCredentials);
            }
        }

        private static string BuildSiteAddress(string siteAddress)
        {
            var unhandledSite = "p3431-devhost.example";
            // A null or empty configured address falls back to the fixed host.
            return !string.IsNullOrEmpty(siteAddress) ? siteAddress : unhandledSite;
        }

        private static HttpContent ToHttpContent(object input)
        {
            var content =
                new ByteArrayContent(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(input)));
            // The content type marks the UTF-8 byte body as JSON.
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            return content;
        }
    }
}
