/*
 * Provides meter details for accounts over a two-year window ending tomorrow. It reads them from
 * the blob cache under a key the caller supplies, or runs a refresh that calls the service and
 * overwrites that key. Cached entries live one hour. Both paths share one fetch routine that sets
 * IsBusy, builds the date range from the current UTC time, and logs the request and the response
 * under a fresh request id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Services.Http;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public class MeterDetailsQuery : ReactiveObject, IMeterDetailsQuery
    {
        private readonly IBlobCache _blobCache;
        private readonly IGarrilixHttpClientFactory _httpClientFactory;
        private readonly ISchedulerProvider _schedulerProvider;

        [Reactive] public bool IsBusy { get; set; }

        private readonly TimeSpan _cacheLifetime = TimeSpan.FromHours(1);

        public MeterDetailsQuery(
            IBlobCache blobCache,
            IGarrilixHttpClientFactory httpClientFactory,
            ISchedulerProvider schedulerProvider
        )
        {
            _blobCache = blobCache;
            _httpClientFactory = httpClientFactory;
            _schedulerProvider = schedulerProvider;
        }

        public IObservable<ICollection<AccountMeters>> GetMeterDetails(string[] accountIds, bool comparison,
            string cacheKey)
        {
            // The key comes from the caller, so accountIds and comparison separate cache entries
            // only if the caller builds them into the key.
            var results = _blobCache.GetOrFetchObject(cacheKey,
                () => FetchMeterDetails(accountIds, comparison),
                DateTimeOffset.Now + _cacheLifetime
            );

            return results;
        }

        public IObservable<ICollection<AccountMeters>> RefreshMeterDetails(string[] accountIds, bool comparison,
            string cacheKey)
        {
            return Observable.Create<ICollection<AccountMeters>>(async observer =>
                {
                    // Taken before the fetch, so the hour is counted from when the refresh began.
                    // The entry is inserted before the results are emitted, and the work runs on
                    // the thread-pool scheduler.
                    var expirationDate = DateTimeOffset.Now + _cacheLifetime;

                    var results = await FetchMeterDetails(accountIds, comparison).ConfigureAwait(false);
                    await _blobCache.InsertObject(cacheKey, results, expirationDate);
                    observer.OnNext(results);
                })
                .SubscribeOn(_schedulerProvider.ThreadPool);
        }

        private async Task<ICollection<AccountMeters>> FetchMeterDetails(string[] accountIds, bool comparison)
        {
            IsBusy = true;

            try
            {
                var requestId = Guid.NewGuid().ToString();

                var httpClient = _httpClientFactory.CreateClient();
                var refreshClient = new CustomerInfoClient(httpClient);

                // The window is computed in UTC from now. "from" is the same time of day two years
                // earlier and "to" is the same time one day later, about two years and a day in
                // all. Because the window moves with each fetch, a cached entry keeps the window
                // from the moment it was fetched.
                var now = DateTime.UtcNow;
                var to = now.AddDays(1);
                var from = now.AddYears(-2);
                // en-GB fixes the calendar and the ':' time separator whatever the device culture
                // is.
                var dateFrom =
                    from.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.CreateSpecificCulture("en-GB"));
                var dateTo =
                    to.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.CreateSpecificCulture("en-GB"));

                var requestLog = Log.ForContext<MeterDetailsQuery>()
                    .ForContext("Request-Id", requestId);
                requestLog
                    .Debug("FetchMeterDetails request {@AccountIds} {Url}", accountIds, httpClient.BaseAddress);

                var result = await refreshClient.GetMeterDetailsAsync(
                        accountIds,
                        requestId,
                        comparison,
                        dateFrom,
                        dateTo)
                    .ConfigureAwait(false);

                requestLog
                    .Debug("FetchMeterDetails response {@MeterDetails}", result);

                return result;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
