/*
 * View model for a page shown after migration, offering next-step, logout and back commands. On
 * appearing it logs an analytics event, sets HasMultipleSites from the accounts service's site
 * status and cancels smart notifications. Next step either opens an app store page, when the
 * migration content cache reports activation, or opens the cached primary call-to-action link in
 * an external browser. Logout goes through the service-status controller's mobile logon check,
 * which is handed this model as an IInterrupted whose OnServiceAvailable also runs the logout and
 * then hides the outage. Back clears the selected site before pushing the main page.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using CommonServiceLocator;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Navigation;
using RenraZo.Mobile.TalveTro.Pages.Login;
using RenraZo.Mobile.TalveTro.Pages.Main;
using RenraZo.Mobile.TalveTro.Services.AppStore;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Mobile.TalveTro.Services.PushNotifications;
using RenraZo.Mobile.TalveTro.Services.ServiceStatus;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Pages.Migration
{
    public class GoodbyePageModel : ReactiveViewModel, INavigationAware, IInterrupted
    {
        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IView _navigationService;
        private readonly IBrowser _browser;
        private readonly IServiceStatusController _serviceStatusController;
        private readonly IMigrationContentCache _migrationContentCache;
        private readonly IAccountsService _accountsService;
        private readonly IMainPageNavigation _mainPageNavigation;
        private readonly IAppConfiguration _appConfiguration;
        private readonly ISmartNotificationService _smartNotificationService;
        private readonly IServiceLocator _serviceLocator;
        private readonly bool _hasMultipleSites;

        public string Id => "GoodbyePage";

        [Reactive]
        public bool HasMultipleSites { get; protected set; }

        [ObservableAsProperty]
        public bool IsBusy { get; }

        public ReactiveCommand<Unit, Unit> NextStepCommand { get; protected set; }
        public ReactiveCommand<Unit, Unit> LogoutCommand { get; protected set; }
        public ReactiveCommand<Unit, Unit> BackCommand { get; protected set; }

        public IMigrationContentCache MigrationContentCache => _migrationContentCache;

        public GoodbyePageModel(IErrorReporter errorReporter, IAnalyticsTracker analyticsTracker, ISchedulerProvider schedulerProvider,
            IView navigationService, IBrowser browser, IServiceStatusController serviceStatusController,
            IMigrationContentCache migrationContentCache, IAccountsService accountsService, IMainPageNavigation mainPageNavigation,
            IAppConfiguration appConfiguration, ISmartNotificationService smartNotificationService, IServiceLocator serviceLocator = null)
        {
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _navigationService = navigationService;
            _browser = browser;
            _serviceStatusController = serviceStatusController;
            _migrationContentCache = migrationContentCache;
            _accountsService = accountsService;
            _mainPageNavigation = mainPageNavigation;
            _appConfiguration = appConfiguration;
            _smartNotificationService = smartNotificationService;
            // A null argument falls back to the process-wide ServiceLocator.Current;
            // LogoutPageModel, MainPageModel and IAppStore are all resolved through this field
            // only when a command needs them.
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;

            // Each command runs its task and delivers results on the main-thread scheduler;
            // exceptions from the task appear on ThrownExceptions and are sent to the error
            // reporter, instead of reaching ReactiveUI's default exception handler.
            NextStepCommand = ReactiveCommand.CreateFromTask(OnNextStep, outputScheduler: schedulerProvider.MainThread);
            NextStepCommand.ThrownExceptions.Subscribe(errorReporter.TrackError);
            LogoutCommand = ReactiveCommand.CreateFromTask(OnLogout, outputScheduler: schedulerProvider.MainThread);
            LogoutCommand.ThrownExceptions.Subscribe(errorReporter.TrackError);
            BackCommand = ReactiveCommand.CreateFromTask(OnBack, outputScheduler: schedulerProvider.MainThread);
            BackCommand.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        /// <summary>
        /// Part of the navigation contract; it does all its work synchronously and returns an
        /// already completed task.
        /// </summary>
        public Task OnViewAppearing()
        {
            // The event name tells apart users whose migration is already activated from those who
            // have not yet activated.
            var eventType = _migrationContentCache.HasActivated ? "Goodbye_ViewPage_Activated" : "Goodbye_ViewPage";
            _analyticsTracker.TrackEvent(eventType);
            var status = _accountsService.CategorizeSiteStatus();
            // Recomputed on every appearance, so returning to this page picks up the current site
            // list; only the MultipleSites category sets it to true.
            HasMultipleSites = status == SitesStatus.MultipleSites;
            _smartNotificationService.CancelSmartNotifications();
            return Task.CompletedTask;
        }

        public Task OnViewDisappearing()
        {
            return Task.CompletedTask;
        }

        private async Task OnNextStep()
        {
            // Activated users are sent to an app store page and return early, so the browser link
            // below is opened only for users who have not activated.
            if (_migrationContentCache.HasActivated)
            {
                _analyticsTracker.TrackEvent("GoodbyePage_NextStep_Pressed_Activated");
                var appStore = _serviceLocator.GetInstance<IAppStore>();
                await appStore.GoToOvoAppStore();
                return;
            }

            _analyticsTracker.TrackEvent("GoodbyePage_NextStep_Pressed");
            // The link comes from the cached migration content under PostMigration.Cta, and
            // BrowserLaunchMode.External opens it outside the app.
            await _browser.OpenAsync(MigrationContentCache.Content.PostMigration.Cta.PrimaryCtaDestination, BrowserLaunchMode.External);
        }
        private async Task OnLogout()
        {
            // DoLogout is passed as the action to run, together with this model as the
            // IInterrupted that the controller receives.
            await _serviceStatusController.PerformMobileLogonCheck(DoLogout, this);
        }

        private async Task DoLogout()
        {
            _analyticsTracker.TrackEvent("GoodbyePage_LogoutPressed");

            var logoutPageModel = _serviceLocator.GetInstance<LogoutPageModel>();
            await _navigationService.PushPage(logoutPageModel);

        }
        private async Task OnBack()
        {
            _analyticsTracker.TrackEvent("GoodbyePage_Back_Pressed");

            // Both the accounts service's selection and the persisted LastSelectedSite are cleared
            // before the main page is pushed.
            _accountsService.ClearSelectedSite();
            _appConfiguration.LastSelectedSite = null;

            var accountsPage = _serviceLocator.GetInstance<MainPageModel>();
            await _navigationService.PushPage(accountsPage);
        }

        /// <summary>
        /// Runs the same logout as the command, then hides the service outage; Unit.Default only
        /// fills the Task&lt;Unit&gt; return type.
        /// </summary>
        public async Task<Unit> OnServiceAvailable()
        {
            await DoLogout();
            await _serviceStatusController.HideServiceOutage();
            return Unit.Default;
        }
    }
}
