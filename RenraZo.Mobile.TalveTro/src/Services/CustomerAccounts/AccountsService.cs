/*
 * Fetches the customer's sites through the sites query, turns each into a site view model with its
 * accounts and migration state, and spreads them across four caches keyed by site id. A site goes
 * to the inactive cache when every account is inactive, and otherwise by its migration status, so
 * each answer puts a site in exactly one cache. Load and Refresh share one result handler, and
 * after every answer or failure LoadingNotifications fires on the main thread. SelectedSite drives
 * the account-derived properties; choosing another site stores its id in configuration and resets
 * site data through the cache controller. A user-data reset empties all four caches and the
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CommonServiceLocator;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.FullscreenError;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Pages.SiteSelection;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.MigrationStatus;
using RenraZo.Mobile.TalveTro.Services.Queries;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Services.CustomerAccounts
{
    /// <summary>
    /// Holds the customer's sites, sorted into active, moving, moved and inactive, and the site
    /// the app is showing. The selection survives a restart through LastSelectedSite.
    /// </summary>
    public class AccountsService : ReactiveObject, IAccountsService
    {
        /// <summary>
        /// The key handed to the sites query for both Get and Refresh.
        /// </summary>
        private const string CacheKey = "customer-info/sites";

        private readonly IErrorReporter _errorReporter;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly ICustomerSitesQuery _customerSitesQuery;
        private readonly IMigrationStatusController _migrationStatusController;
        private readonly IAppConfiguration _appConfiguration;
        private readonly ICacheController _cacheController;
        private readonly IApiErrorHandler _apiErrorHandler;
        private readonly IView _navigationService;
        private readonly IServiceLocator _serviceLocator;
        private readonly Subject<SitesLoaded> _loadingNotifications = new Subject<SitesLoaded>();
        private readonly Subject<SitesDataError> _sitesErrorNotifications = new Subject<SitesDataError>();

        /// <summary>
        /// Keying by SiteId lets a later answer update an existing row in place instead of adding a
        /// duplicate.
        /// </summary>
        public SourceCache<SiteViewModel, string> CustomerActiveSitesCache { get; } = new SourceCache<SiteViewModel, string>(s => s.SiteId);
        public SourceCache<SiteViewModel, string> CustomerMigrationInProgressSitesCache { get; } = new SourceCache<SiteViewModel, string>(s => s.SiteId);
        public SourceCache<SiteViewModel, string> CustomerMigratedSitesCache { get; } = new SourceCache<SiteViewModel, string>(s => s.SiteId);
        public SourceCache<SiteViewModel, string> CustomerInactiveSitesCache { get; } = new SourceCache<SiteViewModel, string>(s => s.SiteId);

        [Reactive]
        public SiteViewModel SelectedSite { get; private set; }

        [ObservableAsProperty]
        public bool IsBusy { get; }

        public ReactiveCommand<Unit, ICollection<Site>> Load { get; }
        public ReactiveCommand<Unit, ICollection<Site>> Refresh { get; }

        public IObservable<SitesLoaded> LoadingNotifications => _loadingNotifications;
        public IObservable<SitesDataError> SitesErrorNotifications => _sitesErrorNotifications;

        public IEnumerable<SiteViewModel> AllActiveSites => CustomerActiveSitesCache.Items;

        /// <summary>
        /// Includes inactive accounts too, unlike SmartAccounts and ActiveLegacyAccounts.
        /// </summary>
        public string[] Accounts => SelectedSite?.Accounts?.Select(a => a.AccountNo).ToArray() ?? Array.Empty<string>();

        /// <summary>
        /// Any smart status other than Smart counts as legacy, including SmartEligible, which
        /// ToSiteViewModel uses when the status is missing.
        /// </summary>
        public AccountViewModel[] ActiveLegacyAccounts => ActiveAccounts.Where(a => a.Smart != SmartStatus.Smart).ToArray();

        public string[] SmartAccounts => ActiveAccounts.Where(a => a.Smart == SmartStatus.Smart).Select(a => a.AccountNo).ToArray();

        public EnergyUsageTypes EnergyUsage
        {
            get
            {
                // With no active smart accounts the answer is LegacyOnly even when there are no
                // active accounts or no site at all. One active smart account plus one active
                // legacy account gives Both.
                if (SmartAccounts.Length == 0)
                    return EnergyUsageTypes.LegacyOnly;
                return ActiveLegacyAccounts.Length == 0 ? EnergyUsageTypes.SmartOnly : EnergyUsageTypes.Both;
            }
        }

        private IEnumerable<AccountViewModel> ActiveAccounts =>
            SelectedSite?.Accounts?.Where(a => a.IsActive) ?? Enumerable.Empty<AccountViewModel>();

        /// <summary>
        /// The order is active, then migrating, then migrated, then inactive. SiteSelected and
        /// CategorizeSiteStatus search all four, so inactive sites are counted and can be selected.
        /// </summary>
        private IEnumerable<SiteViewModel> AllSites =>
            CustomerActiveSitesCache.Items
                .Concat(CustomerMigrationInProgressSitesCache.Items)
                .Concat(CustomerMigratedSitesCache.Items)
                .Concat(CustomerInactiveSitesCache.Items);

        public AccountsService(IErrorReporter errorReporter, ISchedulerProvider schedulerProvider, ICustomerSitesQuery customerSitesQuery,
            IMigrationStatusController migrationStatusController, IAppConfiguration appConfiguration, ICacheController cacheController,
            IApiErrorHandler apiErrorHandler, IView navigationService, IServiceLocator serviceLocator = null)
        {
            _errorReporter = errorReporter;
            _schedulerProvider = schedulerProvider;
            _customerSitesQuery = customerSitesQuery;
            _migrationStatusController = migrationStatusController;
            _appConfiguration = appConfiguration;
            _cacheController = cacheController;
            _apiErrorHandler = apiErrorHandler;
            _navigationService = navigationService;
            // The locator resolves the full-screen error page model; a caller may inject its own.
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;

            // IsBusy mirrors the sites query's busy flag on the main thread, starting as false.
            this.WhenAnyValue(x => x._customerSitesQuery.IsBusy)
                .ObserveOn(_schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.IsBusy, false, _schedulerProvider.MainThread);

            // Both commands are disabled while the query is busy, so Load and Refresh do not
            // overlap through this service.
            var canLoad = this.WhenAnyValue(x => x.IsBusy).Select(x => !x);

            // Get may answer twice (the stored sites, then the fetched ones); each answer is
            // applied. A failed first load opens the full-screen error, a failed refresh only
            // notifies.
            Load = ReactiveCommand.CreateFromObservable(() => _customerSitesQuery.GetSites(CacheKey), canLoad, _schedulerProvider.ThreadPool);
            Load.Subscribe(Sites_OnNext);
            Load.ThrownExceptions.Subscribe(e => Sites_OnError(e, true));

            Refresh = ReactiveCommand.CreateFromObservable(() => _customerSitesQuery.RefreshSites(CacheKey), canLoad, _schedulerProvider.ThreadPool);
            Refresh.Subscribe(Sites_OnNext);
            Refresh.ThrownExceptions.Subscribe(e => Sites_OnError(e, false));

            // Only user resets clear the sites. A site reset, which SiteSelected itself triggers,
            // leaves the list and the selection in place.
            _cacheController.ResetUserDataNotifications.ObserveOn(_schedulerProvider.MainThread).Subscribe(_ => Clear());
        }

        public void SiteSelected(string siteId)
        {
            var site = AllSites.FirstOrDefault(s => s.SiteId == siteId);
            // An unknown id, or the site already selected, returns without storing the id or
            // resetting site data.
            if (site == null || site == SelectedSite)
                return;

            SelectedSite = site;
            _appConfiguration.LastSelectedSite = siteId;
            // SelectedSite and the stored id are set before the reset, so anything reacting to the
            // reset already sees the new site.
            _cacheController.ResetSiteData();
        }

        public void ClearSelectedSite()
        {
            // LastSelectedSite stays stored, so the next load's SelectSite picks that site again
            // when it is still present.
            SelectedSite = null;
        }

        public ServiceType GetServiceType(string accountNo)
        {
            // Gives Unknown when no site is selected or the number is not among its accounts.
            return SelectedSite?.Accounts?.FirstOrDefault(a => a.AccountNo == accountNo)?.Service ?? ServiceType.Unknown;
        }

        public SitesStatus CategorizeSiteStatus()
        {
            // Counts sites in all four caches, inactive ones included.
            switch (AllSites.Count())
            {
                case 0:
                    return SitesStatus.NoSites;
                case 1:
                    return SitesStatus.SingleSite;
                default:
                    return SitesStatus.MultipleSites;
            }
        }

        private void Clear()
        {
            // This runs on the main thread and leaves LastSelectedSite untouched.
            SelectedSite = null;
            CustomerActiveSitesCache.Clear();
            CustomerMigrationInProgressSitesCache.Clear();
            CustomerMigratedSitesCache.Clear();
            CustomerInactiveSitesCache.Clear();
        }

        private void Sites_OnNext(ICollection<Site> sites)
        {
            List<SiteViewModel> siteViewModels;
            try
            {
                // Mapping runs on the thread pool. A failure here is reported as a refresh failure
                // even when Load produced the answer, so it notifies but never opens the
                // full-screen error page.
                siteViewModels = sites.Select(ToSiteViewModel).ToList();
            }
            catch (Exception e)
            {
                Sites_OnError(e, false);
                return;
            }

            // Every cache change and the selection happen on the main thread, where bound views
            // observe them.
            _schedulerProvider.MainThread.Schedule(() =>
            {
                // A site whose accounts are all closed is inactive whatever its migration state.
                var inactive = siteViewModels.Where(s => s.Accounts.All(a => a.Status == AccountStatus.Inactive)).ToList();
                // Except compares the same instances that inactive was built from, so each site
                // ends up in exactly one of the two lists.
                var current = siteViewModels.Except(inactive).ToList();
                CacheExtensions.UpdateCache(CustomerInactiveSitesCache, inactive, KeyOf);
                // The three filters cover every AppMigrationStatus value, so each current site
                // lands in exactly one of these caches.
                CacheExtensions.UpdateCache(CustomerActiveSitesCache, current.Where(s => s.MigrationStatus == AppMigrationStatus.None).ToList(), KeyOf);
                CacheExtensions.UpdateCache(CustomerMigrationInProgressSitesCache, current.Where(s => s.MigrationStatus == AppMigrationStatus.InProgress).ToList(), KeyOf);
                CacheExtensions.UpdateCache(CustomerMigratedSitesCache, current.Where(s => s.MigrationStatus == AppMigrationStatus.Succeeded).ToList(), KeyOf);

                // Selection runs after the caches are filled and before LoadingNotifications, so
                // listeners see the chosen site.
                SelectSite(siteViewModels);
                // With no sites there is nothing to go on to: only the error page shows.
                _loadingNotifications.OnNext(new SitesLoaded { IsErrored = siteViewModels.Count == 0 });

                if (siteViewModels.Count == 0)
                    ShowFullscreenError(FullscreenErrorType.NoSites);
            });
        }

        /// <summary>
        /// Keeps the shown site (its fresh copy), else the one stored from the last run, else the
        /// only site; with several sites and none stored nothing is selected, so the user picks.
        /// </summary>
        private void SelectSite(IList<SiteViewModel> sites)
        {
            // For example, with three sites, no site shown and a stored id that matches none of
            // them, nothing is selected. With one site, that site is selected whatever id was
            // stored.
            var siteId = SelectedSite?.SiteId ?? _appConfiguration.LastSelectedSite;
            var site = sites.FirstOrDefault(s => s.SiteId == siteId) ?? (sites.Count == 1 ? sites[0] : null);

            // SelectedSite is replaced even when the id is unchanged, swapping in the fresh
            // instance, and unlike SiteSelected this never resets site data.
            SelectedSite = site;
            if (site != null)
                _appConfiguration.LastSelectedSite = site.SiteId;
        }

        private static string KeyOf(SiteViewModel site) => site.SiteId;

        private SiteViewModel ToSiteViewModel(Site site)
        {
            // Missing values fall back to defaults. A missing account status becomes Inactive, so
            // a site whose accounts all lack a status is filed as inactive. A debit of 12.5
            // becomes "-12.50", a credit of 3 becomes "3.00", and no amount gives null.
            var accounts = (site.Accounts ?? new List<SiteAccount>()).Select(a => new AccountViewModel
            {
                AccountNo = a.AccountNo,
                Service = a.ServiceType ?? ServiceType.Unknown,
                // Signed, invariant: a debit (money owed) is negative.
                Balance = a.Balance?.BalanceAmount is double amount
                    ? (a.Balance.BalanceType == BalanceType.Debit ? -amount : amount).ToString("0.00", CultureInfo.InvariantCulture)
                    : null,
                Smart = a.SmartStatus ?? SmartStatus.SmartEligible,
                SmartEligible = a.SmartEligible ?? false,
                Status = a.AccountStatus ?? AccountStatus.Inactive,
                ReadingFrequency = a.ReadingFrequency ?? AccountMaximumReadingFrequency.Monthly
            });

            var siteViewModel = new SiteViewModel
            {
                SiteId = site.SiteId,
                FullAddress = site.FullAddress,
                DisplayAddress = site.DisplayAddress,
                DisplayPostcode = site.DisplayPostcode,
                Accounts = new ObservableCollection<AccountViewModel>(accounts)
            };
            // The migration status is set after the view model is built because IsSiteMigrated
            // takes the whole site.
            siteViewModel.MigrationStatus = _migrationStatusController.IsSiteMigrated(siteViewModel);
            return siteViewModel;
        }

        private void Sites_OnError(Exception e, bool isFirstLoad)
        {
            _errorReporter.TrackError(e);
            var handled = _apiErrorHandler.HandleException(e);

            _schedulerProvider.MainThread.Schedule(() =>
            {
                // IsErrored true lets anyone waiting on LoadingNotifications stop waiting after a
                // failure as well as after a success.
                _loadingNotifications.OnNext(new SitesLoaded { IsErrored = true });
                _sitesErrorNotifications.OnNext(new SitesDataError { Handled = handled });

                // Only an unhandled failure of the first load opens the retry page; refresh
                // failures and handled errors only notify.
                if (isFirstLoad && !handled)
                    ShowFullscreenError(FullscreenErrorType.RetryAccountInfo);
            });
        }

        private void ShowFullscreenError(FullscreenErrorType errorType)
        {
            var fullscreenError = _serviceLocator.GetInstance<FullscreenErrorPageModel>();
            fullscreenError.SetErrorType(errorType);
            // When the page model reports it is already shown, only its error type changes and no
            // second modal is pushed.
            if (!fullscreenError.IsShown)
                _navigationService.PushModal(fullscreenError).SubscribeSafeErrorReporting();
        }
    }
}
