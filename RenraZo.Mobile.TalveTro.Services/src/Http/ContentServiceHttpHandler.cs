/*
 * Adds the content service version header and an optional subscription key to each request and
 * applies the per-request timeout from the base handler. It also turns a version-rejection reply
 * and a handler timeout into exceptions.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.Exceptions;

namespace RenraZo.Mobile.TalveTro.Services.Http
{
    public class ContentServiceHttpHandler : BaseHttpHandler
    {
        private readonly IAppConfiguration _appConfiguration;

        public ContentServiceHttpHandler(HttpMessageHandler innerHandler, IAppConfiguration appConfiguration) : base(innerHandler)
        {
            _appConfiguration = appConfiguration;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            var cts = GetCancellationTokenSource(request, cancellationToken);

            try
            {
                request.Headers.Add("Api-Version", "v1");

                if (!string.IsNullOrEmpty(_appConfiguration.ContentServiceSubscriptionKey))
                {
                    request.Headers.Add("Ocp-Apim-Subscription-Key", _appConfiguration.ContentServiceSubscriptionKey);
                }

                var response = await base.SendAsync(request, cts?.Token ?? cancellationToken)
                    .ConfigureAwait(false);

                // A 400 whose body contains "unsupported version" in any letter case becomes
                // UnsupportedApiException; other 400 replies are returned unchanged.
                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    if (content.ToLower().Contains("unsupported version".ToLower()))
                        throw new UnsupportedApiException();
                }

                return response;
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                // A cancellation the caller did not request can only come from the timeout source,
                // so it is reported as TimeoutException; cancellations the caller requested pass
                // through unchanged.
                throw new TimeoutException();
            }
            finally
            {
                // Null when the timeout is infinite; otherwise disposed whether the send succeeds
                // or fails.
                cts?.Dispose();
            }
        }
    }
}
