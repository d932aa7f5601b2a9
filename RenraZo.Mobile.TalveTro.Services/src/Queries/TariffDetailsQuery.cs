/*
 * Loads tariff details for a set of account ids from the customer-info service and caches them in
 * an Akavache blob cache for five days. GetTariffDetails uses the cached entry when one exists and
 * fetches only on a miss or after expiry. RefreshTariffDetails always fetches and then overwrites
 * the entry. Both routes go through FetchTariffDetails, which toggles IsBusy and tags its debug
 * logs with a new request id that is also sent to the service.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Services.Http;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Serilog;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public class TariffDetailsQuery : ReactiveObject, ITariffDetailsQuery
    {
        private readonly IBlobCache _blobCache;
        private readonly IGarrilixHttpClientFactory _httpClientFactory;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly TimeSpan _cacheLifetime = TimeSpan.FromDays(5);

        [Reactive]
        public bool IsBusy { get; set; }

        public TariffDetailsQuery(IBlobCache blobCache, IGarrilixHttpClientFactory httpClientFactory, ISchedulerProvider  schedulerProvider)
        {
            _httpClientFactory = httpClientFactory;
            _blobCache = blobCache;
            _schedulerProvider = schedulerProvider;
        }


        public IObservable<ICollection<TaiffDetailSetup>> GetTariffDetails(string[] accountIds, string cacheKey)
        {
            // The account ids are not part of the key, so the caller's cacheKey must tell
            // different account sets apart. The expiry is computed when this is called.
            return _blobCache.GetOrFetchObject(cacheKey, () => FetchTariffDetails(accountIds), DateTimeOffset.Now + _cacheLifetime);
        }

        public IObservable<ICollection<TaiffDetailSetup>> RefreshTariffDetails(string[] accountIds, string cacheKey)
        {
            // This observable is cold: each subscription fetches again and rewrites the cache. The
            // cache is written before OnNext, so subscribers only see values that are already
            // stored.
            return Observable.Create<ICollection<TaiffDetailSetup>>(async observer =>
                                                                        {
                                                                            var tariffDetail = await FetchTariffDetails(accountIds);
                                                                            await _blobCache.InsertObject(cacheKey, tariffDetail, DateTimeOffset.Now + _cacheLifetime);
                                                                            observer.OnNext(tariffDetail);
                                                                        }).SubscribeOn(_schedulerProvider.ThreadPool);
        }


        private async Task<ICollection<TaiffDetailSetup>> FetchTariffDetails(string[] accountIds)
        {
            // The finally block resets IsBusy even when the request throws.
            IsBusy = true;
            try
            {
                // The same id goes into the log context and into the request, so log lines can be
                // matched to the service call.
                var requestId = Guid.NewGuid().ToString();
                var httpClient = _httpClientFactory.CreateClient();

                var requestLog = Log.ForContext<TariffDetailsQuery>()
                                    .ForContext("Request-Id", requestId);

                requestLog.Debug("FetchTariffDetails request {@AccountIds} {Url}", accountIds, httpClient.BaseAddress);

                var client = new CustomerInfoClient(httpClient);
            
            
                // ConfigureAwait(false) lets the rest of the method, including the IsBusy reset,
                // run off the caller's context.
                var tariffDetailsQuery = await client.TaiffDetailsAsync(accountIds, requestId, default).ConfigureAwait(false);

                requestLog.Debug("FetchTariffDetails response {@TaiffDetailSetup}", tariffDetailsQuery);

                return tariffDetailsQuery;
            }
            finally
            {
                IsBusy = false;
            }
        }


    }
}
