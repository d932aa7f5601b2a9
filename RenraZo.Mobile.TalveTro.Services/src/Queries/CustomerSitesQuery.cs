/*
 * Loads a customer's sites from the customer info service and keeps them in the blob cache under a
 * key the caller supplies. GetSites serves the cached copy and then the result of a fresh fetch.
 * RefreshSites skips the cached read: it fetches, stores and then emits. Both routes go through
 * FetchSites, which raises IsBusy for the length of the request and removes every account that is
 * not electricity or gas before the list reaches the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Services.Http;
using RenraZo.Xamarin.Infrastructure.Reactive;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public class CustomerSitesQuery : ReactiveObject, ICustomerSitesQuery
    {
        private readonly IBlobCache _blobCache;
        private readonly IGarrilixHttpClientFactory _httpClientFactory;
        private readonly ISchedulerProvider _schedulerProvider;

        /// <summary>
        /// Set only while FetchSites runs and cleared in its finally block, so a failed request
        /// does not leave it set. The attribute makes each change notify bound views.
        /// </summary>
        [Reactive]
        public bool IsBusy { get; private set; } = false;

        private readonly TimeSpan _cacheLifetime = TimeSpan.FromDays(30);

        public CustomerSitesQuery(IBlobCache blobCache, IGarrilixHttpClientFactory httpClientFactory, ISchedulerProvider schedulerProvider)
        {
            _blobCache = blobCache;
            _httpClientFactory = httpClientFactory;
            _schedulerProvider = schedulerProvider;
        }

        public IObservable<ICollection<Site>> GetSites(string cacheKey)
        {
            // GetAndFetchLatest emits any cached value first and then the freshly fetched one,
            // which it writes to the cache with this expiry. The expiry is fixed at 30 days after
            // this call.
            DateTimeOffset? dateTimeOffset = DateTimeOffset.Now + _cacheLifetime;
            return _blobCache
                .GetAndFetchLatest(cacheKey, FetchSites, null, dateTimeOffset);
        }

        public IObservable<ICollection<Site>> RefreshSites(string cacheKey)
        {
            return Observable
                .Create<ICollection<Site>>(async observer =>
                {
                    DateTimeOffset? absoluteExpiration = DateTimeOffset.Now + _cacheLifetime;

                    var sites = await FetchSites()
                        .ConfigureAwait(false);

                    // The insert is awaited before OnNext, so a subscriber sees the new list only
                    // once it is stored. An exception from FetchSites surfaces as OnError, and the
                    // insert is skipped.
                    await _blobCache
                        .InsertObject(cacheKey, sites, absoluteExpiration)
                        .GetAwaiter();

                    observer.OnNext(sites);
                })
                .SubscribeOn(_schedulerProvider.ThreadPool);
        }

        private async Task<ICollection<Site>> FetchSites()
        {
            IsBusy = true;

            try
            {
                var requestId = Guid.NewGuid().ToString();
                var httpClient = _httpClientFactory.CreateClient();
                var customerInfoClient = new CustomerInfoClient(httpClient);
                var requestLog = Log.ForContext<CustomerSitesQuery>().ForContext("Request-Id", requestId);

                requestLog.Debug("FetchSites request {Url}", httpClient.BaseAddress);

                var sites = await customerInfoClient.GetCustomerSitesAsync(requestId);

                requestLog.Debug("FetchSites response {@Sites}", sites);

                // Each returned Site is changed in place. A site holding an electricity account, a
                // gas account and one of another service type keeps two accounts. Sites whose
                // accounts are all filtered out are still returned, with an empty list.
                return sites
                    .Select(s =>
                    {
                        s.Accounts = s.Accounts
                            .Where(a => a.ServiceType == ServiceType.Electricity ||
                                        a.ServiceType == ServiceType.Gas)
                            .ToList();

                        return s;
                    })
                    .ToList();
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
