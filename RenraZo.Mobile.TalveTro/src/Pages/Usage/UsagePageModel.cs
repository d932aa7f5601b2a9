/*
 * Presents smart-meter energy usage as year groups of monthly items and drives the page state
 * flags, navigation to daily usage and smart-notification start-up. The usage cache is the data
 * source: its items are sorted, grouped by year and bound into EnergyUsage, while its data, error
 * and busy notifications set the flags from which ShowChart, ShowEmptyUsage, ShowUsageError and
 * ShowRateTheApp are derived. DoLoad and DoRefresh feed the smart accounts into the cache's
 * commands on the main thread. The page calls OnViewAppearing and OnViewDisappearing in pairs:
 * collection change notifications are suspended on disappearing and resumed shortly after
 * appearing.
 */
using System;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using CommonServiceLocator;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Pages.SiteSelection;
using RenraZo.Mobile.TalveTro.Services;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Mobile.TalveTro.Services.FeatureToggles;
using RenraZo.Mobile.TalveTro.Services.PushNotifications;
using RenraZo.Mobile.TalveTro.Services.ServiceStatus;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Forms;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;

using ReactiveCommand = ReactiveUI.ReactiveCommand;
using Unit = System.Reactive.Unit;
using static DynamicData.ObservableCacheEx;
using Autofac;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    public class UsagePageModel : BaseUsagePageModel, INavigationAware, IUsagePageLoader
    {
        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IAccountsService _accountsService;
        private readonly IView _navigationService;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IUsageCache _usageCache;
        private readonly ISnackbar _snackbar;
        private readonly IServiceStatusController _serviceStatusController;
        private readonly IServiceLocator _serviceLocator;
        private readonly IFeatureToggles _featureToggles;
        private readonly ISmartNotificationService _smartNotificationService;
        /// <summary>
        /// Set while a month selection is navigating, so a second selection arriving during that
        /// navigation is ignored.
        /// </summary>
        private bool _hasNavDaily;

        /// <summary>
        /// Allows one start-or-cancel decision on smart notifications; set by
        /// CheckSmartNotificationAppearing and cleared by that decision or by disappearing.
        /// </summary>
        private bool _canLoadSmartNotification;
        /// <summary>
        /// Held from DisconnectCollections until ObserveCollections disposes it, which resumes
        /// EnergyUsage change notifications.
        /// </summary>
        private IDisposable _energyUsageUpdatesSuspension;
        private IDisposable _suspendNotificationsTimer;

        [ObservableAsProperty] public bool IsBusy { get; }
        
        /// <summary>
        /// The grouping pipeline in the constructor binds to the instance held here at construction
        /// time.
        /// </summary>
        private DynamicData.Binding.ObservableCollectionExtended<UsageGroupViewModel<int, MonthlyUsageViewModel>> _energyUsage = new DynamicData.Binding.ObservableCollectionExtended<UsageGroupViewModel<int, MonthlyUsageViewModel>>();

        public ObservableCollectionExtended<UsageGroupViewModel<int, MonthlyUsageViewModel>> EnergyUsage
        {
            get { return _energyUsage; }
            set { this.RaiseAndSetIfChanged(ref _energyUsage, value); }
        }

        [Reactive] public bool IsDualFuel { get; set; }
        [Reactive] public bool IsUsageDrillPossible { get; set; }
        [Reactive] public bool IsInError { get; set; }
        public Action OnViewFullscreen { get; set; }
        public ReactiveCommand<Unit, Unit> ViewFullscreen { get; }
        public ReactiveCommand<object, Unit> UsageItemTapCommand { get; }
        public ReactiveCommand<object, Unit> UsageItemSelectedCommand { get; }
        public MonthlyUsageViewModel SelectedMonthUsage { get; set; }
        public DailyUsageViewModel SelectedDailyUsage { get; set; }

        [Reactive] public bool IsUsageDataAvailable { get; set; }
        [Reactive] public RateTheAppViewModel RateTheAppViewModel { get; set; }
        public UsageChartPageModel UsageChartPageModel { get; set; }

        [ObservableAsProperty] public bool ShowEmptyUsage { get; }
        [ObservableAsProperty] public bool ShowUsageError { get; }
        [ObservableAsProperty] public bool ShowChart { get; }
        [ObservableAsProperty] public bool ShowRateTheApp { get; }

        public UsagePageModel(
            IErrorReporter errorReporter,
            IAnalyticsTracker analyticsTracker,
            ISchedulerProvider schedulerProvider,
            IUsageCache usageCache,
            ISnackbar snackbar,
            IView navigationService,
            IAccountsService accountsService,
            ICacheController cacheController,
            RateTheAppViewModel rateTheAppViewModel,
            UsageChartPageModel usageChartPageModel,
            IServiceStatusController serviceStatusController,
            ISmartNotificationService smartNotificationService,
            IServiceLocator serviceLocator = null,
            IFeatureToggles featureToggles = null
            ) : base(analyticsTracker, errorReporter, schedulerProvider, serviceStatusController, featureToggles)
        {
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _usageCache = usageCache;
            _snackbar = snackbar;
            _navigationService = navigationService;
            _accountsService = accountsService;
            RateTheAppViewModel = rateTheAppViewModel;
            UsageChartPageModel = usageChartPageModel;
            _serviceStatusController = serviceStatusController;
            _smartNotificationService = smartNotificationService;
            // When no locator is injected, the process-wide ServiceLocator.Current is used to
            // resolve DailyUsagePageModel.
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;
            _featureToggles = featureToggles;

            // Results are delivered on the main thread, and failures go to the error reporter
            // through ThrownExceptions.
            UsageItemTapCommand = ReactiveCommand.CreateFromTask<object>(OnUsageItemTapped, outputScheduler: _schedulerProvider.MainThread);
            UsageItemTapCommand.ThrownExceptions.Subscribe(errorReporter.TrackError);

            UsageItemSelectedCommand = ReactiveCommand.CreateFromTask<object>(OnUsageItemSelected, outputScheduler: _schedulerProvider.MainThread);
            UsageItemSelectedCommand.ThrownExceptions.Subscribe(errorReporter.TrackError);

            // Mirrors the cache's busy state on the main thread; ShowUsageError reads it so an
            // error is not shown while a load is running.
            this.WhenAnyValue(x => x._usageCache.IsBusy)
                .ObserveOn(schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.IsBusy, scheduler: schedulerProvider.MainThread);

            // Newest year first, then newest month within a year.
            var sortByMonthDescending = SortExpressionComparer<MonthlyUsageViewModel>.Descending(r => r.Year)
                .ThenByDescending(r => r.Month);

            // GROUP USAGE
            _usageCache.Usage.Connect()
                .Sort(sortByMonthDescending)
                .GroupWithImmutableState(r => r.Year)
                .Transform(grouping => new UsageGroupViewModel<int, MonthlyUsageViewModel>(grouping.Key, grouping.Items.OrderByDescending(r => r.Month)))
                .ObserveOn(schedulerProvider.MainThread)
                .Bind(_energyUsage)
                .DisposeMany()
                .Subscribe();

            // Logging out and switching site both only reset the flags; EnergyUsage keeps
            // following whatever the cache holds.
            cacheController.ResetUserDataNotifications.ObserveOn(_schedulerProvider.MainThread).Subscribe(CacheEvents_OnLogout);

            cacheController.ResetSiteDataNotifications.ObserveOn(_schedulerProvider.MainThread).Subscribe(CacheEvents_OnSwitchSite);

            _usageCache.UsageDataErrorNotifications.ObserveOn(_schedulerProvider.MainThread).Subscribe(OnUsageDataError);

            _usageCache.UsageDataNotifications.ObserveOn(_schedulerProvider.MainThread).Subscribe(OnUsageDataAvailable);

            // The rate-the-app prompt appears only alongside the chart.
            this.WhenAnyValue(
                x => x.ShowChart,
                y => y.RateTheAppViewModel.IsIntermittentVisible, (x, y) => x && y)
                .ToPropertyEx(this, x => x.ShowRateTheApp, scheduler: _schedulerProvider.MainThread);

            // Data has arrived but no months exist: shows the empty state instead of the chart.
            this.WhenAny(x => x.IsUsageDataAvailable, y => y.EnergyUsage.Count, (x, y) => x.Value && y.Value <= 0)
                .ToPropertyEx(this, x => x.ShowEmptyUsage, scheduler: _schedulerProvider.MainThread);

            // An error with nothing to show and no load running; an error that arrives while old
            // months remain does not replace the chart.
            this.WhenAny(x => x.IsInError, y => y.EnergyUsage.Count, z => z.IsBusy, (x, y, z) => x.Value && y.Value <= 0 && !z.Value)
                .ToPropertyEx(this, x => x.ShowUsageError, scheduler: _schedulerProvider.MainThread);

            this.WhenAny(x => x.IsUsageDataAvailable, y => y.EnergyUsage.Count, (x, y) => x.Value && y.Value > 0)
                .ToPropertyEx(this, x => x.ShowChart, scheduler: _schedulerProvider.MainThread);

            ViewFullscreen = ReactiveCommand.CreateFromTask(OnViewFullscreenPlatform, null, null);
            ViewFullscreen.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        private void CacheEvents_OnLogout(ResetUserData resetUserData)
        {
            Clear();
        }

        private void CacheEvents_OnSwitchSite(ResetSiteData resetSiteData)
        {
            Clear();
        }

        /// <summary>
        /// Resets only the availability, error and drill flags, which hides the chart, empty and
        /// error states until the next data notification.
        /// </summary>
        public void Clear()
        {
            IsUsageDataAvailable = false;
            IsInError = false;
            IsUsageDrillPossible = false;
        }

        protected override Task DoRefresh()
        {
            // The work is scheduled on the main thread and the returned task is already complete,
            // so callers do not wait for the refresh to be issued. Any exception inside the
            // scheduled action, including one from missing site accounts, is reported rather than
            // thrown.
            _schedulerProvider.MainThread.Schedule(() =>
            {
                try
                {
                    var smartAccounts = _accountsService?.SelectedSite?.Accounts?.Where(a => a.Smart == SmartStatus.Smart).ToArray();
                    var isPowerAccount = smartAccounts.Any(a => a.Service == ServiceType.Electricity);
                    var isGasAccount = smartAccounts.Any(a => a.Service == ServiceType.Gas);
                    // Dual fuel needs at least one smart electricity and at least one smart gas
                    // account on the selected site.
                    IsDualFuel = isPowerAccount && isGasAccount;

                    // The RefreshView starts a refresh whenever IsBusy turns true; one that the cache
                    // refuses leaves the outcome of the load in flight shown.
                    if (((ICommand)_usageCache.Refresh).CanExecute(null))
                        IsInError = false;
                    Observable.Return(_accountsService.SmartAccounts).InvokeCommand(_usageCache.Refresh);
                }
                catch (Exception ex)
                {
                    _errorReporter.TrackError(ex);
                }
            });
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// Each data notification recomputes whether drilling is possible and may settle smart
        /// notifications once per appearance.
        /// </summary>
        private void OnUsageDataAvailable(UsageDataAvailable usageDataAvailable)
        {
            IsUsageDataAvailable = true;
            DetermineIfDrillPossible();
            CheckSmartNotification();
        }

        /// <summary>
        /// Both branches clear _canLoadSmartNotification, so at most one start or cancel happens
        /// until it is set again. Example: data available, recent data true, but no months, so the
        /// second branch cancels.
        /// </summary>
        private void CheckSmartNotification()
        {
            if (IsUsageDataAvailable)
            {
                if (_usageCache.SmartUsageHasReceivedRecentData && _canLoadSmartNotification && EnergyUsage.Count > 0)
                {
                    _canLoadSmartNotification = false;
                    _smartNotificationService.StartUpSmartNotifications();
                }
                else if ((!_usageCache.SmartUsageHasReceivedRecentData && _canLoadSmartNotification) ||
                         (EnergyUsage.Count <= 0 && _canLoadSmartNotification))
                {
                    // Cancel smart notification alarm if there is no energy usage data or if usage data is out of date
                    _smartNotificationService.CancelSmartNotifications(false);
                    _canLoadSmartNotification = false;
                }
            }
        }

        private void DetermineIfDrillPossible()
        {
            // True if any cached month allows drilling into daily usage.
            IsUsageDrillPossible = _usageCache.Usage.Items.Any(usage => usage.IsDrillPossible);
        }

        /// <summary>
        /// Both paths set landscape first; Android pushes the chart page, while other platforms
        /// hand off to the OnViewFullscreen callback, which does nothing if unset.
        /// </summary>
        private async Task OnViewFullscreenPlatform()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                UsageChartPageModel.IsLandscape = true;
                await _navigationService.PushPage(UsageChartPageModel);
            }
            else
            {
                UsageChartPageModel.IsLandscape = true;
                OnViewFullscreen?.Invoke();
            }
        }

        public void SetEnergyType()
        {
            UsageChartPageModel.SetEnergyType();
        }

        private void ObserveCollections()
        {
            // Cancels a pending timer and disposes the suspension, which resumes notifications;
            // also safe when neither is set.
            _suspendNotificationsTimer?.Dispose();
            _energyUsageUpdatesSuspension?.Dispose();
        }

        private void DisconnectCollections()
        {
            _suspendNotificationsTimer?.Dispose();
            // Suspends change notifications while the page is hidden; the timer is disposed first
            // so a pending resume cannot undo this.
            _energyUsageUpdatesSuspension = EnergyUsage.SuspendNotifications();
        }

        public Task OnViewAppearing()
        {
            // Starts the base Load command, which reaches DoLoad.
            Observable.Return(Unit.Default).InvokeCommand(Load);

            var timeDelay = TimeSpan.FromMilliseconds(700);

            // Notifications resume 700 ms after appearing, on the main thread, for both the chart
            // model and this model. If the page disappears first, the timer is disposed and the
            // resume never runs.
            _suspendNotificationsTimer = Observable.Timer(timeDelay)
                .ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(x =>
                {
                    UsageChartPageModel?.ObserveCollections();
                    ObserveCollections();
                });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Re-arms the one-shot smart-notification decision and evaluates it immediately; if data
        /// is not yet available, it is evaluated again when data arrives.
        /// </summary>
        public void CheckSmartNotificationAppearing()
        {
            // Can re-run loading the smart notifications on appearing, needed if loading from notification page
            _canLoadSmartNotification = true;

            CheckSmartNotification();
        }

        public Task OnViewDisappearing()
        {
            UsageChartPageModel?.DisconnectCollections();
            DisconnectCollections();
            // Prevents a data notification arriving while hidden from starting or cancelling smart
            // notifications.
            _canLoadSmartNotification = false;
            return Task.CompletedTask;
        }

        private void OnUsageDataError(UsageDataError usageDataError)
        {
            // A handled error skips the snackbar, but IsInError is still set, so the error state
            // can still appear.
            if (!usageDataError.Handled)
            {
                _snackbar.ShowMessage("Error updating energy usage", 5);
            }
            IsInError = true;
        }


        protected override Task DoLoad()
        {
            _schedulerProvider.MainThread.Schedule(() =>
            {
                // With no selected site the result falls back to an empty array, leaving
                // IsDualFuel false.
                var smartAccounts = _accountsService?.SelectedSite?.Accounts.Where(a => a.Smart == SmartStatus.Smart).ToArray() ?? Array.Empty<AccountViewModel>();
                var isPowerAccount = smartAccounts.Any(a => a.Service == ServiceType.Electricity);
                var isGasAccount = smartAccounts.Any(a => a.Service == ServiceType.Gas);
                IsDualFuel = isPowerAccount && isGasAccount;

                // Unlike DoRefresh, a load always clears the error flag before invoking the
                // cache's Load command with the smart accounts.
                IsInError = false;
                Observable.Return(_accountsService.SmartAccounts).InvokeCommand(_usageCache.Load);
            });
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// Tap events carry the month in ItemTappedEventArgs.Item; any other payload gives null and
        /// no navigation happens.
        /// </summary>
        private async Task OnUsageItemTapped(object obj)
        {
            _analyticsTracker.TrackEvent("Usage_Month_Selected");
            var eventArgs = obj as ItemTappedEventArgs;
            var item = eventArgs?.Item;
            var usage = item as MonthlyUsageViewModel;
            await NavigateToDailyUsage(usage);
        }

        /// <summary>
        /// Selection passes the month itself; the guard is released only after the navigation
        /// completes.
        /// </summary>
        private async Task OnUsageItemSelected(object obj)
        {
            if (!_hasNavDaily)
            {
                _hasNavDaily = true;
                _analyticsTracker.TrackEvent("Usage_Month_Selected");
                var usage = obj as MonthlyUsageViewModel;
                await NavigateToDailyUsage(usage);
                _hasNavDaily = false;
            }
        }

        private async Task NavigateToDailyUsage(MonthlyUsageViewModel usage)
        {
            // Navigates only for months that allow drilling; null or non-drillable months do
            // nothing.
            if (usage?.IsDrillPossible == true)
            {
                SelectedMonthUsage = usage;
                // A daily usage model is resolved from the locator, cleared and pushed;
                // SelectedMonthUsage is stored just before.
                var dailyUsagePageModel = _serviceLocator.GetInstance<DailyUsagePageModel>();
                dailyUsagePageModel.Clear();
                await _navigationService.PushPage(dailyUsagePageModel);
            }
        }
    }
}
