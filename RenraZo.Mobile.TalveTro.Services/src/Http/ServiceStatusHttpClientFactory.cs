/*
 * Lazily builds and caches one HttpClient for the service status API. It wraps the factory's
 * message handler in ServiceStatusHttpHandler and adds a JSON Accept header and a base address
 * read from configuration. A lock guards the cached client, and Reset disposes it so the next
 * CreateClient rebuilds it.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using RenraZo.Mobile.TalveTro.Services.Configuration;

namespace RenraZo.Mobile.TalveTro.Services.Http
{
    public class ServiceStatusHttpClientFactory : IServiceStatusHttpClientFactory
    {
        private readonly IMessageHandlerFactory _messageHandlerFactory;
        private readonly IAppConfiguration _appConfiguration;

        /// <summary>
        /// Static, so every instance of this factory shares one lock while keeping its own client.
        /// </summary>
        private static readonly object SyncObject = new object();
        private HttpClient _httpClient;

        private readonly int TIMEOUT_MS = 5000;

        public ServiceStatusHttpClientFactory(IMessageHandlerFactory messageHandlerFactory, IAppConfiguration appConfiguration)
        {
            _messageHandlerFactory = messageHandlerFactory;
            _appConfiguration = appConfiguration;
        }

        public HttpClient CreateClient()
        {
            lock (SyncObject)
            {
                if (_httpClient != null) return _httpClient;

                var handler = new ServiceStatusHttpHandler(_messageHandlerFactory.Create(), _appConfiguration);

                _httpClient = new HttpClient(handler)
                {
                    BaseAddress = new Uri(_appConfiguration.ServiceStatusBaseUrl)
                };

                _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // Whole-request limit of 5000 ms on the client, applied alongside the handler's
                // per-request timeout.
                _httpClient.Timeout = TimeSpan.FromMilliseconds(TIMEOUT_MS);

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
    }
}
