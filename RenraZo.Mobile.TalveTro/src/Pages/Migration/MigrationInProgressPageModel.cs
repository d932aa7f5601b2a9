/*
 * Drives a carousel of migration-in-progress screens. The screens live in a read-only collection
 * fed from the migration content cache's change stream; they are sorted by screen id and applied
 * on the main thread. A shared presenter tracks which screen is showing, and every appearance
 * rewinds it to the first screen. Closing records, both in app configuration and on the dashboard
 * page model, that the screens were seen, and then pops the page.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Dashboard;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Pages.Migration
{
    /// <summary>
    /// The "your account is moving" carousel, opened from the dashboard banner; its screens come
    /// from the migration content.
    /// </summary>
    public class MigrationInProgressPageModel : ReactiveViewModel, IViewModel, INavigationAware
    {
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IAppConfiguration _appConfiguration;
        private readonly IView _navigationService;
        private readonly IServiceLocator _serviceLocator;
        /// <summary>
        /// Filled by the DynamicData Bind call in the constructor and updated in place as the cache
        /// changes.
        /// </summary>
        private readonly ReadOnlyObservableCollection<MigrationInProgressViewModel> _inProgressViewModels;

        public string Id => ViewModelLocator.MigrationInProgressPageKey;

        public ReadOnlyObservableCollection<MigrationInProgressViewModel> InProgressViewModels => _inProgressViewModels;

        public IMigrationInProgressPagePresenter MigrationInProgressPagePresenter { get; }

        public ReactiveCommand<Unit, Unit> CloseCommand { get; }

        public MigrationInProgressPageModel(IErrorReporter errorReporter, IAnalyticsTracker analyticsTracker, ISchedulerProvider schedulerProvider,
            IMigrationContentCache migrationContentCache, IMigrationInProgressPagePresenter migrationInProgressPagePresenter,
            IAppConfiguration appConfiguration, IView navigationService, IServiceLocator serviceLocator = null)
        {
            _analyticsTracker = analyticsTracker;
            _appConfiguration = appConfiguration;
            _navigationService = navigationService;
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;
            MigrationInProgressPagePresenter = migrationInProgressPagePresenter;

            // Ascending screen id keeps the carousel in One to Four order whatever order the cache
            // emits. For example, items arriving as Three then One are bound as One, Three.
            migrationContentCache.InProgressViews.Connect()
                .Sort(SortExpressionComparer<MigrationInProgressViewModel>.Ascending(x => x.ScreenId))
                .ObserveOn(schedulerProvider.MainThread)
                .Bind(out _inProgressViewModels)
                .Subscribe();

            CloseCommand = ReactiveCommand.CreateFromTask(OnClose, outputScheduler: schedulerProvider.MainThread);
            CloseCommand.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        /// <summary>
        /// Closing counts as having seen the screens, so the dashboard banner stays closed.
        /// </summary>
        private async Task OnClose()
        {
            _analyticsTracker.TrackEvent("MigrationInProgress_Close_Pressed");
            // The app configuration flag and the dashboard model's flag are both set before the
            // page pops. The dashboard model is resolved from the locator.
            _appConfiguration.UserHasSeenMigrationInProgress = true;
            _serviceLocator.GetInstance<DashboardPageModel>().MigrationInProgressClosed = true;
            await _navigationService.PopPage();
        }

        public Task OnViewAppearing()
        {
            _analyticsTracker.TrackEvent("MigrationInProgress_ViewPage");
            // Each appearance restarts at the first screen, even if the user last left on a later
            // one.
            MigrationInProgressPagePresenter.Position = 0;
            return Task.CompletedTask;
        }

        public Task OnViewDisappearing() => Task.CompletedTask;
    }
}
