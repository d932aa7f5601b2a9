/*
 * A one-time welcome page after migration that exposes the migration content cache for binding.
 * Showing the page records in app configuration that the user has seen it. The Continue command
 * tracks the press and pushes the main page, resolved from the service locator.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using CommonServiceLocator;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Main;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Pages.Migration
{
    /// <summary>
    /// Shown once after the accounts moved to the new supplier, with the post-migration content;
    /// continuing goes to the main screen.
    /// </summary>
    public class WelcomeToVelvelioPageModel : ReactiveViewModel, IViewModel, INavigationAware
    {
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IAppConfiguration _appConfiguration;
        private readonly IView _navigationService;
        private readonly IServiceLocator _serviceLocator;

        public string Id => ViewModelLocator.WelcomeToVelvelioPageKey;

        /// <summary>
        /// Public so the view can bind the post-migration content from the cache directly.
        /// </summary>
        public IMigrationContentCache MigrationContentCache { get; }

        public ReactiveCommand<Unit, Unit> Continue { get; }

        public WelcomeToVelvelioPageModel(IErrorReporter errorReporter, IAnalyticsTracker analyticsTracker, ISchedulerProvider schedulerProvider,
            IMigrationContentCache migrationContentCache, IAppConfiguration appConfiguration, IView navigationService,
            IServiceLocator serviceLocator = null)
        {
            _analyticsTracker = analyticsTracker;
            _appConfiguration = appConfiguration;
            _navigationService = navigationService;
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;
            MigrationContentCache = migrationContentCache;

            Continue = ReactiveCommand.CreateFromTask(OnContinue, outputScheduler: schedulerProvider.MainThread);
            Continue.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        public Task OnViewAppearing()
        {
            _analyticsTracker.TrackEvent("WelcomeToVelvelio_ViewPage");
            // Marked as seen when the page appears, not when Continue is pressed, so reaching the
            // page is enough.
            _appConfiguration.UserHasSeenMigrationWelcomeToVelvelio = true;
            return Task.CompletedTask;
        }

        public Task OnViewDisappearing() => Task.CompletedTask;

        private async Task OnContinue()
        {
            _analyticsTracker.TrackEvent("WelcomeToVelvelio_Continue_Pressed");
            // The main page model is resolved from the locator at the moment of the press.
            await _navigationService.PushPage(_serviceLocator.GetInstance<MainPageModel>(), null, true, true);
        }
    }
}
