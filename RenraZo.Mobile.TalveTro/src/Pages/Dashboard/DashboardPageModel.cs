/*
 * Drives the home tab from several sources. The selected site from the accounts service feeds the
 * address, postcode, multi-site and migration properties. The alerts cache's list is filtered,
 * mapped into summary cards and bound to _summaries. The busy and error flags of the child balance
 * and tariff models and of the caches combine into the placeholder, error and IsRefreshing
 * properties. Data is loaded only through LoadData, which fires Load or Refresh on the alerts
 * cache, the tariff cache and the balance summary together. Appearing, site reset notifications
 * and app resume all lead there; resume stops doing so after SuspendLifecycleMonitoring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Extensions;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Migration;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Pages.SiteSelection;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Mobile.TalveTro.Services.MigrationStatus;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    /// <summary>
    /// The home tab: the selected site, its alerts as summary cards, balances, tariffs and the
    /// banners. It loads on appearing, reloads on a site change and refreshes when the app
    /// resumes, until SuspendLifecycleMonitoring.
    /// </summary>
    public class DashboardPageModel : ReactiveViewModel, IViewModel, INavigationAware
    {
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IAccountsService _accountsService;
        private readonly IAlertsCache _alertsCache;
        private readonly ITariffDetailsCache _tariffDetailsCache;
        private readonly IAppConfiguration _appConfiguration;
        private readonly IView _navigationService;
        private readonly IBrowser _browser;
        private readonly IServiceLocator _serviceLocator;
        /// <summary>
        /// Only the Bind pipeline over the alerts cache writes to this collection; its Count feeds
        /// the summary placeholder and error flags.
        /// </summary>
        private readonly ObservableCollectionExtended<SummaryItem> _summaries = new ObservableCollectionExtended<SummaryItem>();
        /// <summary>
        /// Held so that SuspendLifecycleMonitoring can stop resume refreshes; the other
        /// subscriptions are never disposed.
        /// </summary>
        private IDisposable _lifecycleSubscription;

        /// <summary>
        /// The page key under which ViewModelLocator knows this page model.
        /// </summary>
        public string Id => ViewModelLocator.DashboardPageKey;

        public IMigrationContentCache MigrationContentCache { get; }
        public AccountBalanceSummaryViewModel AccountBalanceSummary { get; }
        public TariffSummaryViewModel TariffSummary { get; }
        public PromotionViewModel PromotionViewModel { get; }
        public RateTheAppViewModel RateTheAppViewModel { get; }

        public IEnumerable<SummaryItem> Summaries => _summaries;
        public IEnumerable<QuicklinkViewModel> Quicklinks { get; }

        /// <summary>
        /// Grey rows shown in place of a card while it loads.
        /// </summary>
        public IEnumerable<int> PlaceholderSummaries { get; } = Enumerable.Range(0, 2).ToList();

        /// <summary>
        /// Closing the banner hides it for this model's lifetime only; the stored
        /// UserHasSeenMigrationInProgress flag is separate.
        /// </summary>
        [Reactive] public bool MigrationInProgressClosed { get; set; }
        [Reactive] public string WelcomeGreeting { get; set; }

        [ObservableAsProperty] public string CurrentSiteAddress { get; }
        [ObservableAsProperty] public string CurrentSitePostcode { get; }
        [ObservableAsProperty] public bool HasMultipleSites { get; }
        [ObservableAsProperty] public bool MigrationInProgress { get; }
        [ObservableAsProperty] public bool IsRefreshing { get; }
        [ObservableAsProperty] public bool ShowSummaries { get; }
        [ObservableAsProperty] public bool ShowSummaryPlaceHolder { get; }
        [ObservableAsProperty] public bool ShowAlertError { get; }
        [ObservableAsProperty] public bool ShowAccountBalancesPlaceHolder { get; }
        [ObservableAsProperty] public bool ShowAccountBalancesError { get; }
        [ObservableAsProperty] public bool ShowTariff { get; }
        [ObservableAsProperty] public bool ShowTariffPlaceHolder { get; }
        [ObservableAsProperty] public bool ShowTariffError { get; }
        [ObservableAsProperty] public bool ShowRateTheApp { get; }

        public ReactiveCommand<Unit, Unit> Refresh { get; }
        public ReactiveCommand<Unit, Unit> SwitchSite { get; }
        public ReactiveCommand<Unit, Unit> ViewInProgress { get; }
        public ReactiveCommand<string, Unit> ViewQuicklink { get; }

        public DashboardPageModel(IErrorReporter errorReporter, IAnalyticsTracker analyticsTracker, ISchedulerProvider schedulerProvider,
            IAccountsService accountsService, IAlertsCache alertsCache, ITariffDetailsCache tariffDetailsCache, ICacheController cacheController,
            IMigrationContentCache migrationContentCache, IApplicationLifecycleObserver applicationLifecycleObserver, IAppConfiguration appConfiguration,
            IView navigationService, AccountBalanceSummaryViewModel accountBalanceSummary, TariffSummaryViewModel tariffSummary,
            PromotionViewModel promotionViewModel, RateTheAppViewModel rateTheAppViewModel, IBrowser browser, IServiceLocator serviceLocator = null)
        {
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _accountsService = accountsService;
            _alertsCache = alertsCache;
            _tariffDetailsCache = tariffDetailsCache;
            _appConfiguration = appConfiguration;
            _navigationService = navigationService;
            _browser = browser;
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;
            MigrationContentCache = migrationContentCache;
            AccountBalanceSummary = accountBalanceSummary;
            TariffSummary = tariffSummary;
            PromotionViewModel = promotionViewModel;
            RateTheAppViewModel = rateTheAppViewModel;
            // A link whose configured URL is null or empty is dropped. The list is built once, so
            // configuration read later does not change it.
            Quicklinks = new[]
            {
                new QuicklinkViewModel { Title = "Make a payment", Url = appConfiguration.MakeAPaymentUrl, IconSource = "make_payment" },
                new QuicklinkViewModel { Title = "Contact us", Url = appConfiguration.ContactUsUrl, IconSource = "contact_us" }
            }.Where(q => !string.IsNullOrEmpty(q.Url)).ToList();

            // Emits the current site on subscription and again each time the accounts service
            // notifies a change to SelectedSite.
            var site = this.WhenAnyValue(x => x._accountsService.SelectedSite);
            site.Select(s => s?.DisplayAddress).ToPropertyEx(this, x => x.CurrentSiteAddress, false, _schedulerProvider.MainThread);
            site.Select(s => s?.DisplayPostcode).ToPropertyEx(this, x => x.CurrentSitePostcode, false, _schedulerProvider.MainThread);
            // Recomputed only when SelectedSite changes, not when the site list itself changes.
            site.Select(_ => _accountsService.CategorizeSiteStatus() == SitesStatus.MultipleSites)
                .ToPropertyEx(this, x => x.HasMultipleSites, false, _schedulerProvider.MainThread);
            // UserHasSeenMigrationInProgress is read inside the selector, so a change to it alone
            // does not re-evaluate the property; only a status change or a change to
            // MigrationInProgressClosed does. Example: status InProgress, not closed and not seen
            // gives true.
            this.WhenAnyValue(x => x._accountsService.SelectedSite.MigrationStatus, x => x.MigrationInProgressClosed,
                    (status, closed) => status == AppMigrationStatus.InProgress && !closed && !_appConfiguration.UserHasSeenMigrationInProgress)
                .ToPropertyEx(this, x => x.MigrationInProgress, false, _schedulerProvider.MainThread);

            // One card per alert, the action card when the alert offers an action.
            _alertsCache.Alerts.Connect()
                .Filter(a => ToSummaryType(a) != null)
                .Transform(ToSummary)
                .ObserveOn(_schedulerProvider.MainThread)
                .Bind(_summaries)
                .Subscribe();

            // Grey cards show only while alerts load with no cards present. A refresh that already
            // has cards keeps them visible instead.
            this.WhenAnyValue(x => x._alertsCache.IsBusy, x => x._summaries.Count, (busy, count) => busy && count == 0)
                .ToPropertyEx(this, x => x.ShowSummaryPlaceHolder, false, _schedulerProvider.MainThread);
            this.WhenAnyValue(x => x._summaries.Count, count => count > 0)
                .ToPropertyEx(this, x => x.ShowSummaries, false, _schedulerProvider.MainThread);
            // The alert error shows only when there are no cards to fall back on.
            this.WhenAnyValue(x => x._alertsCache.IsAlertInError, x => x._summaries.Count, (error, count) => error && count == 0)
                .ToPropertyEx(this, x => x.ShowAlertError, false, _schedulerProvider.MainThread);
            // The balance placeholder and error use the child model's flags, while the tariff ones
            // below use the tariff cache's IsBusy and IsTariffInError directly.
            this.WhenAnyValue(x => x.AccountBalanceSummary.IsBusy, x => x.AccountBalanceSummary.ShowBalances, (busy, shown) => busy && !shown)
                .ToPropertyEx(this, x => x.ShowAccountBalancesPlaceHolder, false, _schedulerProvider.MainThread);
            this.WhenAnyValue(x => x.AccountBalanceSummary.IsInError, x => x.AccountBalanceSummary.ShowBalances, (error, shown) => error && !shown)
                .ToPropertyEx(this, x => x.ShowAccountBalancesError, false, _schedulerProvider.MainThread);
            this.WhenAnyValue(x => x.TariffSummary.ShowTariff)
                .ToPropertyEx(this, x => x.ShowTariff, false, _schedulerProvider.MainThread);
            this.WhenAnyValue(x => x._tariffDetailsCache.IsBusy, x => x.TariffSummary.ShowTariff, (busy, shown) => busy && !shown)
                .ToPropertyEx(this, x => x.ShowTariffPlaceHolder, false, _schedulerProvider.MainThread);
            this.WhenAnyValue(x => x._tariffDetailsCache.IsTariffInError, x => x.TariffSummary.ShowTariff, (error, shown) => error && !shown)
                .ToPropertyEx(this, x => x.ShowTariffError, false, _schedulerProvider.MainThread);
            this.WhenAnyValue(x => x.RateTheAppViewModel.IsIntermittentVisible)
                .ToPropertyEx(this, x => x.ShowRateTheApp, false, _schedulerProvider.MainThread);

            // LoadData only starts the three loads and returns, so this command completes at once.
            // IsRefreshing therefore follows the busy flags rather than the command's execution.
            Refresh = ReactiveCommand.Create(() => LoadData(true), outputScheduler: _schedulerProvider.MainThread);
            Refresh.ThrownExceptions.Subscribe(errorReporter.TrackError);
            // True while any of the three sources is loading, which keeps the pull-to-refresh
            // indicator up until the slowest one finishes.
            this.WhenAnyValue(x => x._alertsCache.IsBusy, x => x._tariffDetailsCache.IsBusy, x => x.AccountBalanceSummary.IsBusy,
                    (alerts, tariffs, balances) => alerts || tariffs || balances)
                .ToPropertyEx(this, x => x.IsRefreshing, false, _schedulerProvider.MainThread);

            SwitchSite = ReactiveCommand.CreateFromTask(OnSwitchSite, outputScheduler: _schedulerProvider.MainThread);
            SwitchSite.ThrownExceptions.Subscribe(errorReporter.TrackError);
            ViewInProgress = ReactiveCommand.CreateFromTask(OnViewInProgress, outputScheduler: _schedulerProvider.MainThread);
            ViewInProgress.ThrownExceptions.Subscribe(errorReporter.TrackError);
            ViewQuicklink = ReactiveCommand.CreateFromTask<string>(OnViewQuicklink, outputScheduler: _schedulerProvider.MainThread);
            ViewQuicklink.ThrownExceptions.Subscribe(errorReporter.TrackError);

            // A site reset either pushes the goodbye page or reloads from cache; ShowSite errors
            // go to the error reporter instead of ending the subscription.
            cacheController.ResetSiteDataNotifications.ObserveOn(_schedulerProvider.MainThread).SubscribeAsync(ShowSite, errorReporter.TrackError);
            // Each resume forces a refresh of all three sources, as a pull-to-refresh does.
            _lifecycleSubscription = applicationLifecycleObserver.LifecycleNotifications
                .Where(e => e == LifecycleEvent.Resumed)
                .ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(_ => LoadData(true));
        }

        /// <summary>
        /// The main screen is going away: resumes no longer refresh this tab.
        /// </summary>
        public void SuspendLifecycleMonitoring()
        {
            // Setting the field to null makes a second call harmless.
            _lifecycleSubscription?.Dispose();
            _lifecycleSubscription = null;
        }

        public async Task OnViewAppearing()
        {
            _analyticsTracker.TrackEvent("Dashboard_ViewPage");
            // Hours 0 to 11 give morning, 12 to 17 give afternoon and 18 to 23 give evening; for
            // example, 17:59 gives Good afternoon.
            WelcomeGreeting = DateTime.Now.Hour < 12 ? "Good morning" : DateTime.Now.Hour < 18 ? "Good afternoon" : "Good evening";
            // Re-evaluated on every appearance, not only once at construction.
            PromotionViewModel.SetShouldShowPromotion();

            var site = _accountsService.SelectedSite;
            // With no site selected, nothing loads here.
            if (site == null)
            {
                // Several sites and none chosen yet: the user picks one first.
                if (_accountsService.CategorizeSiteStatus() == SitesStatus.MultipleSites)
                    await OnSwitchSite();
                return;
            }

            // Load, not Refresh, is used on appearing; pull-to-refresh and resume force a refresh.
            await ShowSite();
        }

        public Task OnViewDisappearing() => Task.CompletedTask;

        /// <summary>
        /// A site whose accounts have moved has only the goodbye page; any other site's data is loaded.
        /// </summary>
        private async Task ShowSite()
        {
            // Compares with a null-safe read, so a null site falls through to LoadData, which then
            // returns without loading.
            if (_accountsService.SelectedSite?.MigrationStatus == AppMigrationStatus.Succeeded)
                await _navigationService.PushPage(_serviceLocator.GetInstance<GoodbyePageModel>(), null, true, true);
            else
                LoadData(false);
        }

        private void LoadData(bool refresh)
        {
            // Guards the resume and Refresh paths, which can run before any site has been chosen.
            if (_accountsService.SelectedSite == null)
                return;

            // InvokeCommand respects each command's CanExecute, so a source that is already
            // loading skips this call. The three loads start independently and none waits for
            // another.
            Observable.Return(Unit.Default).InvokeCommand(refresh ? _alertsCache.Refresh : _alertsCache.Load);
            Observable.Return(Unit.Default).InvokeCommand(refresh ? _tariffDetailsCache.Refresh : _tariffDetailsCache.Load);
            Observable.Return(Unit.Default).InvokeCommand(refresh ? AccountBalanceSummary.Refresh : AccountBalanceSummary.Load);
        }

        private async Task OnSwitchSite()
        {
            _analyticsTracker.TrackEvent("Dashboard_SwitchSite");
            // Shown modally; a chosen site comes back here through the site reset notification
            // rather than through this await.
            await _navigationService.PushModal(_serviceLocator.GetInstance<SiteSelectionPageModel>());
        }

        private async Task OnViewInProgress()
        {
            _analyticsTracker.TrackEvent("Dashboard_ViewMigrationInProgress");
            await _navigationService.PushPage(_serviceLocator.GetInstance<MigrationInProgressPageModel>());
        }

        private async Task OnViewQuicklink(string url)
        {
            _analyticsTracker.TrackEvent("Dashboard_QuicklinkClicked");
            // The URL is the command parameter and opens in the external browser, outside the app.
            await _browser.OpenAsync(url, BrowserLaunchMode.External);
        }

        /// <summary>
        /// Returns null for any other alert type. The Filter in the constructor relies on this to
        /// drop those alerts before ToSummary runs. A null CallToActionEnabled counts as no action;
        /// for example, a Payment alert with true gives SummaryPaymentsAction.
        /// </summary>
        private static Type ToSummaryType(AlertViewModel alert)
        {
            var withAction = alert.CallToActionEnabled == true;
            switch (alert.AlertType)
            {
                case AlertType.Billing:
                case AlertType.StatementsAlert:
                    return withAction ? typeof(SummaryBillingAction) : typeof(SummaryBilling);
                case AlertType.MeterReminder:
                    return withAction ? typeof(SummaryMeterReadingAction) : typeof(SummaryMeterReading);
                case AlertType.Payment:
                case AlertType.BalanceReminder:
                    return withAction ? typeof(SummaryPaymentsAction) : typeof(SummaryPayments);
                case AlertType.DirectDebitAmount:
                    return withAction ? typeof(SummaryDirectDebitReviewAction) : typeof(SummaryDirectDebitReview);
                case AlertType.Tariff:
                    return withAction ? typeof(SummaryTariffAction) : typeof(SummaryTariff);
                default:
                    return null;
            }
        }

        private SummaryItem ToSummary(AlertViewModel alert)
        {
            // Runs only after the filter, so the type is never null here. The locator must return
            // a SummaryItem for it, and each alert gets its own resolved instance.
            var summary = (SummaryItem)_serviceLocator.GetInstance(ToSummaryType(alert));
            summary.Alert = alert;
            return summary;
        }
    }
}
