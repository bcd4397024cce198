/*
 * Drives OAuthClient against an in-memory HttpMessageHandler that plays both the token endpoint
 * and one protected resource, so no network is used. TokenServer records each grant type and each
 * bearer parameter it receives in Seen. The tests compare that log to prove the order of calls:
 * the password grant, then the request, then, on a 401, one refresh grant and one replay.
 * ValidToken is the state the tests overwrite to make the server reject a token it issued earlier.
 * The second test checks that a missing generator and a rejected password both come back as failed
 * responses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ApiModels2.Helpers;
using Xunit;

namespace SolriDex.Tests
{
    /// <summary>
    /// OAuthClient's job (001): tokens from /token, the bearer token on each request, a 401
    /// answered by one refresh and one replay, and the failures that come back as responses.
    /// </summary>
    public class OAuthClientTests
    {
        /// <summary>A token endpoint and one protected resource, as the store serves them.</summary>
        class TokenServer : HttpMessageHandler
        {
            /// <summary>
            /// Starts empty, and the resource check also requires it to be non-empty, so no request
            /// passes before a token has been issued; the tests overwrite it to make an issued
            /// token fail.
            /// </summary>
            public string ValidToken = "";
            /// <summary>
            /// Grant types posted to /token, and "GET " plus the bearer parameter for each resource
            /// request, in order of arrival.
            /// </summary>
            public List<string> Seen = new List<string>();
            /// <summary>
            /// Counts successful grants, so the first token is token-1, the next token-2, and so
            /// on.
            /// </summary>
            int issued;

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (request.RequestUri.AbsolutePath == "/token")
                {
                    // Parses the url-encoded body by hand: each pair is split on '=' and only the
                    // value is unescaped.
                    var form = (await request.Content.ReadAsStringAsync()).Split('&')
                        .Select(p => p.Split('=')).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));
                    Seen.Add(form["grant_type"]);
                    // A refresh grant passes only with the single refresh token this server hands
                    // out; any other grant needs the username and password that Generator sends
                    // when its Password is "secret". Both kinds also need client_id "app".
                    bool ok = form["client_id"] == "app" && (form["grant_type"] == "refresh_token"
                        ? form["refresh_token"] == "refresh-1"
                        : form["username"] == "ann" && form["password"] == "secret");
                    // A rejected grant gets a 400, which the wrong-password test expects to find
                    // in ClientResponseMessage.
                    if (!ok)
                    {
                        return new HttpResponseMessage(HttpStatusCode.BadRequest);
                    }
                    // Each success issues a new token and makes it the only one accepted, so after
                    // a refresh the earlier token is refused.
                    ValidToken = "token-" + (++issued);
                    return new HttpResponseMessage(HttpStatusCode.OK)
                    {
                        Content = new StringContent("{\"access_token\":\"" + ValidToken + "\",\"refresh_token\":\"refresh-1\"}")
                    };
                }
                // When there is no Authorization header this logs "GET " with nothing after it.
                Seen.Add("GET " + request.Headers.Authorization?.Parameter);
                // Any mismatch yields a 401, which is what sends the client into its refresh and
                // replay.
                return request.Headers.Authorization?.Parameter == ValidToken && ValidToken != ""
                    ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("\"hello\"") }
                    : new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
        }

        /// <summary>
        /// Supplies credentials for the password grant; Password is set per test so that the grant
        /// succeeds or fails.
        /// </summary>
        class Generator : IUserCredentialsGenerator
        {
            public string Password;
            public Task<IUserCredentials> GetUserCredentials()
            {
                return Task.FromResult<IUserCredentials>(new UserCredentials { Username = "ann", Password = Password });
            }
        }

        [Fact]
        public async Task PasswordGrantThenBearerThenRefreshOnUnauthorized()
        {
            var server = new TokenServer();
            var client = new OAuthClient(server, "app", "shh", "store.api.example");

            // Empty credentials plus a generator: the expected log shows the password grant runs
            // before the first request, so no 401 round trip is spent.
            var first = await client.GetAsync("api/v2/Users/User", new OAuthAccessCredentials(), true, new Generator { Password = "secret" });
            Assert.True(first.IsSuccess);
            Assert.Equal("token-1", first.AccessCredentials.AccessToken);
            Assert.Equal(new[] { "password", "GET token-1" }, server.Seen);

            // The server forgets the token: the 401 is answered by the refresh grant and one replay.
            server.ValidToken = "expired";
            server.Seen.Clear();
            // A null generator is enough here, because the refresh token from the first grant
            // travels in first.AccessCredentials.
            var second = await client.GetAsync("api/v2/Users/User", first.AccessCredentials, true, null);
            Assert.True(second.IsSuccess);
            Assert.Equal("token-2", second.AccessCredentials.AccessToken);
            // Exactly one refused request, one refresh and one replay; any further retry would
            // lengthen this log.
            Assert.Equal(new[] { "GET token-1", "refresh_token", "GET token-2" }, server.Seen);

            // A message handed in is replayed too: HttpClient sends one message only once.
            server.ValidToken = "expired";
            var third = await client.SendAsync(new HttpRequestMessage(HttpMethod.Get, "api/v2/Users/User"), second.AccessCredentials, true, null);
            Assert.True(third.IsSuccess);
            Assert.Equal("token-3", third.AccessCredentials.AccessToken);
        }

        [Fact]
        public async Task FailuresComeBackAsResponses()
        {
            var client = new OAuthClient(new TokenServer(), "app", "shh", "store.api.example");

            // A stale access token with no refresh token and no generator cannot be renewed, so
            // the 401 is returned together with an explanatory message.
            var noGenerator = await client.GetAsync("api/v2/Users/User", new OAuthAccessCredentials { AccessToken = "stale" }, true, null);
            Assert.False(noGenerator.IsSuccess);
            Assert.Equal(HttpStatusCode.Unauthorized, noGenerator.StatusCode);
            Assert.Contains("Missing refresh token", noGenerator.StatusMessage);

            // The token endpoint's 400 is kept in ClientResponseMessage, while the status message
            // says that re-authorization failed.
            var wrongPassword = await client.GetAsync("api/v2/Users/User", new OAuthAccessCredentials(), true, new Generator { Password = "wrong" });
            Assert.False(wrongPassword.IsSuccess);
            Assert.Contains("Could not re-authorize", wrongPassword.StatusMessage);
            Assert.Equal(HttpStatusCode.BadRequest, wrongPassword.ClientResponseMessage.StatusCode);
        }
    }
}
