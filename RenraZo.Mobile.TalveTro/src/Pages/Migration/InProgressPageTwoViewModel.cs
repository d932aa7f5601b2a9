/*
 * Supplies the second page of the migration progress flow. It hands every dependency unchanged to
 * the shared base view model and overrides only the primary action, which logs an analytics event
 * and then asks the presenter to advance.
 */
using System.Threading.Tasks;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Pages.Migration
{
    public class InProgressPageTwoViewModel : MigrationInProgressViewModel
    {
        public InProgressPageTwoViewModel(IMigrationInProgressPagePresenter migrationInProgressPagePresenter,
                                          IErrorReporter errorReporter,
                                          IAnalyticsTracker analyticsTracker,
                                          ISchedulerProvider schedulerProvider,
                                          IView navigationService,
                                          IBrowser browser)
            : base(migrationInProgressPagePresenter,
                   errorReporter,
                   analyticsTracker,
                   schedulerProvider,
                   navigationService,
                   browser)
        {
        }

        /// <summary>
        /// The event is tracked before MoveNext, so the press is logged even if advancing throws.
        /// Nothing is awaited, so an already completed task is returned.
        /// </summary>
        protected override Task OnPrimaryCta()
        {
            AnalyticsTracker.TrackEvent("MigrationInProgressPageTwo_PrimaryCta_Pressed");
            MigrationInProgressPagePresenter.MoveNext();
            return Task.CompletedTask;
        }
    }
}
