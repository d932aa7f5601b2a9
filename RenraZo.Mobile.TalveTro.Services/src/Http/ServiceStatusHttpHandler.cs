using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.Exceptions;

namespace RenraZo.Mobile.TalveTro.Services.Http
{
    public class ServiceStatusHttpHandler : BaseHttpHandler
    {
        private readonly IAppConfiguration _appConfiguration;

        public ServiceStatusHttpHandler(HttpMessageHandler innerHandler, IAppConfiguration appConfiguration) : base(
            innerHandler)
        {
            _appConfiguration = appConfiguration;
        }


        /// <summary>
        ///     Makes request to api.
        /// </summary>
        /// <param name="request">The HTTP request message to invoke.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The task object representing the HTTP response message from the api.</returns>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            // The cancellation source may be null for an infinite timeout, hence the null checks
            // below.
            var cts = GetCancellationTokenSource(request, cancellationToken);

            try
            {
                // The subscription key header is added only when configured.
                if (!string.IsNullOrEmpty(_appConfiguration.ServicesStatusSubscriptionKey))
                {
                    request.Headers.Add("Ocp-Apim-Subscription-Key", _appConfiguration.ServicesStatusSubscriptionKey);
                }

                // Normal call to api which will return a response with success or fail status codes.
                return await base.SendAsync(request, cts?.Token ?? cancellationToken)
                    .ConfigureAwait(false);

            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                throw new TimeoutException();
            }
            finally
            {
                cts?.Dispose();
            }
        }
    }
}
