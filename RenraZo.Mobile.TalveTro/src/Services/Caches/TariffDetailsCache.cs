/*
 * Keeps a reactive cache of tariff details for the current accounts. Load or Refresh runs the
 * tariff query, and the query is cut short whenever CancelInFlightQueries executes. Each result is
 * mapped to view models and merged into the SourceCache on the main thread. Success clears
 * IsTariffInError and raises a data-available notification. Failures from the commands, or from
 * mapping a result, are tracked, clear the cache, set the error flag and raise an error
 * notification. Logout cancels running queries and clears the cache, while a site switch only
 * clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using ReactiveUI;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Mobile.TalveTro.Services.Queries;
using RenraZo.Mobile.TalveTro.Services.Shared;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using ReactiveUI.Fody.Helpers;

namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    public class TariffDetailsCache : ReactiveObject, ITariffDetailsCache
    {
        /// <summary>
        /// UpdateTariffDetails sets CacheKey from the account number, so setups with the same
        /// account number share one entry.
        /// </summary>
        private static readonly Func<TariffDetailsViewModel, Guid> KeySelector = tariffDetails => tariffDetails.CacheKey;

        private readonly IErrorReporter _errorReporter;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly ITariffDetailsQuery _tariffDetailsQuery;
        private readonly IAccountsService _accountsService;
        private readonly IApiErrorHandler _apiErrorHandler;
        private readonly Subject<TariffDetailsDataAvailable> _tariffDetailsDataNotifications;
        private readonly Subject<TariffDetailsDataError> _tariffDetailsDataErrorNotifications;

        public IObservable<TariffDetailsDataAvailable> TariffDetailsDataNotifications => _tariffDetailsDataNotifications;
        public IObservable<TariffDetailsDataError> TariffDetailsDataErrorNotifications => _tariffDetailsDataErrorNotifications;

        public SourceCache<TariffDetailsViewModel, Guid> TariffDetails { get; }
        [ObservableAsProperty]
        public bool IsBusy { get; }
        
        [Reactive]
        public bool IsTariffInError { get; set; }

        public ReactiveCommand<Unit, ICollection<TaiffDetailSetup>> Load { get; }
        public ReactiveCommand<Unit, ICollection<TaiffDetailSetup>> Refresh { get; }
        public ReactiveCommand<Unit, Unit> CancelInFlightQueries { get; }

        public TariffDetailsCache(IErrorReporter errorReporter, ISchedulerProvider schedulerProvider, ITariffDetailsQuery tariffDetailsQuery, IAccountsService accountsService,
            ICacheController cacheController, IApiErrorHandler apiErrorHandler)
        {
            TariffDetails = new SourceCache<TariffDetailsViewModel, Guid>(KeySelector);
            _errorReporter = errorReporter;
            _schedulerProvider = schedulerProvider;
            _tariffDetailsQuery = tariffDetailsQuery;
            _accountsService = accountsService;
            _apiErrorHandler = apiErrorHandler;
            _tariffDetailsDataNotifications = new Subject<TariffDetailsDataAvailable>();
            _tariffDetailsDataErrorNotifications = new Subject<TariffDetailsDataError>();

            // IsBusy mirrors the query's own IsBusy on the main thread and starts as false. Both
            // commands can run only while it is false.
            this.WhenAny(x => x._tariffDetailsQuery.IsBusy, x => x.Value)
                 .ObserveOn(_schedulerProvider.MainThread)
                 .ToPropertyEx(this, x => x.IsBusy, false, _schedulerProvider.MainThread);

            // Each run passes the current accounts and a key built from them. Results are
            // delivered on the thread pool, which is why the handlers schedule cache changes onto
            // the main thread.
            Load = ReactiveCommand.CreateFromObservable(() =>
                    _tariffDetailsQuery.GetTariffDetails(_accountsService.Accounts, GetCacheKey()).TakeUntil(CancelInFlightQueries), this.WhenAnyValue(x => x.IsBusy).Select(x => !x), _schedulerProvider.ThreadPool);

            // This subscription sends failures to the local error handler instead of ReactiveUI's
            // default exception handler.
            Load.ThrownExceptions
                .Subscribe(TariffDetails_OnError);

            Load.Subscribe(TariffDetails_OnNext);


            // Works like Load but calls RefreshTariffDetails, and it shares Load's result and
            // error handlers.
            Refresh = ReactiveCommand.CreateFromObservable(() =>
                     _tariffDetailsQuery.RefreshTariffDetails(_accountsService.Accounts, GetCacheKey()).TakeUntil(CancelInFlightQueries), this.WhenAnyValue(x => x.IsBusy).Select(x => !x),  _schedulerProvider.ThreadPool);

            Refresh.ThrownExceptions
                .Subscribe(TariffDetails_OnError);

            Refresh.Subscribe(TariffDetails_OnNext);

            // Does nothing itself: its execution is the signal that TakeUntil watches in both
            // commands. It is enabled only while Load or Refresh is executing.
            CancelInFlightQueries = ReactiveCommand.Create(() => { },
                this.WhenAnyObservable(x => x.Load.IsExecuting, x => x.Refresh.IsExecuting, (x, y) => x || y));

            cacheController.ResetUserDataNotifications.ObserveOn(_schedulerProvider.MainThread).Subscribe(CacheEvents_OnLogout);

            cacheController.ResetSiteDataNotifications.ObserveOn(_schedulerProvider.MainThread).Subscribe(CacheEvents_OnSwitchSite);
        }

        private void CacheEvents_OnLogout(ResetUserData resetUserData)
        {
            // Cancelling first stops a still-running query from refilling the cache after it is
            // cleared. When nothing is executing, the command is disabled and InvokeCommand skips
            // it.
            Observable.Return(Unit.Default).InvokeCommand(CancelInFlightQueries);

            Clear();

            IsTariffInError = false;
        }

        /// <summary>
        /// Unlike logout, a site switch does not cancel a running query.
        /// </summary>
        private void CacheEvents_OnSwitchSite(ResetSiteData resetSiteData)
        {
            Clear();

            IsTariffInError = false;
        }

        public void Clear()
        {
            // Clearing is queued on the main thread, so it takes effect after work already queued
            // there rather than at the moment of the call.
            _schedulerProvider.MainThread.Schedule(() =>
            {
                TariffDetails.Clear();
            });
        }

        private string GetCacheKey()
        {
            // For example, accounts A1 and A2 give "A1-A2-customer-info/tariffdetails".
            return string.Join("-",_accountsService.Accounts) + "-customer-info/tariffdetails";
        }

        /// <summary>
        /// Mapping errors are caught here and handled like query errors.
        /// </summary>
        private void TariffDetails_OnNext(ICollection<TaiffDetailSetup> tariffDetails)
        {
            try
            {
                UpdateTariffDetails(tariffDetails);

            }
            catch (Exception e)
            {
                TariffDetails_OnError(e);
            }
        }

        private void UpdateTariffDetails(ICollection<TaiffDetailSetup> tariffDetails)
        {
            // A null account number is keyed as an empty string, an end date with the literal text
            // "null" becomes empty, and a missing service type becomes Unknown. ToList finishes
            // the mapping before anything is scheduled.
            var results = tariffDetails.Select(t => new TariffDetailsViewModel
            {
                CacheKey = GuidUtility.GetDeterministicGuid(t.AccountNo ?? ""),
                AccountNo = t.AccountNo,
                TariffName = t.TariffName,
                TariffEndDate = t.TariffEndDate == "null" ? string.Empty : t.TariffEndDate, PaymentMethod = t.PaymentMethod,
                BillingMethod = t.BillingMethod,
                CanRenewTariff = t.CanRenewTariff,
                Service = t.ServiceType ?? ServiceType.Unknown   
            }).ToList();

            _schedulerProvider.MainThread.Schedule(() =>
            {
                CacheExtensions.UpdateCache(TariffDetails, results, KeySelector);

                IsTariffInError = false;

                // The notification is raised only after the cache holds the new entries.
                _tariffDetailsDataNotifications.OnNext(new TariffDetailsDataAvailable());
            });
        }

        /// <summary>
        /// The cache clear and the error flag are queued on the main thread. The handler and the
        /// error notification run immediately on the calling thread, so subscribers can hear of the
        /// error before the cache is emptied.
        /// </summary>
        private void TariffDetails_OnError(Exception e)
        {
            _errorReporter.TrackError(e);

            Clear();

            _schedulerProvider.MainThread.Schedule(() =>
            {
                IsTariffInError = true;
            });

            _apiErrorHandler.HandleException(e);

            _tariffDetailsDataErrorNotifications.OnNext(new TariffDetailsDataError());
        }
    }
}
