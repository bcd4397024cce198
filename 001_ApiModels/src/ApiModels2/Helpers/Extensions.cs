using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace ApiModels2.Helpers
{
    public static class Extensions
    {
        /// <summary>
        /// Returns only the scheme name, with no "://" suffix.
        /// </summary>
        public static string DetermineProtocolFromUrl(this string url)
        {
            string protocol = "https";

            if (!string.IsNullOrEmpty(url) && (url.ToLower().EndsWith("local") || url.ToLower().Contains("localhost")))
            {
                protocol = "http";
            }
            return protocol;
        }

        /// <summary>
        /// Converts the input to HttpContent. Input that already is HttpContent is returned as is;
        /// any other object is serialized to JSON.
        /// </summary>
        /// <param name="input">"object".</param>
        /// <returns>HttpContent instance</returns>
        public static HttpContent ToHttpContent(this Object input)
        {
            // HttpContent passes through unchanged so callers can send prebuilt bodies without
            // them being serialized again.
            if (input is HttpContent)
            {
                return input as HttpContent;
            }

            // convert object to json and insert into Http Content collection
            var str = Stringify(input);

            // The body is UTF-8 bytes with a bare application/json content type; no charset
            // parameter is added.
            var buffer = System.Text.Encoding.UTF8.GetBytes(str);
            var byteContent = new ByteArrayContent(buffer);
            byteContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            return byteContent;
        }
        /// <summary>
        /// A null object serializes to the JSON literal "null", not to an empty string.
        /// </summary>
        public static string Stringify(this Object @object)
        {
            // A serializer exception, such as a reference loop, turns into an empty string rather
            // than propagating.
            try
            {
                return JsonConvert.SerializeObject(@object);
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }
    }
}
