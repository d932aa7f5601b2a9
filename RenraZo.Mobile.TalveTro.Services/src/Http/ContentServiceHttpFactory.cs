/*
 * Lazily builds and caches one HttpClient for the content service, with ContentServiceHttpHandler
 * wrapping the handler from the message handler factory. CreateClient returns the cached instance
 * until Reset disposes it, and the next call then builds a new client with the current base URL.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using RenraZo.Mobile.TalveTro.Services.Configuration;

namespace RenraZo.Mobile.TalveTro.Services.Http
{
    public class ContentServiceHttpFactory : IContentServiceHttpFactory
    {
        private readonly IMessageHandlerFactory _messageHandlerFactory;
        private readonly IAppConfiguration _appConfiguration;

        /// <summary>
        /// Static, so every instance of this factory shares one lock while each keeps its own
        /// _httpClient.
        /// </summary>
        private static readonly object SyncObject = new object();
        private HttpClient _httpClient;

        private readonly int TIMEOUT_MS = 5000;

        public ContentServiceHttpFactory(IMessageHandlerFactory messageHandlerFactory, IAppConfiguration appConfiguration)
        {
            _messageHandlerFactory = messageHandlerFactory;
            _appConfiguration = appConfiguration;
        }

        public HttpClient CreateClient()
        {
            lock (SyncObject)
            {
                if (_httpClient != null) return _httpClient;

                var handler = new ContentServiceHttpHandler(_messageHandlerFactory.Create(), _appConfiguration);

                _httpClient = new HttpClient(handler)
                {
                    BaseAddress = new Uri(_appConfiguration.ContentServiceBaseUrl)
                };

                _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // A whole-request limit set on the client, separate from the per-request timeout
                // that the handler applies.
                _httpClient.Timeout = TimeSpan.FromMilliseconds(TIMEOUT_MS);

                return _httpClient;
            }
        }

        public void Reset()
        {
            lock (SyncObject)
            {
                if (_httpClient == null) return;
                    
                // Disposing may cancel requests still using this client; clearing the field makes
                // the next CreateClient build a fresh one.
                _httpClient.Dispose();
                _httpClient = null;
            }
        }
    }
}
