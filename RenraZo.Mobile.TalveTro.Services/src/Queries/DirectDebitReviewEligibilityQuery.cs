/*
 * Looks up whether a set of accounts is eligible for a direct debit review and returns the
 * service's answer as a string. GetReviewEligible returns the cached value under the given key
 * when one exists and has not expired. Otherwise it calls FetchReviewEligible and stores the
 * result for 30 days. Unlike the other queries, there is no refresh path, so a cached answer stays
 * in place until it expires.
 */
using Akavache;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Services.Http;
using System;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Serilog;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public class DirectDebitReviewEligibilityQuery : ReactiveObject, IDirectDebitReviewEligibilityQuery
    {
        private readonly IBlobCache _blobCache;
        private readonly IGarrilixHttpClientFactory _httpClientFactory;

        [Reactive]
        public bool IsBusy { get; set; }

        private readonly TimeSpan _cacheLifetime = TimeSpan.FromDays(30);

        public DirectDebitReviewEligibilityQuery(IBlobCache blobCache, IGarrilixHttpClientFactory httpClientFactory)
        {
            _blobCache = blobCache;
            _httpClientFactory = httpClientFactory;
        }

        public async Task<string> GetReviewEligible(string[] accountIds, string cacheKey)
        {
            DateTimeOffset? absoluteExpiration = DateTimeOffset.Now + _cacheLifetime;

            // A failed fetch propagates out of the awaited task and nothing is stored, so the next
            // call tries the service again.
            return await _blobCache.GetOrFetchObject(cacheKey, () => { return FetchReviewEligible(accountIds); },
                    absoluteExpiration);
        }

        private async Task<string> FetchReviewEligible(string[] accountIds)
        {
            // IsBusy covers only the network fetch; a cache hit in GetReviewEligible never changes
            // it.
            IsBusy = true;

            try
            {
                var requestId = Guid.NewGuid().ToString();
                var httpClient = _httpClientFactory.CreateClient();
                var customerInfoClient = new CustomerInfoClient(httpClient);

                var requestLog = Log.ForContext<DirectDebitReviewEligibilityQuery>()
                    .ForContext("Request-Id", requestId);

                requestLog.Debug("FetchReviewEligible request {@AccountIds} {Url}", accountIds, httpClient.BaseAddress);

                var directDebitReviewEligibilityStatus = await customerInfoClient
                    .ReviewEligibiltyAsync(accountIds, requestId).ConfigureAwait(false);

                requestLog.Debug("FetchReviewEligible response {@ReviewEligible}",
                    directDebitReviewEligibilityStatus);

                return directDebitReviewEligibilityStatus;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
