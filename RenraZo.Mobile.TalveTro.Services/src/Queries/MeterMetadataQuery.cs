/*
 * Serves meter metadata for a set of account ids through an Akavache blob cache, keeping each
 * entry for one hour under the key the caller supplies. GetMeterMetadata returns the cached value
 * and runs the fetch only when the key is missing or expired. RefreshMeterMetadata always fetches,
 * overwrites the entry and emits the result, subscribing on the thread pool scheduler. Both paths
 * go through FetchMeterMetadata, which raises IsBusy while the request runs and logs the request
 * and the response under a fresh request id.
 */
using Akavache;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Xamarin.Infrastructure.Reactive;
using RenraZo.Mobile.TalveTro.Services.Http;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Serilog;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public class MeterMetadataQuery : ReactiveObject, IMeterMetadataQuery
    {
        private readonly IBlobCache _blobCache;
        private readonly IGarrilixHttpClientFactory _httpClientFactory;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly TimeSpan _cacheLifetime = TimeSpan.FromHours(1);

        [Reactive] public bool IsBusy { get; set; }

        public MeterMetadataQuery(
            IBlobCache blobCache,
            IGarrilixHttpClientFactory httpClientFactory,
            ISchedulerProvider schedulerProvider)
        {
            _blobCache = blobCache;
            _httpClientFactory = httpClientFactory;
            _schedulerProvider = schedulerProvider;
        }

        public IObservable<ICollection<MeterMetaData>> GetMeterMetadata(string[] accountIds, string cacheKey)
        {
            // The expiry is fixed when this method is called, not when the observable is
            // subscribed, so an observable built at 10:00 caches with an 11:00 expiry even if
            // subscribed later.
            var expiryDate = (DateTimeOffset?) (DateTimeOffset.Now + _cacheLifetime);
            return _blobCache.GetOrFetchObject(cacheKey,
                () => FetchMeterMetadata(accountIds),
                expiryDate);
        }

        public IObservable<ICollection<MeterMetaData>> RefreshMeterMetadata(string[] accountIds, string cacheKey)
        {
            // Unlike GetMeterMetadata, the expiry here is computed on each subscription; the
            // sequence emits one value and completes when the async body returns, and a fetch or
            // cache failure arrives as OnError.
            return Observable.Create<ICollection<MeterMetaData>>(async observer =>
                {
                    var expiryDate = (DateTimeOffset?) (DateTimeOffset.Now + _cacheLifetime);
                    var meterMetadata = await FetchMeterMetadata(accountIds).ConfigureAwait(false);
                    // The cache is written before OnNext, so a subscriber that reads the key after
                    // receiving the value sees the new data.
                    await _blobCache.InsertObject(cacheKey, meterMetadata, expiryDate).GetAwaiter();
                    observer.OnNext(meterMetadata);
                })
                .SubscribeOn(_schedulerProvider.ThreadPool);
        }

        private async Task<ICollection<MeterMetaData>> FetchMeterMetadata(string[] accountIds)
        {
            // The finally block clears the flag whether the request succeeds or throws.
            IsBusy = true;

            try
            {
                // The same id goes into the log context and into the service call, so the log
                // lines can be matched to the request.
                var requestId = Guid.NewGuid().ToString();
                // A new HTTP client and CustomerInfoClient are made on every fetch; nothing is
                // kept between calls.
                var httpClient = _httpClientFactory.CreateClient();
                var customerInfoClient = new CustomerInfoClient(httpClient);

                var requestLog = Log.ForContext<MeterMetadataQuery>().ForContext("Request-Id", requestId);
                requestLog.Debug("FetchMeterMetadata request {@AccountIds} {Url}", accountIds,
                    httpClient.BaseAddress);

                var meterMetadata = await customerInfoClient
                    .GetMeterMetadataAsync(accountIds, requestId)
                    .ConfigureAwait(false);

                requestLog.Debug("FetchMeterMetadata response {@MeterMetadata}", meterMetadata);

                return meterMetadata;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
