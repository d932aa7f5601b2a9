/*
 * Defines the four migration screen ids, a presenter holding the current carousel position, and
 * the base class for each screen. Position is reactive, so bindings follow it. MoveNext advances
 * the position but stops at the last screen. Each screen model shares the presenter and wires a
 * primary command and a link command, both sending failures to the error reporter. Subclasses
 * supply the primary action; by default the link opens the content's destination in the external
 * browser.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Pages.Migration
{
    /// <summary>
    /// Declared in carousel order; the page sorts screens by this value.
    /// </summary>
    public enum MigrationInProgressScreenId
    {
        One,
        Two,
        Three,
        Four
    }

    /// <summary>
    /// Which of the in-progress screens is on show.
    /// </summary>
    public interface IMigrationInProgressPagePresenter
    {
        int Position { get; set; }

        void MoveNext();
    }

    public class MigrationInProgressPagePresenter : ReactiveObject, IMigrationInProgressPagePresenter
    {
        /// <summary>
        /// Zero-based index of the fourth and last screen.
        /// </summary>
        private const int LastPosition = 3;

        [Reactive]
        public int Position { get; set; }

        public void MoveNext()
        {
            // Clamped at the last screen: from 1 it moves to 2, from 3 it stays at 3.
            Position = Math.Min(Position + 1, LastPosition);
        }
    }

    /// <summary>
    /// One screen of the in-progress carousel: its content and its two buttons.
    /// </summary>
    public abstract class MigrationInProgressViewModel : ReactiveObject
    {
        protected MigrationInProgressViewModel(
            IMigrationInProgressPagePresenter migrationInProgressPagePresenter,
            IErrorReporter errorReporter,
            IAnalyticsTracker analyticsTracker,
            ISchedulerProvider schedulerProvider,
            IView navigationService,
            IBrowser browser)
        {
            MigrationInProgressPagePresenter = migrationInProgressPagePresenter;
            AnalyticsTracker = analyticsTracker;
            NavigationService = navigationService;
            Browser = browser;

            PrimaryCtaCommand = ReactiveCommand.CreateFromTask(OnPrimaryCta, outputScheduler: schedulerProvider.MainThread);
            PrimaryCtaCommand.ThrownExceptions.Subscribe(errorReporter.TrackError);
            LinkCtaCommand = ReactiveCommand.CreateFromTask(OnLinkCta, outputScheduler: schedulerProvider.MainThread);
            LinkCtaCommand.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        /// <summary>
        /// Sets both the page's sort order and the template the selector picks for this screen.
        /// </summary>
        public MigrationInProgressScreenId ScreenId { get; set; }

        [Reactive]
        public MigrationInProgressModel Model { get; set; }

        public IMigrationInProgressPagePresenter MigrationInProgressPagePresenter { get; }

        public ReactiveCommand<Unit, Unit> PrimaryCtaCommand { get; }

        public ReactiveCommand<Unit, Unit> LinkCtaCommand { get; }

        protected IAnalyticsTracker AnalyticsTracker { get; }

        protected IView NavigationService { get; }

        protected IBrowser Browser { get; }

        /// <summary>
        /// Each concrete screen supplies its main button's action, which PrimaryCtaCommand runs
        /// with results on the main thread scheduler.
        /// </summary>
        protected abstract Task OnPrimaryCta();

        // By default the link opens the content's destination in the browser.
        protected virtual Task OnLinkCta() => Browser.OpenAsync(Model.Cta.LinkCtaDestination, BrowserLaunchMode.External);
    }
}
