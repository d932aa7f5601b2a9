/*
 * Handles the third page of a migration-in-progress flow by acting on the base class's two
 * call-to-action hooks. The primary action logs an analytics event, records in app configuration
 * that the user has seen the migration notice, and tells the shared presenter to advance. The link
 * action logs its own event and opens the model's link destination in an external browser.
 */
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using CommonServiceLocator;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Pages.Migration
{
    public class InProgressPageThreeViewModel : MigrationInProgressViewModel
    {
        private readonly IAppConfiguration _appConfiguration;
        private readonly IServiceLocator _serviceLocator;

        public InProgressPageThreeViewModel(
            IMigrationInProgressPagePresenter migrationInProgressPagePresenter,
            IErrorReporter errorReporter,
            IAnalyticsTracker analyticsTracker,
            ISchedulerProvider schedulerProvider,
            IView navigationService,
            IBrowser browser,
            IAppConfiguration appConfiguration,
            IServiceLocator serviceLocator = null) : base(
            migrationInProgressPagePresenter,
            errorReporter,
            analyticsTracker,
            schedulerProvider,
            navigationService,
            browser)
        {
            _appConfiguration = appConfiguration;
            // When no locator is injected, the global ServiceLocator.Current is used instead.
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;
        }

        protected override Task OnPrimaryCta()
        {
            AnalyticsTracker.TrackEvent("MigrationInProgressPageThree_PrimaryCta_Pressed");
            // The flag is stored before MoveNext, so it is already saved when the presenter
            // advances.
            _appConfiguration.UserHasSeenMigrationInProgress = true;
            MigrationInProgressPagePresenter.MoveNext();
            // All the work here is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        protected override async Task OnLinkCta()
        {
            AnalyticsTracker.TrackEvent("MigrationInProgressPageThree_LinkCta_Pressed");
            // External mode opens the URL in the system browser rather than an in-app view.
            await Browser.OpenAsync(Model.Cta.LinkCtaDestination, BrowserLaunchMode.External);
        }
    }
}
