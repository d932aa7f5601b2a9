/*
 * Fetches login details from the customer-info service on every call, with no cache involved. It
 * holds IsBusy true while the request runs and logs the request and the response under a fresh
 * request id.
 */
using System;
using System.Threading.Tasks;
using Akavache;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Services.Http;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public class LoginDetailsQuery : ReactiveObject, ILoginDetailsQuery
    {
        private readonly IGarrilixHttpClientFactory _httpClientFactory;

        public LoginDetailsQuery(IGarrilixHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        [Reactive] public bool IsBusy { get; set; }

        public async Task<LoginDetails> GetLoginDetails(string cacheKey)
        {
            return await FetchLoginDetails();
        }

        private async Task<LoginDetails> FetchLoginDetails()
        {
            IsBusy = true;

            try
            {
                var requestId = Guid.NewGuid().ToString();

                var httpClient = _httpClientFactory.CreateClient();
                // A fresh HTTP client from the factory and a new service client wrap each call,
                // and nothing is kept between calls.
                var refreshClient = new CustomerInfoClient(httpClient);

                var requestLog = Log.ForContext<LoginDetailsQuery>()
                    .ForContext("Request-Id", requestId);

                requestLog
                    .Debug("LoginDetailsQuery request {Url}", httpClient.BaseAddress);

                // ConfigureAwait(false) lets the response logging and the finally block run off
                // the caller's context, so IsBusy may change on a background thread.
                var result = await refreshClient.LoginDetailsAsync(requestId)
                    .ConfigureAwait(false);

                requestLog
                    .Debug("LoginDetailsQuery response {@LoginDetails}", result);

                return result;
            }
            finally
            {
                // Reset in finally so IsBusy returns to false whether the request succeeds or
                // throws.
                IsBusy = false;
            }
        }
    }
}
