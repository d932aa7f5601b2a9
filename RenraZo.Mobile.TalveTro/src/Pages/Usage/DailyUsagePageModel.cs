/*
 * Loads daily usage for the month chosen on the shared UsagePageModel, for the smart accounts
 * only, and lists it newest day first. DoLoad and DoRefresh both go through Fetch; they differ
 * only in whether the query is asked to refresh. A failure is passed to the API error handler and
 * thrown again, and the list from before is kept. Tapping a day that can be drilled into stores it
 * on UsagePageModel and opens a cleared half-hourly page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Mobile.TalveTro.Services.FeatureToggles;
using RenraZo.Mobile.TalveTro.Services.Queries;
using RenraZo.Mobile.TalveTro.Services.ServiceStatus;
using RenraZo.Mobile.TalveTro.Services.Shared;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    /// <summary>
    /// The days of the month chosen on the usage tab (UsagePageModel.SelectedMonthUsage), newest
    /// first; a day read half-hourly opens its half hours.
    /// </summary>
    public class DailyUsagePageModel : BaseUsagePageModel, IViewModel, INavigationAware
    {
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IEnergyUsageQuery _energyUsageQuery;
        private readonly IAccountsService _accountsService;
        private readonly IApiErrorHandler _apiErrorHandler;
        private readonly IView _navigationService;
        private readonly IServiceLocator _serviceLocator;

        public string Id => ViewModelLocator.DailyUsagePageKey;

        public ObservableCollectionExtended<DailyUsageViewModel> DailyUsage { get; } = new ObservableCollectionExtended<DailyUsageViewModel>();

        /// <summary>
        /// Set by the list and cleared again as soon as a tap is handled, so tapping the same day a
        /// second time still changes the value.
        /// </summary>
        [Reactive] public DailyUsageViewModel SelectedItem { get; set; }
        [Reactive] public bool IsUsageDrillPossible { get; set; }
        [Reactive] public bool IsDualFuel { get; set; }
        [Reactive] public bool IsLoaded { get; set; }
        [ObservableAsProperty] public bool IsBusy { get; }
        [ObservableAsProperty] public bool ShowEmptyDailyUsage { get; }

        public ReactiveCommand<Unit, Unit> UsageItemTapCommand { get; }

        public DailyUsagePageModel(IErrorReporter errorReporter, IAnalyticsTracker analyticsTracker, ISchedulerProvider schedulerProvider,
            IEnergyUsageQuery energyUsageQuery, IAccountsService accountsService, IApiErrorHandler apiErrorHandler, IView navigationService,
            IServiceStatusController serviceStatusController, IServiceLocator serviceLocator = null, IFeatureToggles featureToggles = null)
            : base(analyticsTracker, errorReporter, schedulerProvider, serviceStatusController, featureToggles)
        {
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _energyUsageQuery = energyUsageQuery;
            _accountsService = accountsService;
            _apiErrorHandler = apiErrorHandler;
            _navigationService = navigationService;
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;

            this.WhenAnyValue(x => x._energyUsageQuery.IsBusy)
                .ToPropertyEx(this, x => x.IsBusy, false, _schedulerProvider.MainThread);
            // The empty message shows only after a fetch finished with no days, not while nothing
            // has loaded.
            this.WhenAnyValue(x => x.IsLoaded, x => x.DailyUsage.Count, (loaded, count) => loaded && count == 0)
                .ToPropertyEx(this, x => x.ShowEmptyDailyUsage, false, _schedulerProvider.MainThread);

            UsageItemTapCommand = ReactiveCommand.CreateFromTask(OnUsageItemTapped, outputScheduler: _schedulerProvider.MainThread);
            UsageItemTapCommand.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        /// <summary>
        /// Read again from the shared UsagePageModel on each use; null means no month has been
        /// chosen.
        /// </summary>
        private MonthlyUsageViewModel Month => _serviceLocator.GetInstance<UsagePageModel>().SelectedMonthUsage;

        public void Clear()
        {
            DailyUsage.Clear();
            SelectedItem = null;
            IsLoaded = false;
            IsUsageDrillPossible = false;
        }

        public Task OnViewAppearing()
        {
            _analyticsTracker.TrackEvent("DailyUsage_ViewPage");
            // Logs the view and invokes the base class's Load each time the page appears.
            Observable.Return(Unit.Default).InvokeCommand(Load);
            return Task.CompletedTask;
        }

        public Task OnViewDisappearing() => Task.CompletedTask;

        protected override Task DoLoad() => Fetch(false);

        protected override Task DoRefresh() => Fetch(true);

        private async Task Fetch(bool refresh)
        {
            var month = Month;
            // With no month chosen nothing is fetched, and IsLoaded keeps its value.
            if (month == null)
                return;

            // The range starts at midnight on day 1 of the month. It ends on day 1 of the next
            // month, or now if that lies ahead. For month 12, AddMonths(1) moves on to month 1 of
            // the next year.
            var from = new DateTime(month.Year, month.Month, 1);
            var to = from.AddMonths(1) < DateTime.Now ? from.AddMonths(1) : DateTime.Now;
            var accounts = _accountsService.SmartAccounts;
            try
            {
                var usage = await (refresh
                    ? _energyUsageQuery.RefreshEnergyUsage(accounts, false, Granularity.Day, from, to)
                    : _energyUsageQuery.GetEnergyUsage(accounts, false, Granularity.Day, from, to));
                // Usage is grouped by each reading's date at midnight in its own offset. The cache
                // key is a deterministic GUID of the "yyyy-MM-dd" text, so a given day keeps the
                // same key across loads.
                var days = UsageCache.ToPeriods(usage, date => new DateTimeOffset(date.Date, date.Offset))
                    .OrderByDescending(p => p.Period)
                    .Select(p => new DailyUsageViewModel
                    {
                        CacheKey = GuidUtility.GetDeterministicGuid(p.Period.ToString("yyyy-MM-dd")),
                        ReadingDate = p.Period,
                        Consumption = p.Consumption,
                        Usage = p.Usage
                    })
                    .ToList();

                using (DailyUsage.SuspendNotifications())
                {
                    DailyUsage.Clear();
                    DailyUsage.AddRange(days);
                }
                // Example: usage for gas and electricity gives two service types, and 2 > 1 makes
                // the page dual fuel.
                IsDualFuel = usage.Select(a => a.ServiceType).Distinct().Count() > 1;
                IsUsageDrillPossible = days.Any(d => d.IsDrillPossible);
                IsLoaded = true;
            }
            catch (Exception e)
            {
                // Thrown again after the handler runs, so the caller sees the failure. IsLoaded
                // and the list stay as they were.
                _apiErrorHandler.HandleException(e);
                throw;
            }
        }

        private async Task OnUsageItemTapped()
        {
            var day = SelectedItem;
            SelectedItem = null;
            // A null day or one with no half-hourly data ends here, with only the selection
            // cleared.
            if (day?.IsDrillPossible != true)
                return;

            _analyticsTracker.TrackEvent("Usage_Day_Selected");
            // The day is stored before navigating so the half-hourly page can read it. Clear
            // removes any half hours still held from an earlier day.
            _serviceLocator.GetInstance<UsagePageModel>().SelectedDailyUsage = day;
            var halfHourlyUsagePageModel = _serviceLocator.GetInstance<HalfHourlyUsagePageModel>();
            halfHourlyUsagePageModel.Clear();
            await _navigationService.PushPage(halfHourlyUsagePageModel);
        }
    }
}
