/*
 * Loads smart usage for a set of account numbers, from the first day of the month a year back up
 * to now, and keeps it as one row per calendar month in a keyed cache. Load and Refresh both run
 * the energy-usage query on the thread pool, and only while that query is not busy. Each answer
 * goes through Usage_OnNext, which builds the monthly rows and then, on the main thread, updates
 * Usage, sets SmartUsageHasReceivedRecentData and raises UsageDataNotifications. Failures go
 * through Usage_OnError instead. CancelInFlightQueries cuts off a running Load or Refresh, and a
 * user or site data reset cancels, clears and lowers the recent-data flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
using RenraZo.Mobile.TalveTro.Pages.Usage;
using RenraZo.Mobile.TalveTro.Services.Queries;
using RenraZo.Mobile.TalveTro.Services.Shared;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    /// <summary>
    /// The selected site's smart usage for the last twelve months and this one, one row per month
    /// over both fuels, in the pattern of TariffDetailsCache.
    /// </summary>
    public class UsageCache : ReactiveObject, IUsageCache
    {
        /// <summary>
        /// Rows are keyed by CacheKey, which Usage_OnNext derives from the month's yyyy-MM text, so
        /// one key stands for one calendar month across answers.
        /// </summary>
        private static readonly Func<MonthlyUsageViewModel, Guid> KeySelector = usage => usage.CacheKey;

        private readonly IErrorReporter _errorReporter;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IEnergyUsageQuery _energyUsageQuery;
        private readonly IApiErrorHandler _apiErrorHandler;
        private readonly Subject<UsageDataAvailable> _usageDataNotifications = new Subject<UsageDataAvailable>();
        private readonly Subject<UsageDataError> _usageDataErrorNotifications = new Subject<UsageDataError>();

        public IObservable<UsageDataAvailable> UsageDataNotifications => _usageDataNotifications;
        public IObservable<UsageDataError> UsageDataErrorNotifications => _usageDataErrorNotifications;

        public SourceCache<MonthlyUsageViewModel, Guid> Usage { get; } = new SourceCache<MonthlyUsageViewModel, Guid>(KeySelector);

        [ObservableAsProperty]
        public bool IsBusy { get; }

        [Reactive]
        public bool SmartUsageHasReceivedRecentData { get; set; }

        public ReactiveCommand<string[], ICollection<AccountMeters>> Load { get; }
        public ReactiveCommand<string[], ICollection<AccountMeters>> Refresh { get; }
        public ReactiveCommand<Unit, Unit> CancelInFlightQueries { get; }

        public UsageCache(IErrorReporter errorReporter, ISchedulerProvider schedulerProvider, IEnergyUsageQuery energyUsageQuery,
            ICacheController cacheController, IApiErrorHandler apiErrorHandler)
        {
            _errorReporter = errorReporter;
            _schedulerProvider = schedulerProvider;
            _energyUsageQuery = energyUsageQuery;
            _apiErrorHandler = apiErrorHandler;

            // IsBusy mirrors the query's own busy flag, raised on the main thread and starting as
            // false.
            this.WhenAny(x => x._energyUsageQuery.IsBusy, x => x.Value)
                .ObserveOn(_schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.IsBusy, false, _schedulerProvider.MainThread);

            // Both commands are disabled while the query is busy, so this cache never starts a
            // Load and a Refresh at once.
            var canLoad = this.WhenAnyValue(x => x.IsBusy).Select(x => !x);

            // The lambda reads CancelInFlightQueries only when the command runs, by which time the
            // constructor has set it. TakeUntil ends the query's sequence as soon as that command
            // executes, so a cancelled answer never reaches Usage_OnNext.
            Load = ReactiveCommand.CreateFromObservable<string[], ICollection<AccountMeters>>(accounts =>
                _energyUsageQuery.GetEnergyUsage(accounts, false, Granularity.Month, From, DateTime.Now).TakeUntil(CancelInFlightQueries), canLoad, _schedulerProvider.ThreadPool);
            // Errors from the query are handled here; without a ThrownExceptions subscriber
            // ReactiveUI would pass them to its default exception handler.
            Load.ThrownExceptions.Subscribe(Usage_OnError);
            Load.Subscribe(Usage_OnNext);

            // Same as Load except it calls RefreshEnergyUsage, with the same range, cancellation
            // and handlers.
            Refresh = ReactiveCommand.CreateFromObservable<string[], ICollection<AccountMeters>>(accounts =>
                _energyUsageQuery.RefreshEnergyUsage(accounts, false, Granularity.Month, From, DateTime.Now).TakeUntil(CancelInFlightQueries), canLoad, _schedulerProvider.ThreadPool);
            Refresh.ThrownExceptions.Subscribe(Usage_OnError);
            Refresh.Subscribe(Usage_OnNext);

            // The command does nothing itself: its execution is the signal the TakeUntil calls
            // wait for. It can run only while Load or Refresh is executing.
            CancelInFlightQueries = ReactiveCommand.Create(() => { },
                this.WhenAnyObservable(x => x.Load.IsExecuting, x => x.Refresh.IsExecuting, (x, y) => x || y));

            // Usage belongs to the selected site's accounts, so a site reset empties it as well as
            // a user reset.
            cacheController.ResetUserDataNotifications.ObserveOn(_schedulerProvider.MainThread).Subscribe(_ => Reset());
            cacheController.ResetSiteDataNotifications.ObserveOn(_schedulerProvider.MainThread).Subscribe(_ => Reset());
        }

        /// <summary>
        /// The first day of the current month moved back twelve months, so together with the
        /// current month the query spans thirteen calendar months.
        /// </summary>
        private static DateTime From => new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-12);

        private void Reset()
        {
            // InvokeCommand only executes when the command can execute, so when nothing is in
            // flight this step does nothing.
            Observable.Return(Unit.Default).InvokeCommand(CancelInFlightQueries);
            Clear();
            SmartUsageHasReceivedRecentData = false;
        }

        public void Clear()
        {
            // The clear is queued on the main thread like every other change to Usage, so it may
            // run after this method returns.
            _schedulerProvider.MainThread.Schedule(() => Usage.Clear());
        }

        /// <summary>
        /// Each account's use, one entry per period that <paramref name="periodOf"/> gives for a
        /// reading date, with the fuels' totals of that period.
        /// </summary>
        public static IEnumerable<(DateTimeOffset Period, EnergyConsumptionViewModel Consumption, ObservableCollection<EnergyUsageViewModel> Usage)> ToPeriods(
            IEnumerable<AccountMeters> accounts, Func<DateTimeOffset, DateTimeOffset> periodOf)
        {
            // Readings are flattened across accounts, and each date is mapped through periodOf so
            // that readings in the same period share a key. A null Usage list counts as empty. A
            // missing ServiceType becomes Unknown; such a reading stays in the period's Usage
            // collection but falls into neither fuel's total. For example, electricity readings of
            // 10 and 5 and a gas reading of 20 in one month give TotalElectricityUsage 15 and
            // TotalGasUsage 20. The result is lazy and is recomputed on each enumeration.
            return accounts
                .SelectMany(a => (a.Usage ?? new List<EnergyUsage>()).Select(u => new EnergyUsageViewModel
                {
                    AccountNo = a.AccountNo,
                    ServiceType = a.ServiceType ?? ServiceType.Unknown,
                    ReadingFrequency = a.ReadingFrequency ?? AccountMaximumReadingFrequency.Monthly,
                    ReadingDate = periodOf(u.ReadingDate),
                    Consumption = u.Consumption,
                    Cost = u.Cost,
                    UnitRate = u.UnitRate
                }))
                .GroupBy(u => u.ReadingDate)
                .Select(period => (period.Key, new EnergyConsumptionViewModel
                {
                    TotalElectricityUsage = period.Where(u => u.ServiceType == ServiceType.Electricity).Sum(u => u.Consumption),
                    TotalGasUsage = period.Where(u => u.ServiceType == ServiceType.Gas).Sum(u => u.Consumption),
                    ElectricitySpend = period.Where(u => u.ServiceType == ServiceType.Electricity).Sum(u => u.Cost),
                    GasSpend = period.Where(u => u.ServiceType == ServiceType.Gas).Sum(u => u.Cost)
                }, new ObservableCollection<EnergyUsageViewModel>(period)));
        }

        private void Usage_OnNext(ICollection<AccountMeters> accounts)
        {
            // This runs on the thread pool; an exception while building rows takes the same error
            // path as a failed query.
            try
            {
                // Each reading date is cut to midnight on the first of its month, keeping its
                // offset, so every reading of a month groups together.
                var months = ToPeriods(accounts, date => new DateTimeOffset(date.Year, date.Month, 1, 0, 0, 0, date.Offset))
                    .Select(p => new MonthlyUsageViewModel
                    {
                        CacheKey = GuidUtility.GetDeterministicGuid(p.Period.ToString("yyyy-MM")),
                        Year = p.Period.Year,
                        Month = p.Period.Month,
                        Consumption = p.Consumption,
                        Usage = p.Usage
                    }).ToList();
                // The start of the previous month in local time. Any month from then on with
                // TotalUsage above zero counts as recent; usage only two months back leaves the
                // flag false.
                var lastMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
                var hasRecentData = months.Any(m => new DateTime(m.Year, m.Month, 1) >= lastMonth && m.Consumption.TotalUsage > 0);

                // The cache update, the flag and the notification run together on the main thread
                // in this order, so a subscriber to UsageDataNotifications already sees the new
                // rows and flag.
                _schedulerProvider.MainThread.Schedule(() =>
                {
                    CacheExtensions.UpdateCache(Usage, months, KeySelector);
                    SmartUsageHasReceivedRecentData = hasRecentData;
                    _usageDataNotifications.OnNext(new UsageDataAvailable());
                });
            }
            catch (Exception e)
            {
                Usage_OnError(e);
            }
        }

        /// <summary>
        /// This runs on whichever thread raised the error; unlike Usage_OnNext it does not switch
        /// to the main thread. Subscribers learn from Handled whether the API error handler dealt
        /// with the failure.
        /// </summary>
        private void Usage_OnError(Exception e)
        {
            _errorReporter.TrackError(e);
            var handled = _apiErrorHandler.HandleException(e);
            _usageDataErrorNotifications.OnNext(new UsageDataError { Handled = handled });
        }
    }
}
