/*
 * Drives app startup from login to the main page. LoadSites stores a listener, starts the content
 * cache load, fetches migration statuses and hands DoLoadSites to the service status controller's
 * logon check. DoLoadSites shows a loading dialog, waits for forms setup, subscribes once to the
 * accounts service's loading notifications and runs its Load command. Each notification is handled
 * on the main thread: it closes the dialog, and the first non-errored result navigates to the main
 * page. OnDisconnect tears down the subscription, and OnServiceAvailable either reloads or hides
 * the outage, depending on whether any active sites exist.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Dashboard;
using RenraZo.Mobile.TalveTro.Pages.Main;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Mobile.TalveTro.Services.FeatureToggles;
using RenraZo.Mobile.TalveTro.Services.MigrationStatus;
using RenraZo.Mobile.TalveTro.Services.ServiceStatus;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials.Interfaces;
using ISchedulerProvider = RenraZo.Xamarin.Infrastructure.Reactive.ISchedulerProvider;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Services.Queries.UnsupportedApi;

namespace RenraZo.Mobile.TalveTro.Pages.Login
{
    public class StartupCoordinator : IStartupCoordinator, IInterrupted
    {
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IConnectivityMonitor _connectivityMonitor;
        private readonly IAppConfiguration _appConfiguration;
        private readonly IAccountsService _accountsService;
        private readonly IView _navigationService;
        private readonly IFormsInitializer _formsInitializer;
        private readonly IServiceStatusController _serviceStatusController;
        private readonly IMigrationStatusController _migrationStatusController;
        private readonly IAppContentCache _appContentCache;
        private readonly IServiceLocator _serviceLocator;
        private readonly IFeatureToggles _featureToggles;
        /// <summary>
        /// Set by LoadSites. Its IsCompleted flag limits the main-page push to once per listener,
        /// even when several loading notifications arrive.
        /// </summary>
        private ISitesLoadedListener _sitesLoadedListener = default;
        /// <summary>
        /// True from DoLoadSites until the next loading notification is handled; it tells the
        /// handler whether it must close the loading dialog.
        /// </summary>
        private bool _loadingSitesInProgress = false;
        /// <summary>
        /// Cleared by OnDisconnect, so a DoLoadSites call suspended in its await does not subscribe
        /// after a disconnect.
        /// </summary>
        private bool _shouldExecute;
        /// <summary>
        /// Null means there is no subscription. DoLoadSites subscribes only while this is null, so
        /// at most one notification subscription exists at a time.
        /// </summary>
        private IDisposable? _accountsServiceDisposable;

        public IDialogPresenter? DialogPresenter { get; set; }
        private AppMigrationStatus? MigrationStatus { get; set; }

        public StartupCoordinator(
              ISchedulerProvider schedulerProvider,
              IConnectivityMonitor connectivityMonitor,
              IAccountsService accountsService,
              IAppConfiguration appConfiguration,
              IView navigationService,
              IFormsInitializer formsInitializer,
              IServiceStatusController serviceStatusController,
              IMigrationStatusController migrationStatusController,
              IAppContentCache appContentCache,
              IServiceLocator? serviceLocator = null,
              IFeatureToggles? featureToggles = null)
        {
            _schedulerProvider = schedulerProvider;
            _connectivityMonitor = connectivityMonitor;
            _appConfiguration = appConfiguration;
            _accountsService = accountsService;
            _navigationService = navigationService;
            _formsInitializer = formsInitializer;
            _serviceStatusController = serviceStatusController;
            _migrationStatusController = migrationStatusController;
            _appContentCache = appContentCache;
            // Falls back to the global locator when none is injected.
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;
            _featureToggles = featureToggles!;
        }

        /// <summary>
        /// Hides any loading dialog and drops the notification subscription. Nulling the handle
        /// lets the next DoLoadSites subscribe again.
        /// </summary>
        public void OnDisconnect()
        {
            _shouldExecute = false;
            DialogPresenter?.HideLoading();
            _accountsServiceDisposable?.Dispose();
            _accountsServiceDisposable = null;
        }

        private void CacheEvents_OnSitesLoaded(SitesLoaded sitesLoaded)
        {
            // The handler is rescheduled onto the main thread because it touches the dialog and
            // navigation.
            Scheduler.ScheduleAsync(_schedulerProvider.MainThread, async (ctrl, ct) =>
            {
                // Dialog failures are swallowed, so the flag reset and navigation below still run.
                if (_loadingSitesInProgress)
                {
                    try
                    {
                        DialogPresenter?.HideLoading();
                    }
                    catch (Exception)
                    { }
                }
              
                _loadingSitesInProgress = false;
                // Errored results leave the listener incomplete, so a later good result can still
                // navigate. For example, an errored notification followed by a good one hides the
                // dialog on the first and pushes the main page on the second.
                if (!_sitesLoadedListener.IsCompleted && !sitesLoaded.IsErrored)
                {
                    _sitesLoadedListener.IsCompleted = true;
                    _serviceLocator.GetInstance<DashboardPageModel>().MigrationInProgressClosed = false;
                    _navigationService.PushPage(_serviceLocator.GetInstance<MainPageModel>(), null, true, true)
                        .Subscribe();
                }
                return Disposable.Empty;
            });
        }

        public void MonitorConnectivity()
        {
            _connectivityMonitor.Start();
        }
        public async Task DoLoadSites()
        {
            _shouldExecute = true;
            // A failure to show the dialog is ignored so that loading still proceeds.
            try
            {
                DialogPresenter?.ShowLoadingDialog("Loading your accounts...");
            }
            catch (Exception)
            {
            }
            _loadingSitesInProgress = true;
            await _formsInitializer.PostInitialiseSetUp();
            // Rechecked after the await, because OnDisconnect may have run while forms setup was
            // pending.
            if (_shouldExecute && _accountsServiceDisposable == null)
            {
                _accountsServiceDisposable = _accountsService.LoadingNotifications
                    .ObserveOn(_schedulerProvider.MainThread)
                    .Subscribe(CacheEvents_OnSitesLoaded);
            }
            // The load command runs whether or not this call created the subscription; its results
            // reach the handler through whichever subscription exists.
            Observable.Return(Unit.Default).InvokeCommand(_accountsService.Load);
        }

        public async Task LoadSites(ISitesLoadedListener sitesLoadedListener)
        {
            _sitesLoadedListener = sitesLoadedListener;
            // The content cache load is fired without awaiting, so it runs alongside the status
            // checks below.
            Observable.Return(Unit.Default).InvokeCommand(_appContentCache.Load);
            try
            {
                await _migrationStatusController.GetMigrationStatuses();
                // DoLoadSites is passed as a callback and this instance as the interruption
                // target, so the controller decides whether sites load. Exceptions from either
                // check are swallowed.
                await _serviceStatusController.PerformMobileLogonCheck(DoLoadSites, this);
            }
            catch (Exception)
            {
            }
        }

        public async Task<Unit> OnServiceAvailable()
        {
            // With no active sites a full load runs; otherwise the accounts are already present,
            // and only the outage display is dismissed.
            if (!_accountsService.AllActiveSites.Any())
            { 
                await DoLoadSites();
            }
            else
            {
                await _serviceStatusController.HideServiceOutage();
            }
            return Unit.Default;
        }
    }
}
