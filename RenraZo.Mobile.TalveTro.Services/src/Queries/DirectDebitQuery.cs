/*
 * Reads direct debit setup records for a set of account ids from the customer info service and
 * caches them for 30 days under a key the caller supplies. GetDirectDebitDetails serves the cached
 * copy followed by a fresh fetch. RefreshDirectDebitDetails fetches, stores and then emits without
 * reading the cache first. Both routes share FetchDirectDebitDetails, which sets IsBusy around the
 * request and passes any failure to the error reporter before rethrowing it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Services.Http;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Serilog;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public class DirectDebitQuery : ReactiveObject, IDirectDebitQuery
    {
        private readonly IBlobCache _blobCache;
        private readonly IGarrilixHttpClientFactory _httpClientFactory;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IErrorReporter _errorReporter;

        /// <summary>
        /// True only while FetchDirectDebitDetails is running. Its finally block clears the flag on
        /// success and failure alike.
        /// </summary>
        [Reactive]
        public bool IsBusy { get; private set; }

        private readonly TimeSpan _cacheLifetime = TimeSpan.FromDays(30);

        public DirectDebitQuery(IBlobCache blobCache, IGarrilixHttpClientFactory httpClientFactory, ISchedulerProvider schedulerProvider, IErrorReporter errorReporter)
        {
            _blobCache = blobCache;
            _httpClientFactory = httpClientFactory;
            _schedulerProvider = schedulerProvider;
            _errorReporter = errorReporter;
        }

        public IObservable<ICollection<PaymentMethodAccountSetup>> GetDirectDebitDetails(string[] accountIds, string cacheKey)
        {
            // The cached entry is looked up by cacheKey alone. accountIds reach only the fetch
            // lambda, which GetAndFetchLatest calls after emitting any cached value.
            DateTimeOffset? dateTimeOffset = DateTimeOffset.Now + _cacheLifetime;
            return _blobCache
                .GetAndFetchLatest(cacheKey, () => FetchDirectDebitDetails(accountIds), null, dateTimeOffset);
        }

        public IObservable<ICollection<PaymentMethodAccountSetup>> RefreshDirectDebitDetails(string[] accountIds, string cacheKey)
        {
            // Observable.Create runs the async body once per subscription, so each subscriber
            // triggers its own request and cache write. SubscribeOn starts that work on the thread
            // pool.
            return Observable
                .Create<ICollection<PaymentMethodAccountSetup>>(async observer =>
                {
                    DateTimeOffset? absoluteExpiration = DateTimeOffset.Now + _cacheLifetime;

                    var directDebitDetails = await FetchDirectDebitDetails(accountIds)
                        .ConfigureAwait(false);

                    // FetchDirectDebitDetails rethrows errors, so a failed request never reaches
                    // this insert and the cached value is left as it was.
                    await _blobCache
                        .InsertObject(cacheKey, directDebitDetails, absoluteExpiration)
                        .GetAwaiter();

                    observer.OnNext(directDebitDetails);
                })
                .SubscribeOn(_schedulerProvider.ThreadPool);
        }

        private async Task<ICollection<PaymentMethodAccountSetup>> FetchDirectDebitDetails(string[] accountIds)
        {
            IsBusy = true;

            try
            {
                // Each call gets a new request id. It is passed to the service call and attached
                // to both log lines through the Request-Id property, so the request and response
                // entries can be matched.
                var requestId = Guid.NewGuid().ToString();
                var httpClient = _httpClientFactory.CreateClient();
                var customerInfoClient = new CustomerInfoClient(httpClient);
                var requestLog = Log.ForContext<DirectDebitQuery>().ForContext("Request-Id", requestId);

                requestLog.Debug("FetchDirectDebitDetails request {Url}", httpClient.BaseAddress);

                var directDebitStatus = await customerInfoClient.PaymentSetupAsync(accountIds, requestId);

                requestLog.Debug($"FetchDirectDebitDetails response {directDebitStatus}", directDebitStatus);

                return directDebitStatus;
            }
            catch (Exception exception)
            {
                // Errors are reported and rethrown, so callers see OnError from a failed request
                // and can tell failure from no setups.
                _errorReporter.TrackError(exception);
                throw;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
