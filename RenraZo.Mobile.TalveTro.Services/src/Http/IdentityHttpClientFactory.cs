/*
 * Lazily builds and caches one HttpClient for identity endpoints that sends the client id and
 * secret as Basic authentication on every request. Unlike the other factories it sets no base
 * address or Accept header, so callers must pass absolute URLs. Reset disposes the cached client,
 * and the next CreateClient builds a new one.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using RenraZo.Xamarin.Identity;
using RenraZo.Xamarin.Infrastructure.Http;

namespace RenraZo.Mobile.TalveTro.Services.Http
{
    public class IdentityHttpClientFactory : IIdentityHttpClientFactory
    {
        private readonly IMessageHandlerFactory _messageHandlerFactory;
        private readonly IIdentityConfiguration _identityConfiguration;

        /// <summary>
        /// Static, so the lock is shared by all instances of this factory while each instance keeps
        /// its own client.
        /// </summary>
        private static readonly object SyncObject = new object();
        private HttpClient _httpClient;

        public IdentityHttpClientFactory(IMessageHandlerFactory messageHandlerFactory, IIdentityConfiguration identityConfiguration)
        {
            _messageHandlerFactory = messageHandlerFactory;
            _identityConfiguration = identityConfiguration;
        }

        public HttpClient CreateClient()
        {
            lock (SyncObject)
            {
                if (_httpClient != null) return _httpClient;

                var handler = new IdentityHttpHandler(_messageHandlerFactory.Create());

                // Credentials are read once, when the client is built, so configuration changes
                // take effect only after Reset.
                _httpClient = new HttpClient(handler)
                {
                    DefaultRequestHeaders = { Authorization = new BasicAuthenticationHeaderValue(_identityConfiguration.ClientId, _identityConfiguration.ClientSecret) }
                };

                return _httpClient;
            }
        }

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
        /// Passes each request to the inner handler without change.
        /// </summary>
        private class IdentityHttpHandler : DelegatingHandler
        {
            public IdentityHttpHandler(HttpMessageHandler innerHandler) : base(innerHandler) { }

            /// <summary>
            /// Makes request to api.
            /// </summary>
            /// <param name="request">The HTTP request message to invoke.</param>
            /// <param name="cancellationToken">The cancellation token.</param>
            /// <returns>The task object representing the HTTP response message from the api.</returns>
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Normal call to api which will return a response with success or fail status codes.
                return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
