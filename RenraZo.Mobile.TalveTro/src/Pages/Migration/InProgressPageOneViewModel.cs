/*
 * Handles the two calls to action on the first migration-in-progress page and hands its services
 * to the base view model. The primary action logs an analytics event and tells the presenter to
 * move on. The link action logs an event and opens the model's link destination in the external
 * browser.
 */
using System.Threading.Tasks;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Pages.Migration
{
    public class InProgressPageOneViewModel : MigrationInProgressViewModel
    {
        public InProgressPageOneViewModel(
            IMigrationInProgressPagePresenter migrationInProgressPagePresenter,
            IErrorReporter errorReporter,
            IAnalyticsTracker analyticsTracker,
            ISchedulerProvider schedulerProvider,
            IView navigationService,
            IBrowser browser) : base(
            migrationInProgressPagePresenter,
            errorReporter,
            analyticsTracker,
            schedulerProvider,
            navigationService,
            browser)
        {
        }

        protected override Task OnPrimaryCta()
        {
            AnalyticsTracker.TrackEvent("MigrationInProgressPageOne_PrimaryCta_Pressed");
            MigrationInProgressPagePresenter.MoveNext();

            // Both steps above run synchronously, so an already completed task is returned.
            return Task.CompletedTask;
        }

        protected override async Task OnLinkCta()
        {
            AnalyticsTracker.TrackEvent("MigrationInProgressPageOne_LinkCta_Pressed");
            // External launch mode opens the link outside the app.
            await Browser.OpenAsync(Model.Cta.LinkCtaDestination, BrowserLaunchMode.External);
        }
    }
}
