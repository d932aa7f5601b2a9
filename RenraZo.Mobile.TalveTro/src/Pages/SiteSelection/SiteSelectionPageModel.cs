/*
 * Presents a customer's sites in four lists (active, migration in progress, migrated and
 * inactive), each kept in step with a matching live cache on the accounts service, plus flags
 * saying whether each list, or either migration list, has entries. The page lifecycle gates list
 * updates: leaving the page suspends change notifications on all four lists, and appearing resumes
 * them after a 700 ms delay, which is cancelled if the page leaves first. Commands hand site
 * choice, refresh and logout to the accounts service and navigation, closing the page first where
 * needed. Command failures go to the error reporter and site-refresh errors to a snackbar.
 */
namespace RenraZo.Mobile.TalveTro.Pages.SiteSelection
{
    using System;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using CommonServiceLocator;
    using DynamicData;
    using DynamicData.Binding;
    using global::Xamarin.Essentials;
    using global::Xamarin.Essentials.Interfaces;
    using Extensions;
    using Framework;
    using Pages.Login;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using Services.CustomerAccounts;
    using Services.Caches;
    using Xamarin.Infrastructure;
    using Xamarin.Infrastructure.Reactive;

    public class SiteSelectionPageModel : ReactiveViewModel, INavigationAware, IViewModel
    {
        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IStateAwareDialogs _dialogs;
        private readonly IAccountsService _accountsService;
        private readonly IView _navigationService;
        private readonly ICacheController _cacheController;
        private readonly IBrowser _browser;
        private readonly ISnackbar _snackbar;
        /// <summary>
        /// Resolves the logout page model when logout runs; it is the constructor argument, or
        /// ServiceLocator.Current when none is passed.
        /// </summary>
        private readonly IServiceLocator _serviceLocator;

        public string Id => "SiteSelectionPage";

        /// <summary>
        /// The cache binding in the constructor writes into this initial instance, so the shown
        /// list follows the cache only while this instance is the one exposed; the same holds for
        /// the other three lists.
        /// </summary>
        private ObservableCollectionExtended<SiteViewModel> _activeSites = new ObservableCollectionExtended<SiteViewModel>();
        public ObservableCollectionExtended<SiteViewModel> ActiveSites
        {
            get => _activeSites;
            set => this.RaiseAndSetIfChanged(ref _activeSites, value);
        }

        private ObservableCollectionExtended<SiteViewModel> _migrationInProgressSites = new ObservableCollectionExtended<SiteViewModel>();
        public ObservableCollectionExtended<SiteViewModel> MigrationInProgressSites
        {
            get => _migrationInProgressSites;
            set => this.RaiseAndSetIfChanged(ref _migrationInProgressSites, value);
        }

        private ObservableCollectionExtended<SiteViewModel> _migratedSites = new ObservableCollectionExtended<SiteViewModel>();
        public ObservableCollectionExtended<SiteViewModel> MigratedSites
        {
            get => _migratedSites;
            set => this.RaiseAndSetIfChanged(ref _migratedSites, value);
        }

        private ObservableCollectionExtended<SiteViewModel> _inactiveSites = new ObservableCollectionExtended<SiteViewModel>();
        public ObservableCollectionExtended<SiteViewModel> InactiveSites
        {
            get => _inactiveSites;
            set => this.RaiseAndSetIfChanged(ref _inactiveSites, value);
        }

        /// <summary>
        /// Tokens returned by SuspendNotifications; disposing one lets that list raise change
        /// notifications again. They are set when the page disappears and disposed once the delay
        /// after the next appearance ends.
        /// </summary>
        private IDisposable _activeSitesUpdatesSuspension;
        private IDisposable _migrationInProgressUpdatesSuspension;
        private IDisposable _migratedUpdatesSuspension;
        private IDisposable _inactiveUpdatesSuspension;
        /// <summary>
        /// The pending 700 ms delay started on appearance; disposing it stops the delayed resume
        /// from running.
        /// </summary>
        private IDisposable _suspendNotificationsTimer;

        [ObservableAsProperty]
        public bool HasActiveSites { get; }

        [ObservableAsProperty]
        public bool HasMigrationInProgressSites { get; }

        [ObservableAsProperty]
        public bool HasMigratedSites { get; }

        [ObservableAsProperty]
        public bool HasInactiveSites { get; }

        /// <summary>
        /// True when either migration list has entries, so the migration section can show if only
        /// one of the two has items.
        /// </summary>
        [ObservableAsProperty]
        public bool HasAnyMigratedSites { get; }

