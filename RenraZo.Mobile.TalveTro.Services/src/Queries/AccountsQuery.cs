/*
 * Returns account alerts, either from a blob cache or from the customer-info service. GetAlerts
 * serves the entry under the caller's key while it is still valid; otherwise it fetches the alerts
 * and stores them with an expiry one hour ahead. RefreshAlerts always fetches, overwrites that
 * cache entry and emits the new list. Both go through FetchAlerts, which raises IsBusy for the
 * length of one HTTP call and logs the request and response under a new request id. When the
 * DirectDebitReview toggle is off, it also drops direct-debit-amount alerts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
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
    public static class AkavacheConstants
    {
        public static string LocalMachine = "LocalMachine";
    }
    
    /// <summary>
    /// IsBusy is set only inside FetchAlerts, so it tracks network fetches and not cache hits.
    /// </summary>
    public class AlertsQuery : ReactiveObject, IAlertsQuery
    {
        private readonly IBlobCache _blobCache;
        private readonly IGarrilixHttpClientFactory _httpClientFactory;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly FeatureToggles.IFeatureToggles _featureToggles;
        private readonly TimeSpan _cacheLifetime = TimeSpan.FromHours(1);

        [Reactive]
        public bool IsBusy { get; set; }

        public AlertsQuery(IBlobCache blobCache, IGarrilixHttpClientFactory httpClientFactory, ISchedulerProvider schedulerProvider, FeatureToggles.IFeatureToggles featureToggles)
        {
            _blobCache = blobCache;
            _httpClientFactory = httpClientFactory;
            _schedulerProvider = schedulerProvider;
            _featureToggles = featureToggles;
        }

        public IObservable<ICollection<Alert>> GetAlerts(string[] accountIds, string cacheKey)
        {
            // The expiry is fixed when GetAlerts is called, not when the fetch ends, so a call at
            // 10:00 yields an entry that expires at 11:00.
            var dateTimeOffset = DateTimeOffset.Now + _cacheLifetime;
            // The fetch delegate runs only when the key is missing or expired, so a cache hit
            // makes no HTTP call and leaves IsBusy untouched.
            return _blobCache.GetOrFetchObject(cacheKey, () => FetchAlerts(accountIds), dateTimeOffset);
        }

        public IObservable<ICollection<Alert>> RefreshAlerts(string[] accountIds, string cacheKey)
        {
            // The async lambda emits exactly one value. Any failure from the fetch or the cache
            // insert reaches the subscriber as OnError instead of being caught here.
            return Observable.Create<ICollection<Alert>>(async observer =>
                {
                    var dateTimeOffset = DateTimeOffset.Now + _cacheLifetime;
                    var newCache = await FetchAlerts(accountIds).ConfigureAwait(false);
                    await _blobCache.InsertObject(cacheKey, newCache, dateTimeOffset);
                    observer.OnNext(newCache);
                })
                .SubscribeOn(_schedulerProvider.ThreadPool);
        }

        private async Task<ICollection<Alert>> FetchAlerts(string[] accountIds)
        {
            IsBusy = true;
            try
            {
                var requestId = Guid.NewGuid().ToString();
                var client = _httpClientFactory.CreateClient();
                var requestLog = Log.ForContext<AlertsQuery>().ForContext("Request-Id", requestId);
                requestLog.Debug("FetchAlerts request {@AccountIds} {Url}", accountIds, client.BaseAddress);
                var alerts = await new CustomerInfoClient(client).AlertsAsync(accountIds, requestId).ConfigureAwait(false);
                requestLog.Debug("FetchAlerts response {@Alerts}", alerts);
                // With the toggle on, the client's collection is returned as it is; otherwise a
                // new list without DirectDebitAmount alerts is built.
                return _featureToggles.IsEnabled("DirectDebitReview", true) ? alerts : alerts.Where(alert => alert.AlertType != AlertType.DirectDebitAmount).ToList();
            }
            finally
            {
                // Runs even when the request throws, so IsBusy cannot stay stuck at true after a
                // failure.
                IsBusy = false;
            }
        }
    }
}
