/*
 * Sends HTTP requests with a bearer token chosen per call, and renews the token when no token was
 * given or the server answers 401, then sends the request once more. Every public verb overload
 * wraps its HttpClient call in a delegate and passes it to HandleClientRequest, which stores the
 * token in the AsyncLocal CallAuthorization, runs the delegate and records the status and response
 * in an OAuthClientResponse. BearerHandler sits in front of every handler given to the
 * constructors and copies that token onto the outgoing message. Renewal tries the refresh-token
 * grant first, then the password grant with credentials from an IUserCredentialsGenerator.
 * HandleClientRequest returns the new credentials in its result and reports failures there instead
 * of throwing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace ApiModels2.Helpers
{
	public class OAuthClient : HttpClient
	{
		/// <summary>
		/// Client id and secret go into every token request. All three fields start empty and are
		/// set by Init in each constructor.
		/// </summary>
		private string clientAppId = "";

		private string clientAppSecret = "";

		/// <summary>
		/// Read again on every renewal to build the token URL, so SetClientUrl affects token
		/// requests but not BaseAddress.
		/// </summary>
		private string clientUrl = "";

		/// <summary>
		/// The bearer token of the call in progress. It flows with that call alone, and
		/// BearerHandler puts it on the call's own request messages, so overlapping calls with
		/// different credentials each send their own token.
		/// </summary>
		private static readonly AsyncLocal<AuthenticationHeaderValue> CallAuthorization = new AsyncLocal<AuthenticationHeaderValue>();

		public OAuthClient(string _clientAppId, string _clientAppSecret, string _clientUrl)
			: base(new BearerHandler(new HttpClientHandler()))
		{
			Init(_clientAppId, _clientAppSecret, _clientUrl);
		}

		/// <summary>
		/// Same as the first constructor, except the inner handler keeps and sends cookies through
		/// the given container.
		/// </summary>
		public OAuthClient(CookieContainer container, string _clientAppId, string _clientAppSecret, string _clientUrl)
			: base(new BearerHandler(new HttpClientHandler
			{
				CookieContainer = container
			}))
		{
			Init(_clientAppId, _clientAppSecret, _clientUrl);
		}

		/// <summary>
		/// HttpClient disposes its handler chain with the client, and BearerHandler disposes its
		/// inner handler, so the handler passed here is disposed together with this instance.
		/// </summary>
		public OAuthClient(HttpMessageHandler handler, string _clientAppId, string _clientAppSecret, string _clientUrl)
			: base(new BearerHandler(handler))
		{
			Init(_clientAppId, _clientAppSecret, _clientUrl);
		}

		private void Init(string _clientAppId, string _clientAppSecret, string _clientUrl)
		{
			clientAppId = _clientAppId;
			clientAppSecret = _clientAppSecret;
			clientUrl = _clientUrl;
			base.BaseAddress = new Uri(string.Format("{1}://{0}", clientUrl, clientUrl.DetermineProtocolFromUrl()));
		}

		/// <summary>
		/// Each overload below only captures its arguments in a delegate. HandleClientRequest may
		/// run that delegate twice, so the captured arguments must still be usable for a second
		/// send. With an empty access token and renewal turned off, nothing is sent at all.
		/// </summary>
		public async Task<OAuthClientResponse> GetAsync(string requestUri, HttpCompletionOption completionOption, CancellationToken cancellationToken, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.GetAsync(requestUri, completionOption, cancellationToken), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		public async Task<OAuthClientResponse> GetAsync(Uri requestUri, CancellationToken cancellationToken, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.GetAsync(requestUri, cancellationToken), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		public async Task<OAuthClientResponse> GetAsync(Uri requestUri, HttpCompletionOption completionOption, CancellationToken cancellationToken, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.GetAsync(requestUri, completionOption, cancellationToken), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		public async Task<OAuthClientResponse> GetAsync(Uri requestUri, HttpCompletionOption completionOption, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.GetAsync(requestUri, completionOption), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		public async Task<OAuthClientResponse> GetAsync(string requestUri, HttpCompletionOption completionOption, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.GetAsync(requestUri, completionOption), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		public async Task<OAuthClientResponse> GetAsync(Uri requestUri, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.GetAsync(requestUri), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		public async Task<OAuthClientResponse> GetAsync(string requestUri, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.GetAsync(requestUri), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		public async Task<OAuthClientResponse> GetAsync(string requestUri, CancellationToken cancellationToken, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.GetAsync(requestUri, cancellationToken), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		/// <summary>
		/// ToHttpContent runs inside the delegate, so a second send calls it again. Null content
		/// sends a POST with no body.
		/// </summary>
		public async Task<OAuthClientResponse> PostAsync(string requestUri, object content, CancellationToken cancellationToken, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.PostAsync(requestUri, content?.ToHttpContent(), cancellationToken), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		public async Task<OAuthClientResponse> PostAsync(Uri requestUri, object content, CancellationToken cancellationToken, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.PostAsync(requestUri, content?.ToHttpContent(), cancellationToken), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		public async Task<OAuthClientResponse> PostAsync(Uri requestUri, object content, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.PostAsync(requestUri, content?.ToHttpContent()), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		public async Task<OAuthClientResponse> PostAsync(string requestUri, object content, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.PostAsync(requestUri, content?.ToHttpContent()), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		public async Task<OAuthClientResponse> PutAsync(string requestUri, object content, CancellationToken cancellationToken, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.PutAsync(requestUri, content?.ToHttpContent(), cancellationToken), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		public async Task<OAuthClientResponse> PutAsync(string requestUri, object content, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.PutAsync(requestUri, content?.ToHttpContent()), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		public async Task<OAuthClientResponse> PutAsync(Uri requestUri, object content, CancellationToken cancellationToken, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.PutAsync(requestUri, content?.ToHttpContent(), cancellationToken), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		public async Task<OAuthClientResponse> PutAsync(Uri requestUri, object content, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.PutAsync(requestUri, content?.ToHttpContent()), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		/// <summary>
		/// Only copies made by CopyOf go out, so the caller's own message is never sent and stays
		/// in the caller's hands.
		/// </summary>
		public async Task<OAuthClientResponse> SendAsync(HttpRequestMessage request, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.SendAsync(CopyOf(request)), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		public async Task<OAuthClientResponse> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.SendAsync(CopyOf(request), cancellationToken), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		public async Task<OAuthClientResponse> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.SendAsync(CopyOf(request), completionOption), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		public async Task<OAuthClientResponse> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption, CancellationToken cancellationToken, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.SendAsync(CopyOf(request), completionOption, cancellationToken), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		public async Task<OAuthClientResponse> DeleteAsync(string requestUri, CancellationToken cancellationToken, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.DeleteAsync(requestUri, cancellationToken), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		public async Task<OAuthClientResponse> DeleteAsync(string requestUri, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.DeleteAsync(requestUri), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		public async Task<OAuthClientResponse> DeleteAsync(Uri requestUri, CancellationToken cancellationToken, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.DeleteAsync(requestUri, cancellationToken), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		public async Task<OAuthClientResponse> DeleteAsync(Uri requestUri, IOAuthAccessCredentials credentials, bool handleAccessTokenRefresh = true, IUserCredentialsGenerator credentialsGenerator = null)
		{
			return await HandleClientRequest((HttpClient c) => base.DeleteAsync(requestUri), credentials, handleAccessTokenRefresh, credentialsGenerator);
		}

		/// <summary>
		/// Only later token URLs change. BaseAddress keeps the value Init built, so ordinary
		/// relative requests still go to the earlier host.
		/// </summary>
		public void SetClientUrl(string clientUrl)
		{
			this.clientUrl = clientUrl;
		}

		/// <summary>
		/// Runs clientRequest at most twice: first with the given access token if there is one,
		/// then once more after a successful renewal. Renewal happens only when the first try was
		/// skipped or answered 401, and only if handleAccessTokenRefresh is set. The result holds
		/// the last response, its status, any renewed credentials and a message. Every exception,
		/// including cancellation, ends as a 500 result with ExceptionObject set, so callers get no
		/// exception from here.
		/// </summary>
		private async Task<OAuthClientResponse> HandleClientRequest(Func<HttpClient, Task<HttpResponseMessage>> clientRequest, IOAuthAccessCredentials accessCredentials, bool handleAccessTokenRefresh, IUserCredentialsGenerator credentialsGenerator)
		{
			// Null means no request has been sent yet, which the renewal test below relies on.
			HttpResponseMessage httpResponseMessage = null;
			OAuthClientResponse oAuthClientResponse = new OAuthClientResponse();
			try
			{
				// A null accessCredentials throws here and ends in the outer catch as a 500
				// result.
				if (!string.IsNullOrEmpty(accessCredentials.AccessToken))
				{
					// The bearer token goes with this call alone (see CallAuthorization), not into
					// the headers that every request of this instance shares.
					CallAuthorization.Value = new AuthenticationHeaderValue("Bearer", accessCredentials.AccessToken);
					httpResponseMessage = await clientRequest(this);
					oAuthClientResponse.IsSuccess = httpResponseMessage.IsSuccessStatusCode;
					oAuthClientResponse.StatusCode = httpResponseMessage.StatusCode;
					oAuthClientResponse.ClientResponseMessage = httpResponseMessage;
				}
				// Other failing statuses, such as 403 or 500, are returned unchanged without
				// renewal.
				if (handleAccessTokenRefresh && (httpResponseMessage == null || httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized))
				{
					string text = string.Format("{1}://{0}/token", clientUrl, clientUrl.DetermineProtocolFromUrl());
					TokenRequestResponse accessToken = null;
					if (string.IsNullOrEmpty(text))
					{
						return new OAuthClientResponse
						{
							ClientResponseMessage = httpResponseMessage,
							StatusMessage = "Reauthorization url is missing.",
							IsSuccess = false
						};
					}
					// Without a refresh token the refresh grant is skipped and accessToken stays
					// null, which leads to the password fallback. The message set here is kept and
					// prefixed to any later one.
					if (string.IsNullOrEmpty(accessCredentials.RefreshToken))
					{
						oAuthClientResponse.ClientResponseMessage = httpResponseMessage;
						oAuthClientResponse.IsSuccess = false;
						// When no first request was sent, Unauthorized is reported in its place.
						oAuthClientResponse.StatusCode = httpResponseMessage?.StatusCode ?? HttpStatusCode.Unauthorized;
						oAuthClientResponse.StatusMessage = "Missing refresh token";
					}
					else
					{
						// Blocks until the token call ends. If a 2xx token answer fails to parse,
						// the exception comes out here and reaches the outer catch.
						accessToken = GetAccessToken(text, accessCredentials.RefreshToken);
					}
					// Reached when the refresh grant was skipped or its token endpoint reported a
					// failure.
					if (accessToken == null || !accessToken.IsSuccess)
					{
						if (credentialsGenerator != null)
						{
							try
							{
								// Any exception from the generator or from this password-grant
								// call, parse failures included, is caught just below.
								IUserCredentials userCredentials = await credentialsGenerator.GetUserCredentials();
								accessToken = GetAccessToken(text, new UserCredentials
								{
									Username = userCredentials.Username,
									Password = userCredentials.Password
								});
							}
							catch (Exception ex)
							{
								oAuthClientResponse.IsSuccess = false;
								// The status comes from the first response if one exists,
								// otherwise it is 500. The attached response comes from the
								// refresh attempt and is null if no refresh was tried.
								oAuthClientResponse.StatusCode = httpResponseMessage?.StatusCode ?? HttpStatusCode.InternalServerError;
								// Messages are joined with " | ". After "Missing refresh token",
								// this gives "Missing refresh token | Could not retrieve username
								// and/or password - " followed by the exception text.
								oAuthClientResponse.StatusMessage = $"{oAuthClientResponse.StatusMessage}{(string.IsNullOrEmpty(oAuthClientResponse.StatusMessage) ? "" : " | ")}{"Could not retrieve username and/or password"} - {ex.Message}";
								oAuthClientResponse.ClientResponseMessage = accessToken?.FullResponse;
								return oAuthClientResponse;
							}
						}
						else
						{
							// With no generator there is no fallback. The result is 401 even if
							// the refresh endpoint failed for another reason, and it keeps the
							// first response, if any, as its message.
							oAuthClientResponse.IsSuccess = false;
							oAuthClientResponse.StatusCode = HttpStatusCode.Unauthorized;
							oAuthClientResponse.StatusMessage = $"{oAuthClientResponse.StatusMessage}{(string.IsNullOrEmpty(oAuthClientResponse.StatusMessage) ? "" : " | ")}Could not retrieve username and/or password";
							oAuthClientResponse.IsSuccess = false;
							return oAuthClientResponse;
						}
					}
					if (accessToken != null && accessToken.IsSuccess)
					{
						// Only the local parameter is replaced; the caller's credentials object is
						// not modified. Callers must store AccessCredentials from the result to
						// use the new tokens later.
						accessCredentials = accessToken.AccessCredentials;
						oAuthClientResponse.AccessCredentials = accessToken.AccessCredentials;
						CallAuthorization.Value = new AuthenticationHeaderValue("Bearer", accessCredentials.AccessToken);
						// The request is sent a second time through the same delegate. The SendAsync
						// overloads send a new copy of the caller's message each time, because
						// HttpClient does not allow one message to be sent twice.
						httpResponseMessage = await clientRequest(this);
						// This status is final. A second 401 is returned as it is, without another
						// renewal.
						oAuthClientResponse.IsSuccess = httpResponseMessage.IsSuccessStatusCode;
						oAuthClientResponse.StatusCode = httpResponseMessage.StatusCode;
						oAuthClientResponse.ClientResponseMessage = httpResponseMessage;
					}
					else
					{
						// Reached when the password grant also returned no token. FullResponse is
						// that request's response, or null if the request threw before any answer.
						oAuthClientResponse.IsSuccess = false;
						oAuthClientResponse.StatusCode = HttpStatusCode.InternalServerError;
						oAuthClientResponse.StatusMessage = $"{oAuthClientResponse.StatusMessage}{(string.IsNullOrEmpty(oAuthClientResponse.StatusMessage) ? "" : " | ")}Could not re-authorize";
						oAuthClientResponse.ClientResponseMessage = accessToken.FullResponse;
					}
				}
				return oAuthClientResponse;
			}
			catch (Exception ex2)
			{
				// Overwrites any status message built so far and drops the response, so the caller
				// gets only the exception text and object.
				oAuthClientResponse.IsSuccess = false;
				oAuthClientResponse.StatusCode = HttpStatusCode.InternalServerError;
				oAuthClientResponse.ClientResponseMessage = null;
				oAuthClientResponse.StatusMessage = $"An unexpected exception occurred while executing the request - {ex2.Message}";
				oAuthClientResponse.ExceptionObject = ex2;
				return oAuthClientResponse;
			}
		}

		/// <summary>
		/// A message with the same method, address, version, headers and content, not yet sent.
		/// </summary>
		private static HttpRequestMessage CopyOf(HttpRequestMessage request)
		{
			// The content object is shared with the original, not duplicated, so both messages
			// point at one body, and its content headers travel with it.
			HttpRequestMessage copy = new HttpRequestMessage(request.Method, request.RequestUri)
			{
				Version = request.Version,
				Content = request.Content
			};
			foreach (KeyValuePair<string, IEnumerable<string>> header in request.Headers)
			{
				// TryAddWithoutValidation keeps each header value exactly as the caller set it,
				// without parsing it again.
				copy.Headers.TryAddWithoutValidation(header.Key, header.Value);
			}
			return copy;
		}

		/// <summary>
		/// Blocks the calling thread until the async version finishes, by running it through
		/// AsyncHelper.RunSync. HandleClientRequest uses these blocking forms.
		/// </summary>
		private TokenRequestResponse GetAccessToken(string url, IEnumerable<KeyValuePair<string, string>> credentialsPayload)
		{
			return AsyncHelper.RunSync(() => GetAccessTokenAsync(url, credentialsPayload));
		}

		/// <summary>
		/// Targets "/token" under the current clientUrl, the same URL HandleClientRequest builds.
		/// </summary>
		private TokenRequestResponse GetAccessToken(IEnumerable<KeyValuePair<string, string>> credentialsPayload)
		{
			string url = string.Format("{1}://{0}/token", clientUrl, clientUrl.DetermineProtocolFromUrl());
			return GetAccessToken(url, credentialsPayload);
		}

		/// <summary>
		/// The public blocking overloads pair one grant payload with either a given URL or the
		/// default token URL. Client id and secret from the constructor are always added.
		/// </summary>
		public TokenRequestResponse GetAccessToken(string url, string refreshToken)
		{
			return GetAccessToken(url, GenerateRefreshTokenCredentialPayload(refreshToken, clientAppId, clientAppSecret));
		}

		public TokenRequestResponse GetAccessToken(string url, IUserCredentials userCredentials)
		{
			return GetAccessToken(url, GenerateUsernamePasswordCredentialPayload(userCredentials.Username, userCredentials.Password, clientAppId, clientAppSecret));
		}

		public TokenRequestResponse GetAccessToken(string refreshToken)
		{
			return GetAccessToken(GenerateRefreshTokenCredentialPayload(refreshToken, clientAppId, clientAppSecret));
		}

		public TokenRequestResponse GetAccessToken(IUserCredentials userCredentials)
		{
			return GetAccessToken(GenerateUsernamePasswordCredentialPayload(userCredentials.Username, userCredentials.Password, clientAppId, clientAppSecret));
		}

		/// <summary>
		/// Returns a result for every request outcome: IsSuccess true with parsed credentials for a
		/// 2xx answer, otherwise IsSuccess false with the failing response, or null if the request
		/// threw. Such exceptions are only written to debug output.
		/// </summary>
		private async Task<TokenRequestResponse> GetAccessTokenAsync(string url, IEnumerable<KeyValuePair<string, string>> credentialsPayload)
		{
			HttpResponseMessage httpResponseMessage = null;
			try
			{
				// The Accept value goes into DefaultRequestHeaders, so every later request of this
				// instance sends it too. The Any check keeps repeated renewals from adding it more
				// than once.
				if (!((IEnumerable<MediaTypeWithQualityHeaderValue>)base.DefaultRequestHeaders.Accept).Any((MediaTypeWithQualityHeaderValue a) => a.MediaType == "application/x-www-form-urlencoded"))
				{
					base.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded"));
				}
				// The form body keeps the payload order; for the refresh grant that is
				// grant_type=refresh_token&refresh_token=…&client_id=…&client_secret=….
				httpResponseMessage = await base.PostAsync(url, new FormUrlEncodedContent(credentialsPayload));
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}
			// The 2xx answer is parsed outside the try, so a body that does not deserialize throws
			// to the caller instead of becoming a failed result.
			if (httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode)
			{
				return new TokenRequestResponse
				{
					AccessCredentials = ParseValidationResponse(httpResponseMessage),
					IsSuccess = true,
					FullResponse = httpResponseMessage
				};
			}
			return new TokenRequestResponse
			{
				AccessCredentials = null,
				IsSuccess = false,
				FullResponse = httpResponseMessage
			};
		}

		private Task<TokenRequestResponse> GetAccessTokenAsync(IEnumerable<KeyValuePair<string, string>> credentialsPayload)
		{
			string url = string.Format("{1}://{0}/token", clientUrl, clientUrl.DetermineProtocolFromUrl());
			return GetAccessTokenAsync(url, credentialsPayload);
		}

		public Task<TokenRequestResponse> GetAccessTokenAsync(string url, string refreshToken)
		{
			return GetAccessTokenAsync(url, GenerateRefreshTokenCredentialPayload(refreshToken, clientAppId, clientAppSecret));
		}

		public Task<TokenRequestResponse> GetAccessTokenAsync(string url, IUserCredentials userCredentials)
		{
			return GetAccessTokenAsync(url, GenerateUsernamePasswordCredentialPayload(userCredentials.Username, userCredentials.Password, clientAppId, clientAppSecret));
		}

		public Task<TokenRequestResponse> GetAccessTokenAsync(string refreshToken)
		{
			return GetAccessTokenAsync(GenerateRefreshTokenCredentialPayload(refreshToken, clientAppId, clientAppSecret));
		}

		public Task<TokenRequestResponse> GetAccessTokenAsync(IUserCredentials userCredentials)
		{
			return GetAccessTokenAsync(GenerateUsernamePasswordCredentialPayload(userCredentials.Username, userCredentials.Password, clientAppId, clientAppSecret));
		}

		/// <summary>
		/// Returns null for a missing or failed response. Within this class it is only given 2xx
		/// responses.
		/// </summary>
		private IOAuthAccessCredentials ParseValidationResponse(HttpResponseMessage response)
		{
			if (response != null && response.IsSuccessStatusCode)
			{
				string json = AsyncHelper.RunSync(() => response.Content.ReadAsStringAsync());
				// Json.NET matches names case-insensitively, so the JSON keys access_token and
				// refresh_token fill Access_Token and Refresh_Token. Other keys are ignored, and a
				// missing key leaves that property at its default.
				AccessResponse accessResponse = JsonConvert.DeserializeObject<AccessResponse>(json);
				return new OAuthAccessCredentials
				{
					AccessToken = accessResponse.Access_Token,
					RefreshToken = accessResponse.Refresh_Token
				};
			}
			return null;
		}

		/// <summary>
		/// Form fields for the password grant, in the order grant_type, username, password,
		/// client_id, client_secret.
		/// </summary>
		private IEnumerable<KeyValuePair<string, string>> GenerateUsernamePasswordCredentialPayload(string username, string password, string clientAppId, string clientAppSecret)
		{
			List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>
			{
				new KeyValuePair<string, string>("grant_type", "password"),
				new KeyValuePair<string, string>("username", username),
				new KeyValuePair<string, string>("password", password)
			};
			list.AddRange(GenerateClientCredentialPayload(clientAppId, clientAppSecret));
			return list;
		}

		/// <summary>
		/// Form fields for the refresh grant, in the order grant_type, refresh_token, client_id,
		/// client_secret.
		/// </summary>
		private IEnumerable<KeyValuePair<string, string>> GenerateRefreshTokenCredentialPayload(string refreshToken, string clientAppId, string clientAppSecret)
		{
			List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>
			{
				new KeyValuePair<string, string>("grant_type", "refresh_token"),
				new KeyValuePair<string, string>("refresh_token", refreshToken)
			};
			list.AddRange(GenerateClientCredentialPayload(clientAppId, clientAppSecret));
			return list;
		}

		/// <summary>
		/// Both grants end with these two fields. The parameters hide the fields of the same names,
		/// but callers pass those fields' values.
		/// </summary>
		private IEnumerable<KeyValuePair<string, string>> GenerateClientCredentialPayload(string clientAppId, string clientAppSecret)
		{
			return new List<KeyValuePair<string, string>>
			{
				new KeyValuePair<string, string>("client_id", clientAppId),
				new KeyValuePair<string, string>("client_secret", clientAppSecret)
			};
		}

		/// <summary>
		/// Puts the calling flow's bearer token on each request that carries no Authorization of
		/// its own.
		/// </summary>
		private class BearerHandler : DelegatingHandler
		{
			/// <summary>
			/// The given handler becomes the inner one, so it receives each request after the
			/// bearer header has been set.
			/// </summary>
			public BearerHandler(HttpMessageHandler innerHandler) : base(innerHandler)
			{
			}

			protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
			{
				// HttpClient merges DefaultRequestHeaders into the message before handlers run. An
				// Authorization already on the message or in the default headers therefore wins
				// over the flow's token, and with no token in the flow the header stays null.
				request.Headers.Authorization = request.Headers.Authorization ?? CallAuthorization.Value;
				return base.SendAsync(request, cancellationToken);
			}
		}
	}
}