        public ReactiveCommand<string, Unit> SiteSelected { get; }
        public ReactiveCommand<string, Unit> ViewLink { get; }
        public ReactiveCommand<Unit, Unit> Refresh { get; }
        public ReactiveCommand<Unit, Unit> Logout { get; }

        /// <summary>
        /// Mirrors the accounts service's busy flag, delivered on the main thread.
        /// </summary>
        [ObservableAsProperty]
        public bool IsBusy { get; }

        /// <summary>
        /// Closes this page; set by the host and queued on the main thread before a chosen site is
        /// passed on or logout navigates.
        /// </summary>
        public Action CloseTarget { get; set; }

        public SiteSelectionPageModel(IErrorReporter errorReporter, IAnalyticsTracker analyticsTracker, ISchedulerProvider schedulerProvider, IStateAwareDialogs dialogs, IAccountsService accountsService, IView navigationService, ICacheController cacheController, IBrowser browser, ISnackbar snackbar, IServiceLocator serviceLocator = null)
        {
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _dialogs = dialogs;
            _accountsService = accountsService;
            _navigationService = navigationService;
            _cacheController = cacheController;
            _browser = browser;
            _snackbar = snackbar;
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;

            // Watches IsBusy through the private field, so the flag updates whenever the service
            // raises a change notification for its IsBusy.
            this.WhenAnyValue(x => x._accountsService.IsBusy)
                .ObserveOn(_schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.IsBusy, scheduler: _schedulerProvider.MainThread);

            // Bind applies each cache change set to the list as it arrives, and DisposeMany
            // disposes site view models as they leave the cache. The other three caches use the
            // same pipeline.
            accountsService.CustomerActiveSitesCache
                .Connect()
                .Bind(_activeSites)
                .ObserveOn(schedulerProvider.MainThread)
                .DisposeMany()
                .Subscribe();

            accountsService.CustomerMigrationInProgressSitesCache
                .Connect()
                .Bind(_migrationInProgressSites)
                .ObserveOn(schedulerProvider.MainThread)
                .DisposeMany()
                .Subscribe();

            accountsService.CustomerMigratedSitesCache
                .Connect()
                .Bind(_migratedSites)
                .ObserveOn(schedulerProvider.MainThread)
                .DisposeMany()
                .Subscribe();

            accountsService.CustomerInactiveSitesCache
                .Connect()
                .Bind(_inactiveSites)
                .ObserveOn(schedulerProvider.MainThread)
                .DisposeMany()
                .Subscribe();

            // The lists raise Count changes that feed these flags. For example, ActiveSites going
            // from 0 to 3 items turns HasActiveSites true. While notifications are suspended, the
            // flags wait until the lists resume.
            this.WhenAny(x => x.ActiveSites.Count, x => x.Value > 0).ToPropertyEx(this, x => x.HasActiveSites, scheduler: _schedulerProvider.MainThread);
            this.WhenAny(x => x.MigrationInProgressSites.Count, x => x.Value > 0).ToPropertyEx(this, x => x.HasMigrationInProgressSites, scheduler: _schedulerProvider.MainThread);
            this.WhenAny(x => x.MigratedSites.Count, x => x.Value > 0).ToPropertyEx(this, x => x.HasMigratedSites, scheduler: _schedulerProvider.MainThread);
            this.WhenAny(x => x.InactiveSites.Count, x => x.Value > 0).ToPropertyEx(this, x => x.HasInactiveSites, scheduler: _schedulerProvider.MainThread);
            // For example, 0 sites in progress and 2 migrated gives true, and 0 and 0 gives false.
            this.WhenAny(x => x.MigrationInProgressSites.Count, x => x.MigratedSites.Count, (x, y) => x.Value > 0 || y.Value > 0).ToPropertyEx(this, x => x.HasAnyMigratedSites, scheduler: _schedulerProvider.MainThread);

            SiteSelected = ReactiveCommand.CreateFromTask<string>(OnSiteSelected, outputScheduler: _schedulerProvider.MainThread);
            // Subscribing to ThrownExceptions sends failures to the error reporter instead of
            // ReactiveUI's default handler, which would rethrow them. Each command below does the
            // same.
            SiteSelected.ThrownExceptions
                .Subscribe(errorReporter.TrackError);

            // Opens the given URL in the system browser, outside the app.
            ViewLink = ReactiveCommand.CreateFromTask<string>(async (string url) => { await _browser.OpenAsync(url, BrowserLaunchMode.External); }, outputScheduler: _schedulerProvider.MainThread);
            ViewLink.ThrownExceptions
                .Subscribe(errorReporter.TrackError);

            // Results are delivered on the thread pool; the work only forwards the request to the
            // service's own Refresh command.
            Refresh = ReactiveCommand.Create<Unit>((_) =>
            {
                OnRefresh();
                return;
            }, outputScheduler: _schedulerProvider.ThreadPool);
            Refresh.ThrownExceptions
                .Subscribe(errorReporter.TrackError);

            Logout = ReactiveCommand.CreateFromTask(OnLogout, outputScheduler: _schedulerProvider.MainThread);
            Logout.ThrownExceptions
                .Subscribe(errorReporter.TrackError);

            // Each site-data error shows the same snackbar message on the main thread; the error's
            // contents are not used.
            accountsService.SitesErrorNotifications
                .ObserveOn(_schedulerProvider.MainThread)
                .SubscribeAsync(OnSitesErrored, errorReporter.TrackError);
        }

