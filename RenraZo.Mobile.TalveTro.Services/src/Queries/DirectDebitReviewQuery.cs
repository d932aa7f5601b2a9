/*
 * Returns a direct-debit review for a set of account ids, reading it from the blob cache under a
 * key the caller supplies and calling the customer-info service only when the entry is missing or
 * expired. The fetch holds IsBusy true while it runs, tags its log lines with a fresh request id,
 * and the result is cached for thirty days.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Services.Http;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public class DirectDebitReviewQuery : ReactiveObject, IDirectDebitReviewQuery
    {
        private readonly IBlobCache _blobCache;
        private readonly IGarrilixHttpClientFactory _httpClientFactory;

        public DirectDebitReviewQuery(IBlobCache blobCache, IGarrilixHttpClientFactory httpClientFactory)
        {
            _blobCache = blobCache;
            _httpClientFactory = httpClientFactory;
        }

        [Reactive] public bool IsBusy { get; set; }

        private readonly TimeSpan _cacheLifetime = TimeSpan.FromDays(30);

        public async Task<ReviewAmountView> GetDirectDebitReview(string[] accountIds, string cacheKey)
        {
            // Awaiting the cache observable yields its final value. The expiry is fixed when this
            // method runs, so a fetched entry lives thirty days from the call. The key does not
            // include accountIds, so callers must vary it for each account set.
            var results = await _blobCache.GetOrFetchObject(cacheKey,
                () => FetchDirectDebitReview(accountIds),
                DateTimeOffset.Now + _cacheLifetime
            );

            return results;
        }

        private async Task<ReviewAmountView> FetchDirectDebitReview(string[] accountIds)
        {
            IsBusy = true;

            try
            {
                var requestId = Guid.NewGuid().ToString();

                var httpClient = _httpClientFactory.CreateClient();
                var refreshClient = new CustomerInfoClient(httpClient);

                var requestLog = Log.ForContext<DirectDebitReviewQuery>()
                    .ForContext("Request-Id", requestId);

                requestLog
                    .Debug("FetchDirectDebitReview request {@AccountIds} {Url}", accountIds, httpClient.BaseAddress);

                var result = await refreshClient.DirectDebitReviewAsync(accountIds, requestId)
                    .ConfigureAwait(false);

                requestLog
                    .Debug("FetchDirectDebitReview response {@Review}", result);

                return result;
            }
            finally
            {
                // Cleared in finally so a failed request does not leave IsBusy stuck at true.
                IsBusy = false;
            }
        }
    }
}
