/*
 * Drives a page that lists the customer's bills grouped by year, alongside the statement alerts
 * from the shared alerts cache. On first appearance Load runs an outage check and then schedules
 * LoadStatements. Query results pass through UpdateBills into a keyed cache that is bound to
 * StatementHistories, and failures go to StatementHistory_OnError. Visibility flags are derived
 * from collection counts, busy state and error flags. Logout and site-switch notifications cancel
 * running queries and clear the cache, so the next appearance loads again. Viewing a statement
 * downloads its PDF into the cache directory and opens it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Framework;
using static RenraZo.Mobile.TalveTro.Framework.Culture;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Mobile.TalveTro.Services.Documents;
using RenraZo.Mobile.TalveTro.Services.FeatureToggles;
using RenraZo.Mobile.TalveTro.Services.Queries;
using RenraZo.Mobile.TalveTro.Services.ServiceStatus;
using RenraZo.Mobile.TalveTro.Services.Shared;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Pages.Statements
{
    /// <summary>
    /// State changes and bound collections are updated on the scheduler provider's main thread,
    /// while the statement commands deliver their results on its thread pool.
    /// </summary>
    public class StatementsPageModel : ReactiveObject, INavigationAware, IViewModel, IReactiveViewModel, IInterrupted
    {
        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IStatementHistoryQuery _statementHistoryQuery;
        private readonly IAlertsCache _alertsCache;
        private readonly IStateAwareDialogs _dialogs;
        private readonly IAccountsService _accountsService;
        private readonly ICacheController _cacheController;
        private readonly IApiErrorHandler _apiErrorHandler;
        private readonly IPdfLauncher _pdfLauncher;
        private readonly ISnackbar _snackbar;
        private readonly IAppConfiguration _appConfiguration;
        private readonly global::Xamarin.Essentials.Interfaces.IBrowser _browser;
        private ObservableCollectionExtended<StatementHistoryGroupViewModel> _statementHistories;
        private readonly IServiceStatusController _serviceStatusController;
        private readonly IFeatureToggles _featureToggles;
        private ObservableCollectionExtended<AlertViewModel> _notifications;
        /// <summary>
        /// Handles returned by SuspendNotifications while the page is hidden, plus the timer that
        /// later disposes them. Disposing a suspension resumes change notifications on its
        /// collection.
        /// </summary>
        private IDisposable _notificationsUpdatesSuspension;
        private IDisposable _statementHistoriesUpdatesSuspension;
        private IDisposable _suspendNotificationsTimer;

        /// <summary>
        /// Set on first appearance so Load runs once. ClearInMemoryCache resets it so a later
        /// appearance loads again.
        /// </summary>
        private bool _hasLoaded;
        /// <summary>
        /// Holds one group per bill year, keyed by CacheKey, and feeds StatementHistories through
        /// the Bind set up in the constructor.
        /// </summary>
        private readonly SourceCache<StatementHistoryGroupViewModel, Guid> _statementHistoriesCache;

        /// <summary>
        /// Shared by the cache and UpdateCache, so removal and insertion use the same per-year GUID
        /// made in UpdateBills.
        /// </summary>
        private static readonly Func<StatementHistoryGroupViewModel, Guid> KeySelector = group => group.CacheKey;
        
        public string Id => "StatementsPage"; 

        public ObservableCollectionExtended<StatementHistoryGroupViewModel> StatementHistories
        {
            get => _statementHistories;
            set => this.RaiseAndSetIfChanged(ref _statementHistories, value);
        }

        public ObservableCollectionExtended<AlertViewModel> Notifications
        {
            get => _notifications;
            set => this.RaiseAndSetIfChanged(ref _notifications, value);
        }

        public IDialogPresenter DialogPresenter { set;  get; }

        [Reactive]
        public string HeaderCtaIcon { get; set; }

        [Reactive]
        public string HeaderCtaText { get; set; }

        [Reactive]
        public bool HeaderCtaEnabled { get; set; }

        [ObservableAsProperty]
        public bool ShowHeader { get; }

        [ObservableAsProperty]
        public bool ShowHistory { get; }

        [ObservableAsProperty]
        public bool ShowEmptyHistory { get; }

        [ObservableAsProperty]
        public bool IsBusy { get; }

        public ReactiveCommand<Unit,ICollection<Bill>> LoadStatements { get; }
        public ReactiveCommand<Unit,ICollection<Bill>> RefreshStatements { get; }
        public ReactiveCommand<Unit, Unit> Load { get; }
        public ReactiveCommand<Unit, Unit> Refresh { get; }
        public ReactiveCommand<Unit, Unit> CancelInFlightQueries { get; }
        public ReactiveCommand<Unit, Unit> RetryServiceStatus { get; }

        [Reactive] public bool IsInError { get; set; }

        [Reactive] public bool LoadedHistory { get; set; }

        [Reactive] public bool IsAlertInError { get; set; }

        [ObservableAsProperty]
        public bool ShowAlertError { get; }

        [ObservableAsProperty]
        public bool ShowHistoryError { get; }

        [ObservableAsProperty]
        public bool RateTheAppIsVisible { get; }

        public ReactiveCommand<Unit, Unit> HeaderCta { get; protected set; }

        public ReactiveCommand<StatementHistoryViewModel, Unit> ViewStatement { get; protected set; }

        [Reactive]
        public RateTheAppViewModel RateTheAppViewModel { get; set; }

        [Reactive]
        public bool StatementShownSuccessful { get; set; }

        [ObservableAsProperty]
        public bool ShowOutageBanner { get; }

        /// <summary>
        /// featureToggles may be null; PerformSmartCheck then still runs the outage check.
        /// </summary>
        public StatementsPageModel(
            IErrorReporter errorReporter,
            IAnalyticsTracker analyticsTracker,
            ISchedulerProvider schedulerProvider,
            IStatementHistoryQuery statementHistoryQuery,
            IAlertsCache alertsCache,
            IStateAwareDialogs dialogs,
            IAccountsService accountsService,
            ICacheController cacheController,
            IApiErrorHandler apiErrorHandler,
            IPdfLauncher pdfLauncher,
            ISnackbar snackbar,
            IAppConfiguration appConfiguration,
            global::Xamarin.Essentials.Interfaces.IBrowser browser,
            RateTheAppViewModel rateTheAppViewModel,
            IServiceStatusController serviceStatusController,
            IFeatureToggles featureToggles = null)
        {
            // Both collections must exist before the Bind calls below, which fill them from their
            // caches.
            _statementHistories = new ObservableCollectionExtended<StatementHistoryGroupViewModel>();
            _notifications = new ObservableCollectionExtended<AlertViewModel>();
            _statementHistoriesCache =
                new SourceCache<StatementHistoryGroupViewModel, Guid>(KeySelector);

            HeaderCtaEnabled = true; 
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _statementHistoryQuery = statementHistoryQuery;
            _alertsCache = alertsCache;
            _dialogs = dialogs;
            _accountsService = accountsService;
            _cacheController = cacheController;
            _apiErrorHandler = apiErrorHandler;
            _pdfLauncher = pdfLauncher;
            _snackbar = snackbar;
            _appConfiguration = appConfiguration;
            _browser = browser;
            RateTheAppViewModel = rateTheAppViewModel;
            _serviceStatusController = serviceStatusController;
            _featureToggles = featureToggles;

            // IsBusy mirrors the query service's busy flag. It gates LoadStatements and
            // RefreshStatements, so neither can start while the service reports busy.
            this.WhenAnyValue(x => x._statementHistoryQuery.IsBusy)
                .ObserveOn(schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.IsBusy, false, _schedulerProvider.MainThread);

            HeaderCta = ReactiveCommand.CreateFromTask(_ => OnMakePayment(), null, _schedulerProvider.MainThread);
            HeaderCta.ThrownExceptions.Subscribe(errorReporter.TrackError);
            
            // Each run queries history for the current accounts under a key built from them. The
            // stream stops early once CancelInFlightQueries executes.
            LoadStatements = ReactiveCommand.CreateFromObservable(() =>
                    _statementHistoryQuery.GetStatementHistory(_accountsService.Accounts, GetCacheKey())
                        .TakeUntil(CancelInFlightQueries), this
                .WhenAnyValue(x => x.IsBusy)
                .Select(x => !x), _schedulerProvider.ThreadPool);

            // Load and refresh share these handlers, so both update the cache and error state the
            // same way.
            LoadStatements.ThrownExceptions.Subscribe(StatementHistory_OnError);
            LoadStatements.Subscribe(StatementHistory_OnNext);

            RefreshStatements = ReactiveCommand.CreateFromObservable(() =>
                    //Do not cancel in DisAppearing event
                    _statementHistoryQuery.RefreshStatementHistory(_accountsService.Accounts, GetCacheKey())
                        .TakeUntil(CancelInFlightQueries), this
                .WhenAnyValue(x => x.IsBusy)
                .Select(x => !x), _schedulerProvider.ThreadPool);

            RefreshStatements.ThrownExceptions.Subscribe(StatementHistory_OnError);
            RefreshStatements.Subscribe(StatementHistory_OnNext);

            // Load and Refresh only do the outage check. The query itself is started afterwards by
            // LoadStatements or RefreshStatements.
            Load = ReactiveCommand.CreateFromTask(OnLoad, null, _schedulerProvider.MainThread);
            Load.ThrownExceptions.Subscribe(errorReporter.TrackError);

            Refresh = ReactiveCommand.CreateFromTask(OnRefresh, null, _schedulerProvider.MainThread);
            Refresh.ThrownExceptions.Subscribe(errorReporter.TrackError);

            RetryServiceStatus = ReactiveCommand.CreateFromTask(OnRetryServiceStatus, null, _schedulerProvider.MainThread);
            RetryServiceStatus.ThrownExceptions.Subscribe(errorReporter.TrackError);

            // Enabled only while Load, Refresh or a statement query is executing. At other times,
            // invoking it through InvokeCommand is ignored.
            CancelInFlightQueries =
                ReactiveCommand.Create(() => { },
                    this.WhenAnyObservable(x => x.Load.IsExecuting, y => y.Refresh.IsExecuting,
                        z => z.LoadStatements.IsExecuting, w => w.RefreshStatements.IsExecuting,
                        (x, y, z, w) => x || y || z || w));

            ViewStatement = ReactiveCommand.CreateFromTask<StatementHistoryViewModel>(OnViewStatement, null, _schedulerProvider.MainThread);
            ViewStatement.ThrownExceptions.Subscribe(errorReporter.TrackError);

            this.WhenAnyValue(x => x._statementHistoryQuery.IsBusy)
                .ObserveOn(schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.IsBusy, false, _schedulerProvider.MainThread);

            // Cache changes are applied to _statementHistories. DisposeMany disposes groups as
            // they leave the cache.
            this._statementHistoriesCache.Connect()
                .Bind(_statementHistories)
                .ObserveOn(_schedulerProvider.MainThread)
                .DisposeMany()
                .Subscribe();

            // True as soon as any year group is listed.
            this.WhenAny(x => x.StatementHistories.Count, x => x.Value > 0)
                .ToPropertyEx(this, x => x.ShowHistory, false, _schedulerProvider.MainThread);

            // Shows the empty state only after a result has been applied and produced no groups,
            // so it stays hidden before the first load finishes or after a cache reset.
            this.WhenAny(x => x.LoadedHistory, x => x.StatementHistories.Count, (x, y) => x.Value && !(y.Value > 0))
                .ToPropertyEx(this, x => x.ShowEmptyHistory, false, _schedulerProvider.MainThread);

            // The error view needs a failure, no listed history and no running query. If older
            // history is still listed, a failed refresh leaves it visible, and
            // StatementHistory_OnError may show a snackbar instead.
            this.WhenAny(x => x.IsInError, x => x.StatementHistories.Count, x => x.IsBusy,
                    (x, y, z) => x.Value && y.Value <= 0 && !z.Value)
                .ToPropertyEx(this, x => x.ShowHistoryError, false, _schedulerProvider.MainThread);

            // Only alerts of type StatementsAlert from the shared alerts cache reach
            // Notifications.
            alertsCache.Alerts.Connect()
                .Filter(a => a.AlertType == AlertType.StatementsAlert)
                .Bind(_notifications)
                .ObserveOn(_schedulerProvider.MainThread)
                .DisposeMany()
                .Subscribe();

            this.WhenAny(x => x.Notifications.Count, x => x.Value > 0)
                .ToPropertyEx(this, x => x.ShowHeader, false, _schedulerProvider.MainThread);

            // Shows the alert error only when the last alert fetch failed, no statement alerts are
            // listed and the alerts cache is idle.
            this.WhenAny(x => x.IsAlertInError,   x => x.Notifications.Count, z => z._alertsCache.IsBusy,
                    (x, y, z) => x.Value && y.Value <= 0 && !z.Value)
                .ToPropertyEx(this, x => x.ShowAlertError, false, _schedulerProvider.MainThread);

            // The rate-the-app prompt needs a statement opened successfully since the last site
            // switch or data refresh, and the rate view model's success state.
            this.WhenAny(x => x.RateTheAppViewModel.IsSuccessVisible, y => y.StatementShownSuccessful, (x, y) => x.Value && y.Value)
                .ToPropertyEx(this, x => x.RateTheAppIsVisible, false, _schedulerProvider.MainThread);

            // The banner shows while the bills service status has an alert that is set and active.
            // This is the same state in which PerformSmartCheck skips loading.
            this.WhenAnyValue(
                x => x._serviceStatusController.MeridioServiceStatus.AlertIsSet,
                y => y._serviceStatusController.MeridioServiceStatus.IsActive, 
                    (x, y) => x && y).ObserveOn(schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.ShowOutageBanner, false, _schedulerProvider.MainThread);

            // Computes the same condition as the banner, and each true value is sent to analytics
            // through TrackOutageBanner.
            this.WhenAnyValue(
                    x => x._serviceStatusController.MeridioServiceStatus.AlertIsSet,
                    y => y._serviceStatusController.MeridioServiceStatus.IsActive,
                    (x, y) => x && y)
                .Subscribe(TrackOutageBanner);

            // These two streams switch IsAlertInError on and off, which feeds ShowAlertError.
            alertsCache.AlertDataErrorNotifications
                .ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(OnAlertDataError);

            alertsCache.AlertDataNotifications
                .ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(OnAlertDataAvailable);

            HeaderCtaIcon = "make_payment";
            HeaderCtaText = "Make a payment";

            // Logout and site switch both cancel running queries and clear the in-memory history.
            _cacheController.ResetUserDataNotifications
                .ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(CacheEvents_OnLogout);

            _cacheController.ResetSiteDataNotifications
                .ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(CacheEvents_OnSwitchSite);

            RateTheAppViewModel.DataRefreshedNotifications.ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(RateTheApp_OnDataRefresh);
        }

        private void TrackOutageBanner(bool outageBannerSet)
        {
            // A false value, such as the banner clearing, records nothing.
            if (outageBannerSet)
            {
                _analyticsTracker.TrackEvent("StatementsOutage_SetBanner");
            }
        }

        private void CacheEvents_OnLogout(ResetUserData resetUserData)
        {
            Observable.Return(Unit.Default).InvokeCommand(CancelInFlightQueries);
            ClearInMemoryCache();
        }

        private void CacheEvents_OnSwitchSite(ResetSiteData resetSiteData)
        {
            Observable.Return(Unit.Default).InvokeCommand(CancelInFlightQueries);
            // A site switch also hides the rate-the-app prompt until another statement is opened
            // successfully.
            StatementShownSuccessful = false;
            ClearInMemoryCache();
        }

        private void RateTheApp_OnDataRefresh(DataRefreshed dataRefreshed)
        {
            // Refreshed data from the rate view model hides its prompt until a statement is viewed
            // again.
            StatementShownSuccessful = false;
        }

        private void ClearInMemoryCache()
        {
            // Runs on the main thread, where the other cache updates are also applied. Resetting
            // LoadedHistory hides the empty state, and resetting _hasLoaded makes the next
            // OnViewAppearing run Load.
            Scheduler.Schedule(_schedulerProvider.MainThread, () =>
            {
                _statementHistoriesCache.Clear();
                LoadedHistory = false;
                IsInError = false;
                IsAlertInError = false;
                _hasLoaded = false;
            });
        }
        
        private void OnAlertDataError(AlertDataError alertDataError)
        {
            IsAlertInError = true;
        }

        private void OnAlertDataAvailable(AlertDataAvailable alertDataAvailable)
        {
            IsAlertInError = false;
        }

        private async Task OnMakePayment()
        {
            _analyticsTracker.TrackEvent("Bills_MakePaymentClicked");
            // The configured query replaces any query already present in MakeAPaymentUrl. The
            // result opens in the external browser, not inside the app.
            var uriBuilder = new UriBuilder(_appConfiguration.MakeAPaymentUrl)
            {
                Query = _appConfiguration.MakeAPaymentQuery
            };
            await _browser.OpenAsync(uriBuilder.Uri, global::Xamarin.Essentials.BrowserLaunchMode.External);
           
        }

        private async Task OnViewStatement(StatementHistoryViewModel statementHistoryViewModel)
        {
            // Tracked before the null check, so a null item still records a click.
            _analyticsTracker.TrackEvent("Bills_DownloadBillClicked");

            if (statementHistoryViewModel == null)
            {
                return;
            }

            try
            {
                // The file name joins service type, "annual summary" or "bill", and the displayed
                // date. Two statements with the same service, type and date therefore map to the
                // same file path.
                var serviceType = statementHistoryViewModel.ServiceType.ToString();
                var statementType = statementHistoryViewModel.IsAnnualSummary ? "annual summary": "bill";
                var statementDate = statementHistoryViewModel.StatementDate;
                var file = System.IO.Path.Combine(global::Xamarin.Essentials.FileSystem.CacheDirectory,
                           serviceType + " " + statementType + " " + statementDate + ".pdf");

                // The launcher gets the path, the date and a delegate that fetches the bytes. The
                // delegate returns true after writing the file and false after reporting a
                // failure, so its own errors never propagate out of it.
                await _pdfLauncher.DownloadAndLaunch(file, statementHistoryViewModel.StatementDate, async () =>
                {
                    try
                    {
                        var y = await _statementHistoryQuery.DownloadBill(statementHistoryViewModel?.AccountNo,
                            statementHistoryViewModel?.DocumentId);
                        System.IO.File.WriteAllBytes(file, y);
                        // Only a successful write enables the rate-the-app prompt.
                        StatementShownSuccessful = true;

                        return true;
                    }
                    catch (Exception e)
                    {
                        TrackError(e);
                        return false;
                    }
                });
            }
            catch (Exception e)
            {
                // Failures thrown by the launcher outside the delegate are reported the same way.
                TrackError(e);
            }
        }

        /// <summary>
        /// Stops a pending resume timer, then disposes both suspensions so the collections resume
        /// notifying. Null handles are skipped.
        /// </summary>
        private void ObserveCollections()
        {
            _suspendNotificationsTimer?.Dispose();
            _notificationsUpdatesSuspension?.Dispose();
            _statementHistoriesUpdatesSuspension?.Dispose();
        }

        private void DisconnectCollections()
        {
            // A pending resume timer is stopped first so it cannot lift the new suspensions.
            // Changes to the collections still apply while hidden; only their notifications are
            // held.
            _suspendNotificationsTimer?.Dispose();
            
            _notificationsUpdatesSuspension = Notifications.SuspendNotifications();
            _statementHistoriesUpdatesSuspension = StatementHistories.SuspendNotifications();
        }

        /// <summary>
        /// Load runs only on the first appearance after construction or a cache reset. Held
        /// collection notifications resume 700 ms after appearing rather than at once.
        /// </summary>
        public Task OnViewAppearing()
        {
            _analyticsTracker.TrackEvent("Bills_ViewPage");
            if (!_hasLoaded)
            {
                _hasLoaded = true;
                Observable.Return(Unit.Default).InvokeCommand(Load);
            }

            var updateCollectionsTimerInterval = TimeSpan.FromMilliseconds(700);
            _suspendNotificationsTimer = Observable.Timer(updateCollectionsTimerInterval)
                .ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(
                    x =>
                    {
                        ObserveCollections();
                    }
                );

            return Task.CompletedTask;
        }

        public Task OnViewDisappearing()
        {
            DisconnectCollections();
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Runs operation unless the outage check applies and the bills service has an active
        /// alert. Tracing the cases: toggles missing or ServiceOutage enabled leads to a status
        /// fetch; with an alert set and active nothing runs; with an alert set but inactive, no
        /// alert, or the toggle off, operation runs.
        /// </summary>
        private async Task PerformSmartCheck(Func<Task> operation, IInterrupted interrupted)
        {
            if (_featureToggles?.IsEnabled("ServiceOutage", true) ?? true)
            {
                await _serviceStatusController.GetBillsStatus();

                if (_serviceStatusController.MeridioServiceStatus.AlertIsSet)
                {
                    if (!_serviceStatusController.MeridioServiceStatus.IsActive)
                    {
                        await operation();
                    }
                }
                else
                {
                    await operation();
                }
            }
            else
            {
                await operation();
            }
        }

        private async Task OnLoad()
        {
            await PerformSmartCheck(DoLoad, this);
        }

        /// <summary>
        /// Same as OnLoad but starts RefreshStatements; it returns Unit to fit the command
        /// signature.
        /// </summary>
        private async Task<Unit> OnRefresh()
        {
            await PerformSmartCheck(DoRefresh, this);
            return Unit.Default;
        }

        /// <summary>
        /// Only schedules the command on the main thread and returns at once, so Refresh completes
        /// before the query does. InvokeCommand skips the call while IsBusy keeps the command from
        /// executing.
        /// </summary>
        private Task DoRefresh()
        {
            Scheduler.Schedule(_schedulerProvider.MainThread, () =>
            {
                Observable.Return(Unit.Default).InvokeCommand(RefreshStatements);
            });

            return Task.CompletedTask;
        }

        private Task DoLoad()
        {
            Scheduler.Schedule(_schedulerProvider.MainThread, () =>
            {
                Observable.Return(Unit.Default).InvokeCommand(LoadStatements);
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Any state other than an alert that is both set and active counts as available, and it
        /// refreshes through DoRefresh directly.
        /// </summary>
        private async Task<Unit> OnRetryServiceStatus()
        {
            _analyticsTracker.TrackEvent("StatementsOutage_Action_Pressed");
            await _serviceStatusController.GetBillsStatus();

            if (!_serviceStatusController.MeridioServiceStatus.AlertIsSet || !_serviceStatusController.MeridioServiceStatus.IsActive)
            {
                await OnServiceAvailable();
            }

            return Unit.Default;
        }

        public async Task<Unit> OnServiceAvailable()
        {
            await DoRefresh();
            return Unit.Default;
        }
        
        private string GetCacheKey()
        {
            // Accounts are joined with dashes and a fixed suffix is added. For two accounts whose
            // text is A and B, the key is "A-B-customer-info/statement-history".
            return string.Join("-", _accountsService.Accounts) + "-customer-info/statement-history";
        }

        /// <summary>
        /// Errors while building groups go to the same handler as query failures.
        /// </summary>
        private void StatementHistory_OnNext(ICollection<Bill> bills)
        {
            try
            {
                UpdateBills(bills);
            }
            catch (Exception e)
            {
                StatementHistory_OnError(e);
            }
        }

        private void UpdateBills(ICollection<Bill> bills)
        {
            // Cleared before grouping, so a success right after a failure removes the error view.
            IsInError = false;

            // One group per bill year, in the order years first appear, each holding that year's
            // bills in input order. For example, three bills, two from one year and one from
            // another, give two groups, the first with two statements. CacheKey is a deterministic
            // GUID of the year text, so a year keeps the same key on every load.
            var results = bills.GroupBy(p => p.BillDate.Year,
                (key, g) => new StatementHistoryGroupViewModel
                {
                    CacheKey = GuidUtility.GetDeterministicGuid(key.ToString() ?? ""),
                    StatementDate = key.ToString(),
                    Statements = new ObservableCollection<StatementHistoryViewModel>(g.Select(bill =>
                        new StatementHistoryViewModel
                        {
                            AccountNo = bill.AccountNo,
                            IsAnnualSummary = bill.IsAnnualSummary,
                            DocumentId = bill.DocumentId,
                            ServiceType = _accountsService.GetServiceType(bill.AccountNo),
                            StatementDate = bill.BillDate.ToString("dd MMM yyyy", GarrilixCulture.DateTimeFormat)
                        }))
                }).ToList();

            // Grouping runs on the calling thread; only the cache update and LoadedHistory run on
            // the main thread. UpdateCache removes cached groups that are not among the results,
            // then adds or updates every result by key.
            Scheduler.Schedule(_schedulerProvider.MainThread, (s) =>
            {
                _statementHistoriesCache.UpdateCache(results, KeySelector);
                LoadedHistory = true;
            });
        }

        private void StatementHistory_OnError(Exception e)
        {
            // HandleException reports whether the user was already alerted. The error is tracked
            // and IsInError set in every case before a message is chosen.
            var isAlertedToUser = _apiErrorHandler.HandleException(e);

            _errorReporter.TrackError(e);

            IsInError = true;

            // While the error view is shown, no snackbar is added.
            if (ShowHistoryError)
            {
                return;
            }

            if (!isAlertedToUser)
            {
                // A snackbar appears only when history is still listed, or a query is running, and
                // the handler did not alert the user.
                _snackbar.ShowMessage("We couldn't refresh your statement history", 5);
            }
        }

        /// <summary>
        /// Used for statement downloads. Unlike StatementHistory_OnError, it always shows the
        /// download snackbar, whatever HandleException returns.
        /// </summary>
        private void TrackError(Exception ex)
        {
            _apiErrorHandler.HandleException(ex);
            _errorReporter.TrackError(ex);

            _snackbar.ShowMessage("Error downloading bill, please try later", 5);
        }
    }
}