        /// <summary>
        /// Resumes the lists: disposing each suspension token lets the list publish changes held
        /// back while suspended. It also disposes the timer that invoked it.
        /// </summary>
        private void ObserveCollections()
        {
            _suspendNotificationsTimer?.Dispose();
            _activeSitesUpdatesSuspension?.Dispose();
            _migrationInProgressUpdatesSuspension?.Dispose();
            _migratedUpdatesSuspension?.Dispose();
            _inactiveUpdatesSuspension?.Dispose();
        }

        /// <summary>
        /// Suspends notifications on all four lists so cache updates made while the page is hidden
        /// raise no list events. Disposing the timer first stops a pending resume from undoing this
        /// when the page leaves within 700 ms of appearing.
        /// </summary>
        private void DisconnectCollections()
        {
            _suspendNotificationsTimer?.Dispose();
            _activeSitesUpdatesSuspension = ActiveSites.SuspendNotifications();
            _migrationInProgressUpdatesSuspension = MigrationInProgressSites.SuspendNotifications();
            _migratedUpdatesSuspension = MigratedSites.SuspendNotifications();
            _inactiveUpdatesSuspension = InactiveSites.SuspendNotifications();
        }

        public Task OnViewAppearing()
        {
            _analyticsTracker.TrackEvent("SiteSelection_ViewPage");

            // Lists suspended at the last disappearance stay quiet until 700 ms after appearance,
            // and the resume then runs on the main thread. On a first appearance nothing is
            // suspended, so the resume only disposes the timer.
            var suspendNotificationsTimerTimeSpan = TimeSpan.FromMilliseconds(700);
            _suspendNotificationsTimer = Observable.Timer(suspendNotificationsTimerTimeSpan)
                .ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(x => ObserveCollections());

            return Task.CompletedTask;
        }

        public Task OnViewDisappearing()
        {
            DisconnectCollections();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Queues the page close on the main thread without waiting for it, records the event, then
        /// passes the site id to the accounts service. It completes synchronously.
        /// </summary>
        private Task OnSiteSelected(string siteId)
        {
            _schedulerProvider.MainThread.Schedule(CloseTarget);

            _analyticsTracker.TrackEvent("SiteSelection_SiteSelected");
            _accountsService.SiteSelected(siteId);

            return Task.CompletedTask;
        }

        private async Task OnSitesErrored(SitesDataError sitesDataError)
        {
            await _snackbar.ShowMessageAsync("We couldn’t refresh your account information", 5);
        }

        /// <summary>
        /// InvokeCommand runs the service's Refresh only if that command can execute at this
        /// moment. Otherwise this single request is dropped, not queued.
        /// </summary>
        private Unit OnRefresh()
        {
            Observable.Return(Unit.Default).InvokeCommand(_accountsService.Refresh);
            return Unit.Default;
        }

        /// <summary>
        /// Records the event and queues the page close, then resolves a fresh logout page model
        /// from the service locator and awaits pushing it through the navigation service.
        /// </summary>
        private async Task OnLogout()
        {
            _analyticsTracker.TrackEvent("SiteSelection_Inactive_LogoutPressed");

            _schedulerProvider.MainThread.Schedule(CloseTarget);

            var logoutPageModel = _serviceLocator.GetInstance<LogoutPageModel>();
            await _navigationService.PushPage(logoutPageModel);
        }
    }
}
