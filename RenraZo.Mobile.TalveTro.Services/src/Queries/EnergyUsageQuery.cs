/*
 * Supplies meter usage for accounts at month, day or half-hour granularity, either through the
 * blob cache or through a refresh that calls the service and overwrites the cache entry. Both
 * paths format the date range the same way and derive the same key from account ids, granularity
 * and start date. A refresh therefore replaces exactly the entry that a later cached read will
 * find. Entries live twenty-five minutes, and IsBusy is true while a fetch is in flight.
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
    public class EnergyUsageQuery : ReactiveObject, IEnergyUsageQuery
    {
        private readonly IBlobCache _blobCache;
        private readonly IGarrilixHttpClientFactory _httpClientFactory;
        private readonly ISchedulerProvider _schedulerProvider;

        [Reactive] public bool IsBusy { get; private set; }

        private readonly TimeSpan _cacheLifetime = TimeSpan.FromMinutes(25);

        public EnergyUsageQuery(
            IBlobCache blobCache,
            IGarrilixHttpClientFactory httpClientFactory,
            ISchedulerProvider schedulerProvider
        )
        {
            _blobCache = blobCache;
            _httpClientFactory = httpClientFactory;
            _schedulerProvider = schedulerProvider;
        }

        /// <summary>
        /// Builds the key from the account ids joined by hyphens plus a suffix for the granularity:
        /// accounts ["A1","B2"] at Month granularity give
        /// "A1-B2-customer-info/energyusage-history". Day and half-hourly keys append dateFrom as
        /// two-digit year, month and day, while Month ignores the date. dateTo and comparison never
        /// enter the key, so requests that differ only in those share one entry.
        /// </summary>
        private string GetCacheKey(string[] accountIds, Granularity granularity, DateTime dateFrom)
        {
            var concatAccounts = string.Join("-", accountIds);

            switch (granularity)
            {
                case Granularity.Month:
                    return $"{concatAccounts}-customer-info/energyusage-history";
                case Granularity.Day:
                    return $"{concatAccounts}-customer-info/energyusage-history-day{dateFrom.ToString("yy-MM-dd")}";
                case Granularity.HalfHourly:
                    return $"{concatAccounts}-customer-info/energyusage-history-halfhour{dateFrom.ToString("yy-MM-dd")}";
                default:
                    return "";
            }
        }

        public IObservable<ICollection<AccountMeters>> GetEnergyUsage(string[] accountIds, bool comparison,
            Granularity granularity, DateTime dateFrom, DateTime dateTo)
        {
            // The en-GB culture pins the calendar and the ':' time separator, so the string sent
            // to the service does not change with device settings.
            var dateFromStr = dateFrom.ToString("yyyy-MM-ddTHH:mm:ss",
                CultureInfo.CreateSpecificCulture("en-GB"));
            var dateToStr = dateTo.ToString("yyyy-MM-ddTHH:mm:ss",
                CultureInfo.CreateSpecificCulture("en-GB"));

            var cacheKey = GetCacheKey(accountIds, granularity, dateFrom);

            // On a cache hit the fetch lambda never runs. The expiry is computed here, at call
            // time, not when the fetch finishes.
            var results = _blobCache.GetOrFetchObject(cacheKey,
                () => FetchEnergyUsage(accountIds, comparison, granularity, dateFromStr, dateToStr),
                DateTimeOffset.Now + _cacheLifetime
            );

            return results;
        }

        public IObservable<ICollection<AccountMeters>> RefreshEnergyUsage(string[] accountIds, bool comparison,
            Granularity granularity, DateTime dateFrom, DateTime dateTo)
        {
            return Observable.Create<ICollection<AccountMeters>>(async observer =>
                {
                    // Taken before the fetch, so the new entry's lifetime is counted from when the
                    // refresh started.
                    var expirationDate = DateTimeOffset.Now + _cacheLifetime;

                    var dateFromStr = dateFrom.ToString("yyyy-MM-ddTHH:mm:ss",
                        CultureInfo.CreateSpecificCulture("en-GB"));
                    var dateToStr = dateTo.ToString("yyyy-MM-ddTHH:mm:ss",
                        CultureInfo.CreateSpecificCulture("en-GB"));

                    var results = await FetchEnergyUsage(accountIds, comparison, granularity, dateFromStr, dateToStr)
                        .ConfigureAwait(false);
                    var cacheKey = GetCacheKey(accountIds, granularity, dateFrom);
                    // Written before emitting, so a subscriber that reads the cache when it
                    // receives results sees the new data.
                    await _blobCache.InsertObject(cacheKey, results, expirationDate);
                    observer.OnNext(results);
                })
                .SubscribeOn(_schedulerProvider.ThreadPool);
        }

        private async Task<ICollection<AccountMeters>> FetchEnergyUsage(string[] accountIds, bool comparison,
            Granularity granularity, string dateFrom, string dateTo)
        {
            IsBusy = true;

            try
            {
                // A new id for each request is passed to the service and attached to both log
                // lines, so a request can be matched with its response.
                var requestId = Guid.NewGuid().ToString();

                var httpClient = _httpClientFactory.CreateClient();
                var refreshClient = new CustomerInfoClient(httpClient);

                var requestLog = Log.ForContext<EnergyUsageQuery>()
                    .ForContext("Request-Id", requestId);
                requestLog
                    .Debug("FetchEnergyUsage request {@AccountIds} {Url}", accountIds, httpClient.BaseAddress);

                var result = await refreshClient.GetMeterDetailsAsync(
                        accountIds, requestId, comparison, dateFrom, dateTo, null, granularity)
                    .ConfigureAwait(false);

                requestLog
                    .Debug("FetchEnergyUsage response {@EnergyUsage}", result);

                return result;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
