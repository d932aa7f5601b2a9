/*
 * Reads payment history for a set of accounts from the customer info service and keeps it in an
 * Akavache blob cache under a key the caller supplies. GetPaymentHistory serves the cached copy
 * while it is unexpired and fetches otherwise, while RefreshPaymentHistory always fetches and
 * overwrites the cache. Both go through FetchPaymentHistory, which raises IsBusy for the call,
 * tags the request and its logs with one request id, and rejects responses whose payments lack
 * required fields.
 */
using System;
using System.Collections.Generic;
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
    /// <summary>
    /// The ReactiveObject base lets the [Reactive] IsBusy property raise change notifications, so
    /// bound views can react to a fetch in progress.
    /// </summary>
    public class PaymentHistoryQuery : ReactiveObject, IPaymentHistoryQuery
    {
        private readonly IBlobCache _blobCache;
        private readonly IGarrilixHttpClientFactory _httpClientFactory;
        private readonly ISchedulerProvider _schedulerProvider;

        /// <summary>
        /// True while FetchPaymentHistory runs; it is cleared in a finally block, so a failed
        /// request or a failed validation does not leave it set.
        /// </summary>
        [Reactive] public bool IsBusy { get; set; }

        /// <summary>
        /// Every cache write in this class expires one hour after it is made. For example, a fetch
        /// at 10:00 stays valid until 11:00, and reading the entry does not extend that time.
        /// </summary>
        private readonly TimeSpan _cacheLifetime = TimeSpan.FromHours(1);

        public PaymentHistoryQuery(IBlobCache blobCache, IGarrilixHttpClientFactory httpClientFactory,
            ISchedulerProvider schedulerProvider)
        {
            _blobCache = blobCache;
            _httpClientFactory = httpClientFactory;
            _schedulerProvider = schedulerProvider;
        }

        public IObservable<ICollection<PaymentHistory>> GetPaymentHistory(string[] accountIds,
            HistoryToShow2 historyToShow, string cacheKey)
        {
            // The expiry is computed when the method is called, but it is only used if a fetch
            // happens; a cache hit returns the stored entry with its earlier expiry.
            var sliding24HourWindow = DateTimeOffset.Now + _cacheLifetime;

            // Akavache returns the stored object when the key exists and has not expired, and
            // otherwise runs the fetch and stores its result. A fetch that throws, including a
            // validation failure, stores nothing and errors the observable.
            return _blobCache.GetOrFetchObject(cacheKey, () => FetchPaymentHistory(accountIds, historyToShow),
                sliding24HourWindow);
        }

        public IObservable<ICollection<PaymentHistory>> RefreshPaymentHistory(string[] accountIds,
            HistoryToShow2 historyToShow, string cacheKey)
        {
            // With this async overload, an exception from the fetch or the insert becomes OnError,
            // and the sequence completes when the lambda finishes. A successful subscription
            // therefore gets one value, and SubscribeOn starts the work on the thread pool.
            return Observable.Create<ICollection<PaymentHistory>>(async observer =>
            {
                var sliding24HourWindow = DateTimeOffset.Now + _cacheLifetime;
                var paymentHistory = await FetchPaymentHistory(accountIds, historyToShow).ConfigureAwait(false);
                // The cache is written before OnNext, so a subscriber that then calls
                // GetPaymentHistory already sees the new data; if the fetch fails, the old entry
                // stays.
                await _blobCache.InsertObject(cacheKey, paymentHistory, sliding24HourWindow);
                observer.OnNext(paymentHistory);
            }).SubscribeOn(_schedulerProvider.ThreadPool);
        }

        private async Task<ICollection<PaymentHistory>> FetchPaymentHistory(string[] accountIds,
            HistoryToShow2 historyToShow)
        {
            IsBusy = true;

            try
            {
                // A new id per request is sent to the service and attached to every log line here,
                // so client logs can be matched to that call.
                var requestId = Guid.NewGuid().ToString();

                var httpClient = _httpClientFactory.CreateClient();
                // Passing false as the third argument logs the id as a plain scalar value instead
                // of destructuring it.
                ILogger requestLog = Log.ForContext<PaymentHistoryQuery>().ForContext("Request-Id", requestId, false);
                requestLog.Debug("FetchPaymentHistory request {@AccountIds} {Url}", accountIds, httpClient.BaseAddress);

                ICollection<PaymentHistory> paymentHistory = await new CustomerInfoClient(httpClient)
                    .PaymentHistoryAsync(accountIds, requestId, historyToShow)
                    .ConfigureAwait(false);

                // Validation runs before the response is logged or returned, so one payment with a
                // missing field fails the whole fetch and nothing reaches the cache.
                ValidateResponse(paymentHistory);

                requestLog.Debug("FetchPaymentHistory response {@PaymentHistory}", paymentHistory);

                return paymentHistory;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void ValidateResponse(IEnumerable<PaymentHistory> payments)
        {
            // A null collection throws ArgumentNullException, and an empty one passes. Fields are
            // checked in the order shown, and the first null one throws NullReferenceException
            // naming that field.
            foreach (PaymentHistory payment in payments ?? throw new ArgumentNullException(nameof(payments)))
            {
                if (payment.AccountNo == null)
                {
                    throw new NullReferenceException($"'{nameof(payment.AccountNo)}' on 'payment' was not expected to be null.");
                }

                if (payment.PaymentAmount == null)
                {
                    throw new NullReferenceException($"'{nameof(payment.PaymentAmount)}' on 'payment' was not expected to be null.");
                }

                if (payment.PaymentDate == null)
                {
                    throw new NullReferenceException($"'{nameof(payment.PaymentDate)}' on 'payment' was not expected to be null.");
                }

                if (payment.PaymentMedium == null)
                {
                    throw new NullReferenceException($"'{nameof(payment.PaymentMedium)}' on 'payment' was not expected to be null.");
                }

                if (payment.PaymentMethod == null)
                {
                    throw new NullReferenceException($"'{nameof(payment.PaymentMethod)}' on 'payment' was not expected to be null.");
                }

                if (payment.ServiceType == null)
                {
                    throw new NullReferenceException($"'{nameof(payment.ServiceType)}' on 'payment' was not expected to be null.");
                }
            }
        }
    }
}
