/*
 * Loads bill history and single bill documents from the customer info service, caching the history
 * in an Akavache blob cache under a key the caller supplies. GetStatementHistory returns any
 * cached copy at once and fetches again when that copy is older than twenty seconds.
 * RefreshStatementHistory always fetches and overwrites the cache with a one-hour expiry. Fetches
 * and downloads each raise IsBusy while they run and log under a new request id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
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
    public class StatementHistoryQuery : ReactiveObject, IStatementHistoryQuery
    {
        private readonly IBlobCache _blobCache;
        private readonly IGarrilixHttpClientFactory _httpClientFactory;
        private readonly ISchedulerProvider _schedulerProvider;

        /// <summary>
        /// Set by both FetchStatementHistory and DownloadBill and cleared in their finally blocks,
        /// so an error does not leave it set.
        /// </summary>
        [Reactive] public bool IsBusy { get; set; }

        private readonly TimeSpan _cacheLifetime = TimeSpan.FromHours(1);

        public StatementHistoryQuery(IBlobCache blobCache, IGarrilixHttpClientFactory httpClientFactory,
            ISchedulerProvider schedulerProvider)
        {
            _blobCache = blobCache;
            _httpClientFactory = httpClientFactory;
            _schedulerProvider = schedulerProvider;
        }

        public IObservable<ICollection<Bill>> GetStatementHistory(string[] accountIds, string cacheKey)
        {
            // GetAndFetchLatest can emit twice: first the cached value, then the fetched one,
            // which it also stores. With no cache entry, only the fetched value arrives. For
            // example, an entry written 30 seconds ago gives 30 > 20, so a fetch follows, while
            // one written 5 seconds ago is returned alone. No expiry is passed on this path.
            return _blobCache.GetAndFetchLatest(
                cacheKey,
                () => FetchStatementHistory(accountIds),
                offset => DateTimeOffset.Now - offset > TimeSpan.FromSeconds(20));
        }

        /// <summary>
        /// Note: BlobCache.GetOrCreateObject only fetches if the cache is null so using ideas from the documentation
        /// https://github.com/akavache/Akavache/wiki/How-To's#how-do-i-always-return-data-from-the-server
        /// </summary>
        /// <param name="accountIds">accountIds</param>
        /// <returns>API Response</returns>
        public IObservable<ICollection<Bill>> RefreshStatementHistory(string[] accountIds, string cacheKey)
        {
            // The work follows a fixed order: fetch, store with a one-hour expiry, then emit.
            // Errors surface as OnError and leave the previous cache entry in place.
            return Observable.Create<ICollection<Bill>>(async observer =>
            {
                var sliding24HourWindow = DateTimeOffset.Now + _cacheLifetime;
                var statementHistory = await FetchStatementHistory(accountIds).ConfigureAwait(false);
                await _blobCache.InsertObject(cacheKey, statementHistory, sliding24HourWindow);
                observer.OnNext(statementHistory);
            }).SubscribeOn(_schedulerProvider.ThreadPool);
        }

        public async Task<byte[]> DownloadBill(string accountId, string billId)
        {
            IsBusy = true;

            try
            {
                var requestId = Guid.NewGuid().ToString();

                var httpClient = _httpClientFactory.CreateClient();
                ILogger requestLog = Log.ForContext<StatementHistoryQuery>().ForContext("Request-Id", requestId, false);
                requestLog.Debug("DownloadBill request {@BillId} {Url}", billId, httpClient.BaseAddress);

                // The FileResponse is disposed when this block exits, so its stream must be fully
                // copied first. The whole bill is held in memory and returned as a byte array.
                using (FileResponse downloadedBill = await new CustomerInfoClient(httpClient)
                    .GetBillDetailsAsync(accountId, billId, requestId))
                {
                    requestLog.Debug("DownloadBill response complete");

                    using (var ms = new MemoryStream())
                    {
                        await downloadedBill.Stream
                            .CopyToAsync(ms);

                        return ms.ToArray();
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task<ICollection<Bill>> FetchStatementHistory(string[] accountIds)
        {
            IsBusy = true;

            try
            {
                // The same id goes with the request and onto every log line, so a fetch can be
                // traced end to end.
                var requestId = Guid.NewGuid().ToString();

                var httpClient = _httpClientFactory.CreateClient();
                ILogger requestLog = Log.ForContext<StatementHistoryQuery>().ForContext("Request-Id", requestId, false);
                requestLog.Debug("FetchStatementHistory request {@AccountIds} {Url}", accountIds, httpClient.BaseAddress);

                // The response is returned, and later cached, exactly as received, with no field
                // checks.
                ICollection<Bill> statementHistory = await new CustomerInfoClient(httpClient)
                    .GetBillHistoryAsync(accountIds, requestId);

                requestLog.Debug("FetchStatementHistory response {@Statements}", statementHistory);

                return statementHistory;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
