/*
 * Keeps a list of per-account migration records from a query and classifies a site against it.
 * GetMigrationStatuses refills the list. IsSiteMigrated then matches the site's account numbers
 * against those records. It sets MigrationStatus and HasActivated, copies HasActivated to the
 * content cache, and runs the cache's Load command when a matching account has migrated or is
 * migrating. GetMigrationStatuses has to run first: with an empty list, IsSiteMigrated returns
 * None. Both methods do nothing when the "MigrationCheck" toggle, which defaults to enabled, is
 * off.
 */
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Pages.SiteSelection;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Mobile.TalveTro.Services.FeatureToggles;
using RenraZo.Mobile.TalveTro.Services.Http;
using RenraZo.Mobile.TalveTro.Services.Queries;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using CommonServiceLocator;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using StringEnum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace RenraZo.Mobile.TalveTro.Services.MigrationStatus
{
    public class MigrationStatusController : ReactiveObject, IMigrationStatusController
    {
        private readonly IErrorReporter _errorReporter;
        private readonly IApiErrorHandler _apiErrorHandler;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IMigrationStatusQuery _migrationStatusQuery;
        private readonly IMigrationContentCache _migrationContentCache;
        private readonly IView _navigationService;
        private readonly IServiceLocator _serviceLocator;
        private readonly IFeatureToggles _featureToggles;
        /// <summary>
        /// Filled in place and exposed by reference through MigrationStatuses, so callers see each
        /// refresh without getting a new collection.
        /// </summary>
        private readonly List<AccountMigration> _migrationStatuses = new List<AccountMigration>();
        public ICollection<AccountMigration> MigrationStatuses { get => _migrationStatuses; }

        [Reactive]
        public AppMigrationStatus MigrationStatus { get; private set; }

        [Reactive]
        public bool HasActivated { get; private set; }

        public MigrationStatusController(
            IErrorReporter errorReporter, 
            IApiErrorHandler apiErrorHandler, 
            ISchedulerProvider schedulerProvider, 
            IAnalyticsTracker analyticsTracker,
            IMigrationStatusQuery migrationStatusQuery,
            IMigrationContentCache migrationContentCache,
            IView navigationService,
            IServiceLocator serviceLocator = null,
            IFeatureToggles featureToggles = null)
        {
            _errorReporter = errorReporter;
            _apiErrorHandler = apiErrorHandler;
            _schedulerProvider = schedulerProvider;
            _analyticsTracker = analyticsTracker;
            _migrationStatusQuery = migrationStatusQuery;
            _migrationContentCache = migrationContentCache;
            _navigationService = navigationService;
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;
            _featureToggles = featureToggles ?? _serviceLocator.GetInstance<IFeatureToggles>();
        }

        /// <summary>
        /// Returns true on success or when the toggle is off, and false when the query throws. An
        /// UnsupportedApiException is still handled and tracked before it is rethrown.
        /// </summary>
        public async Task<bool> GetMigrationStatuses()
        {
            var dataFetched = true;

            if (!_featureToggles.IsEnabled("MigrationCheck", true))
            {
                return true;
            }

            try
            {
                var accountNumbers = await _migrationStatusQuery.GetMigrationStatus();
                // Cleared only after the query returns, so a failed fetch leaves the previous
                // records in place.
                _migrationStatuses.Clear();
                _migrationStatuses.AddRange(accountNumbers);
            }
            catch (Exception ex)
            {
                dataFetched = false;
                _apiErrorHandler.HandleException(ex);
                _errorReporter.TrackError(ex);
                if (ex is UnsupportedApiException)
                {
                    throw;
                }
            }

            return dataFetched;
        }

        public AppMigrationStatus IsSiteMigrated(IEnumerable<string> siteAccountNumbers)
        {
            // Reset on every call so the result reflects only this site. Each early return below
            // therefore yields None with HasActivated false, but leaves the cache's HasActivated
            // unchanged.
            MigrationStatus = AppMigrationStatus.None;
            HasActivated = false;

            if (!_featureToggles.IsEnabled("MigrationCheck", true))
            {
                return MigrationStatus;
            }

            if (MigrationStatuses == null)
            {
                return MigrationStatus;
            }

            if (!MigrationStatuses.Any())
            {
                return MigrationStatus;
            }

            try
            {
                var migrationStatus = new List<AccountMigration>();

                // Ordinal, case-sensitive comparison. A site account number that appears twice
                // adds its records twice, which does not change the Any checks below.
                foreach (var siteAccountNumber in siteAccountNumbers)
                {
                    foreach (var account in MigrationStatuses)
                    {
                        if (string.CompareOrdinal(account.AccountNo, siteAccountNumber) == 0)
                        {
                            migrationStatus.Add(account);
                        }
                    }
                }

                // Succeeded takes precedence over InProgress: with one account Succeeded and
                // another InProgress, the result is Succeeded. If neither is present, the result
                // stays None even when an account is activated.
                var hasMigrated = migrationStatus.Any(s => s.Status == Queries.MigrationStatus.Succeeded);
                var hasMigrationInProgress = migrationStatus.Any(s => s.Status == Queries.MigrationStatus.InProgress);
                HasActivated = migrationStatus.Any(s => s.ActivationStatus);
                _migrationContentCache.HasActivated = HasActivated;

                if (hasMigrated)
                {
                    MigrationStatus = AppMigrationStatus.Succeeded;
                    // Executes the Load command once through a single-value observable;
                    // InvokeCommand skips it if the command cannot execute at that moment.
                    Observable.Return(Unit.Default)
                              .InvokeCommand(_migrationContentCache.Load);
                }
                else if (hasMigrationInProgress)
                {
                    MigrationStatus = AppMigrationStatus.InProgress;
                    Observable.Return(Unit.Default)
                              .InvokeCommand(_migrationContentCache.Load);
                }
            }
            catch (Exception ex)
            {
                // If the error handler reports the exception as handled, the site is treated as
                // Succeeded. Otherwise the status set before the failure is kept.
                if (_apiErrorHandler.HandleException(ex))
                {
                    MigrationStatus = AppMigrationStatus.Succeeded;
                }

                _errorReporter.TrackError(ex);
            }

            return MigrationStatus;
        }

        public AppMigrationStatus IsSiteMigrated(SiteViewModel site)
        {
            // A null site returns None without resetting MigrationStatus or HasActivated from an
            // earlier call.
            if (site != null)
            {
                return IsSiteMigrated(site.Accounts.Select(a => a.AccountNo));
            }

            return AppMigrationStatus.None;
        }
    }
}
