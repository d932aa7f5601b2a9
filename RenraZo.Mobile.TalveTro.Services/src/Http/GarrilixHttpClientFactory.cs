using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.Client;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Xamarin.Identity;

namespace RenraZo.Mobile.TalveTro.Services.Http
{
    /// <summary>
    /// Shared client for the customer info API; the handler attaches the current access token to
    /// each request.
    /// </summary>
    public class GarrilixHttpClientFactory : IGarrilixHttpClientFactory
    {
        private static readonly object SyncObject = new object();
        private readonly IMessageHandlerFactory _messageHandlerFactory;
        private readonly IAppConfiguration _appConfiguration;
        private readonly IIdentityService _identityService;
        private HttpClient _httpClient;


        public GarrilixHttpClientFactory(IMessageHandlerFactory messageHandlerFactory, IAppConfiguration appConfiguration, IIdentityService identityService)
        {
            _messageHandlerFactory = messageHandlerFactory;
            _appConfiguration = appConfiguration;
            _identityService = identityService;
        }

        public HttpClient CreateClient()
        {
            lock (SyncObject)
            {
                if (_httpClient != null) return _httpClient;

                // The handler asks the identity service for a token on every send, so token
                // changes need no Reset.
                var handler = new ApiHttpHandler(_messageHandlerFactory.Create(), _appConfiguration, _identityService);

                _httpClient = new HttpClient(handler)
                {
                    BaseAddress = new Uri(_appConfiguration.CustomerInfoBaseUrl)
                };

                // Unlike the other factories no client timeout is set, so HttpClient's own default
                // applies.
                _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                return _httpClient;
            }
        }

        /// <summary>
        /// Disposes the shared client; the next CreateClient rebuilds it with the current base URL.
        /// </summary>
        public void Reset()
        {
            lock (SyncObject)
            {
                if (_httpClient == null) return;

                _httpClient.Dispose();
                _httpClient = null;
            }
        }

        /// <summary>
        /// Adds version, bearer and subscription headers, and maps version and authorisation
        /// failures to typed exceptions.
        /// </summary>
        private class ApiHttpHandler : DelegatingHandler
        {
            private readonly IAppConfiguration _appConfiguration;
            private readonly IIdentityService _identityService;

            public ApiHttpHandler(HttpMessageHandler innerHandler, IAppConfiguration appConfiguration, IIdentityService identityService) : base(innerHandler)
            {
                _appConfiguration = appConfiguration;
                _identityService = identityService;
            }

            /// <summary>
            /// Makes request to api or one of the identity endpoints (i.e. token renewal).
            /// </summary>
            /// <param name="request">The HTTP request message to invoke.</param>
            /// <param name="cancellationToken">The cancellation token.</param>
            /// <returns>The task object representing the HTTP response message from the api
            /// or one of the identity endpoints.</returns>
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // The token is read before sending so the same value can be passed to
                // RenewAccessToken on 401.
                var accessToken = await _identityService.GetAccessToken();

                request.Headers.Add("Api-Version", "v4");

                // Without a token the request goes out with no bearer and no subscription key,
                // only the version header.
                if (!string.IsNullOrEmpty(accessToken))
                {
                    request.SetBearerToken(accessToken);

                    if (!string.IsNullOrEmpty(_appConfiguration.CustomerInfoSubscriptionKey))
                    {
                        request.Headers.Add("Ocp-Apim-Subscription-Key", _appConfiguration.CustomerInfoSubscriptionKey);
                    }
                }

                // Normal call to api which will return a response with success or fail status codes.
                var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

                // The version check runs before the 401 check, so a rejected version never
                // triggers token renewal.
                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    if (content.ToLower().Contains("unsupported version".ToLower()))
                        throw new UnsupportedApiException();
                }

                // A 401 is still returned to the caller once renewal succeeds; this handler does
                // not retry the request.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    try
                    {
                        // Mark the access token as not valid if its different, which should force the client
                        // to request a new access token once the call stack unwinds.
                        // Theory being any concurrent calls to their apis - which fail due to an invalid token
                        // - will just be re-attempted once the new token has been received.
                        await _identityService.RenewAccessToken(accessToken);
                    }
                    catch (AccessTokenException)
                    {
                        // Only a renewal failure becomes UnauthorizedApiException; other
                        // exceptions pass through.
                        throw new UnauthorizedApiException();
                    }
                }

                return response;
            }
        }
    }
}
