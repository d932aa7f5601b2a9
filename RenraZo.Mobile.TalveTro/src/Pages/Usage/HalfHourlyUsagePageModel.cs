/*
 * Shows one day's usage split into half hours, for the day picked on the daily usage page. When
 * the view appears, an analytics event is tracked and the inherited Load command is invoked. The
 * base class sends loads to DoLoad and refreshes to DoRefresh, and both end in Fetch, which
 * differs only in asking the query for stored or fresh data. Fetch reads the selected day from the
 * shared UsagePageModel through the service locator, turns the result into ordered rows and
 * replaces the list in one step. IsLoaded and the row count together drive the empty-state flag.
 */
using System;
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

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    /// <summary>
    /// The half hours of the day chosen on the daily usage page (UsagePageModel.SelectedDailyUsage).
    /// </summary>
    public class HalfHourlyUsagePageModel : BaseUsagePageModel, IViewModel, INavigationAware
    {
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IEnergyUsageQuery _energyUsageQuery;
        private readonly IAccountsService _accountsService;
        private readonly IApiErrorHandler _apiErrorHandler;
        private readonly IServiceLocator _serviceLocator;

        public string Id => ViewModelLocator.HalfHourlyUsagePageKey;

        public ObservableCollectionExtended<HalfHourlyUsageViewModel> HalfHourlyUsage { get; } = new ObservableCollectionExtended<HalfHourlyUsageViewModel>();

        [Reactive] public bool IsLoaded { get; set; }
        [ObservableAsProperty] public bool IsBusy { get; }
        [ObservableAsProperty] public bool ShowEmptyHalfHourlyUsage { get; }

        public HalfHourlyUsagePageModel(IErrorReporter errorReporter, IAnalyticsTracker analyticsTracker, ISchedulerProvider schedulerProvider,
            IEnergyUsageQuery energyUsageQuery, IAccountsService accountsService, IApiErrorHandler apiErrorHandler,
            IServiceStatusController serviceStatusController, IServiceLocator serviceLocator = null, IFeatureToggles featureToggles = null)
            : base(analyticsTracker, errorReporter, schedulerProvider, serviceStatusController, featureToggles)
        {
            _analyticsTracker = analyticsTracker;
            _energyUsageQuery = energyUsageQuery;
            _accountsService = accountsService;
            _apiErrorHandler = apiErrorHandler;
            // Falls back to the global locator when none is passed in; Fetch needs it to reach
            // UsagePageModel.
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;

            // IsBusy mirrors the query's busy flag on the main thread, not the page's own
            // commands.
            this.WhenAnyValue(x => x._energyUsageQuery.IsBusy)
                .ToPropertyEx(this, x => x.IsBusy, false, schedulerProvider.MainThread);
            // True only after a fetch has finished with no rows, so no empty message shows before
            // the first load or after Clear.
            this.WhenAnyValue(x => x.IsLoaded, x => x.HalfHourlyUsage.Count, (loaded, count) => loaded && count == 0)
                .ToPropertyEx(this, x => x.ShowEmptyHalfHourlyUsage, false, schedulerProvider.MainThread);
        }

        public void Clear()
        {
            HalfHourlyUsage.Clear();
            // Resetting IsLoaded keeps ShowEmptyHalfHourlyUsage false while the list sits empty
            // between days.
            IsLoaded = false;
        }

        public Task OnViewAppearing()
        {
            _analyticsTracker.TrackEvent("HalfHourlyUsage_ViewPage");
            Observable.Return(Unit.Default).InvokeCommand(Load);
            return Task.CompletedTask;
        }

        public Task OnViewDisappearing() => Task.CompletedTask;

        protected override Task DoLoad() => Fetch(false);

        protected override Task DoRefresh() => Fetch(true);

        private async Task Fetch(bool refresh)
        {
            var day = _serviceLocator.GetInstance<UsagePageModel>().SelectedDailyUsage;
            // With no day chosen, nothing is fetched, and the list and IsLoaded stay as they were.
            if (day == null)
                return;

            // The range runs from midnight of the chosen day to the next midnight: a reading at
            // 14:30 on day D asks for D 00:00 up to D+1 00:00.
            var from = day.ReadingDate.Date;
            var accounts = _accountsService.SmartAccounts;
            try
            {
                var usage = await (refresh
                    ? _energyUsageQuery.RefreshEnergyUsage(accounts, false, Granularity.HalfHourly, from, from.AddDays(1))
                    : _energyUsageQuery.GetEnergyUsage(accounts, false, Granularity.HalfHourly, from, from.AddDays(1)));
                // Each row's key is a GUID derived from its start time to the minute, so the same
                // half hour gets the same key on every load.
                var halfHours = UsageCache.ToPeriods(usage, date => date)
                    .OrderBy(p => p.Period)
                    .Select(p => new HalfHourlyUsageViewModel
                    {
                        CacheKey = GuidUtility.GetDeterministicGuid(p.Period.ToString("yyyy-MM-dd HH:mm")),
                        ReadingDate = p.Period,
                        Consumption = p.Consumption,
                        Usage = p.Usage
                    })
                    .ToList();

                // While suspended, Clear and AddRange send a single reset notice when the block
                // ends instead of one per row, so views and the Count-based empty flag update
                // once.
                using (HalfHourlyUsage.SuspendNotifications())
                {
                    HalfHourlyUsage.Clear();
                    HalfHourlyUsage.AddRange(halfHours);
                }
                IsLoaded = true;
            }
            catch (Exception e)
            {
                _apiErrorHandler.HandleException(e);
                // Rethrown after the handler has seen it, so the failure still reaches the command
                // that ran the load.
                throw;
            }
        }
    }
}
