/*
 * Holds the selected site's alerts as view models in a keyed SourceCache that the screens observe.
 * Load and Refresh call the alerts query for the current accounts on the thread pool, are disabled
 * while the query reports busy, and stop when CancelInFlightQueries fires. Results are mapped on
 * the thread that delivers them and written to the cache on the main thread, followed by an
 * AlertDataAvailable notice. Any failure clears the cache, sets IsAlertInError and sends
 * AlertDataError. Logout and site-change notices from the cache controller cancel the running
 * query and empty the cache.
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
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Mobile.TalveTro.Services.Queries;
using RenraZo.Mobile.TalveTro.Services.Shared;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    /// <summary>
    /// The selected site's alerts, in the pattern of TariffDetailsCache: one row per alert, keyed
    /// by its type, accounts and text, emptied on logout and on a site change.
    /// </summary>
    public class AlertsCache : ReactiveObject, IAlertsCache
    {
        /// <summary>
        /// Shared by the SourceCache and UpdateCache so both agree on each row's key.
        /// </summary>
        private static readonly Func<AlertViewModel, Guid> KeySelector = alert => alert.CacheKey;

        private readonly IErrorReporter _errorReporter;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IAlertsQuery _alertsQuery;
        private readonly IAccountsService _accountsService;
        private readonly IApiErrorHandler _apiErrorHandler;
        private readonly Subject<AlertDataAvailable> _alertDataNotifications = new Subject<AlertDataAvailable>();
        private readonly Subject<AlertDataError> _alertDataErrorNotifications = new Subject<AlertDataError>();

        public IObservable<AlertDataAvailable> AlertDataNotifications => _alertDataNotifications;
        public IObservable<AlertDataError> AlertDataErrorNotifications => _alertDataErrorNotifications;

        public SourceCache<AlertViewModel, Guid> Alerts { get; } = new SourceCache<AlertViewModel, Guid>(KeySelector);

        [ObservableAsProperty]
        public bool IsBusy { get; }

        [Reactive]
        public bool IsAlertInError { get; set; }

        public ReactiveCommand<Unit, ICollection<Alert>> Load { get; }
        public ReactiveCommand<Unit, ICollection<Alert>> Refresh { get; }
        public ReactiveCommand<Unit, Unit> CancelInFlightQueries { get; }

        public AlertsCache(IErrorReporter errorReporter, ISchedulerProvider schedulerProvider, IAlertsQuery alertsQuery, IAccountsService accountsService,
            ICacheController cacheController, IApiErrorHandler apiErrorHandler)
        {
            _errorReporter = errorReporter;
            _schedulerProvider = schedulerProvider;
            _alertsQuery = alertsQuery;
            _accountsService = accountsService;
            _apiErrorHandler = apiErrorHandler;

            // Busy follows the query's flag, not the commands, and is marshalled to the main
            // thread.
            this.WhenAny(x => x._alertsQuery.IsBusy, x => x.Value)
                .ObserveOn(_schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.IsBusy, false, _schedulerProvider.MainThread);

            // Load and Refresh can run only while the query is idle.
            var canLoad = this.WhenAnyValue(x => x.IsBusy).Select(x => !x);

            // TakeUntil ends the query's stream when CancelInFlightQueries executes, so results
            // that arrive after a reset are dropped.
            Load = ReactiveCommand.CreateFromObservable(() =>
                _alertsQuery.GetAlerts(_accountsService.Accounts, GetCacheKey()).TakeUntil(CancelInFlightQueries), canLoad, _schedulerProvider.ThreadPool);
            Load.ThrownExceptions.Subscribe(Alerts_OnError);
            Load.Subscribe(Alerts_OnNext);

            Refresh = ReactiveCommand.CreateFromObservable(() =>
                _alertsQuery.RefreshAlerts(_accountsService.Accounts, GetCacheKey()).TakeUntil(CancelInFlightQueries), canLoad, _schedulerProvider.ThreadPool);
            Refresh.ThrownExceptions.Subscribe(Alerts_OnError);
            Refresh.Subscribe(Alerts_OnNext);

            // Executable only while Load or Refresh runs; invoked at any other time it does
            // nothing.
            CancelInFlightQueries = ReactiveCommand.Create(() => { },
                this.WhenAnyObservable(x => x.Load.IsExecuting, x => x.Refresh.IsExecuting, (x, y) => x || y));

            cacheController.ResetUserDataNotifications.ObserveOn(_schedulerProvider.MainThread).Subscribe(_ => Reset());
            cacheController.ResetSiteDataNotifications.ObserveOn(_schedulerProvider.MainThread).Subscribe(_ => Reset());
        }

        /// <summary>
        /// A query still running for the previous user or site is cancelled before the clear, so
        /// it cannot refill the cache.
        /// </summary>
        private void Reset()
        {
            Observable.Return(Unit.Default).InvokeCommand(CancelInFlightQueries);
            Clear();
            IsAlertInError = false;
        }

        public void Clear()
        {
            // Scheduled on the main thread, like every write to Alerts in this class.
            _schedulerProvider.MainThread.Schedule(() => Alerts.Clear());
        }

        private string GetCacheKey()
        {
            // Accounts "A1" and "A2" give "A1-A2-customer-info/alerts"; with no accounts the key
            // is "-customer-info/alerts".
            return string.Join("-", _accountsService.Accounts) + "-customer-info/alerts";
        }

        private void Alerts_OnNext(ICollection<Alert> alerts)
        {
            try
            {
                // Type "T", accounts "1" and "2" and message "m" hash "T-1-2-m"; null accounts
                // give "T--m". Alerts equal in all three share one key and so one row.
                var results = alerts.Select(a => new AlertViewModel
                {
                    CacheKey = GuidUtility.GetDeterministicGuid($"{a.AlertType}-{string.Join("-", a.Accounts ?? new List<string>())}-{a.Message}"),
                    Message = a.Message,
                    CallToActionEnabled = a.CallToActionEnabled,
                    AlertType = a.AlertType,
                    Accounts = a.Accounts?.ToList(),
                    AlertIcon = a.AlertIcon
                }).ToList();

                // The mapping above runs off the main thread; only the cache write, the flag and
                // the notice move to it, in that order.
                _schedulerProvider.MainThread.Schedule(() =>
                {
                    CacheExtensions.UpdateCache(Alerts, results, KeySelector);
                    IsAlertInError = false;
                    _alertDataNotifications.OnNext(new AlertDataAvailable());
                });
            }
            catch (Exception e)
            {
                // A mapping failure takes the same path as a failed query.
                Alerts_OnError(e);
            }
        }

        private void Alerts_OnError(Exception e)
        {
            // The error is tracked and the cache cleared before the handler decides whether it
            // dealt with the error; its answer travels in the notice.
            _errorReporter.TrackError(e);
            Clear();
            var handled = _apiErrorHandler.HandleException(e);
            _schedulerProvider.MainThread.Schedule(() => IsAlertInError = true);
            _alertDataErrorNotifications.OnNext(new AlertDataError { Handled = handled });
        }
    }
}
