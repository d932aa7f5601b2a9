/*
 * Drives the final first-run screen: appearing logs a page view and clears the digital-meters
 * acknowledgement, and the LetsGo command finishes onboarding. Pressing it records analytics,
 * saves the first-run flags and waits for the first-run service. The startup coordinator then
 * monitors connectivity and loads sites, with this model as the listener. The coordinator is given
 * this model's dialog presenter before that work starts.
 */
using System;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.FirstRun;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials;

namespace RenraZo.Mobile.TalveTro.Pages.Login
{
    public class FirstRunCompletePageModel : ReactiveViewModel, INavigationAware, ISitesLoadedListener
    {
        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IFirstRunService _firstRunService;
        private readonly RenraZo.Mobile.TalveTro.Services.Configuration.IAppConfiguration _appConfiguration;
        private readonly IStartupCoordinator _startupCoordinator;
        private readonly IStateAwareDialogs _dialogs;

        public string Id => "FirstRunCompletePage";
        public bool IsCompleted { get; set; }

        public ReactiveCommand<Unit, Unit> LetsGo { get; }

        public FirstRunCompletePageModel(IErrorReporter errorReporter, IAnalyticsTracker analyticsTracker, ISchedulerProvider schedulerProvider,
            IFirstRunService firstRunService, RenraZo.Mobile.TalveTro.Services.Configuration.IAppConfiguration appConfiguration,
            IStartupCoordinator startupCoordinator, IStateAwareDialogs dialogs)
        {
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _firstRunService = firstRunService;
            _appConfiguration = appConfiguration;
            _startupCoordinator = startupCoordinator;
            _dialogs = dialogs;

            // Results are delivered on the main-thread scheduler, and exceptions thrown by the
            // task go to the error reporter through ThrownExceptions instead of escaping the
            // command.
            LetsGo = ReactiveCommand.CreateFromTask(ExecuteLetsGo, outputScheduler: schedulerProvider.MainThread);
            LetsGo.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        public Task OnViewAppearing()
        {
            _analyticsTracker.TrackEvent("LetsGo_ViewPage");
            // Reset each time the page appears, so an earlier acknowledgement does not carry over
            // past this screen.
            _appConfiguration.UserAcknowledgedDigitalMetersOnly = false;
            return Task.CompletedTask;
        }

        public void OnDisconnect()
        {
            _startupCoordinator.OnDisconnect();
        }

        public Task OnViewDisappearing()
        {
            return Task.CompletedTask;
        }

        private async Task<Unit> OnLetsGo()
        {
            // Assigned first so that anything the coordinator shows during site loading uses this
            // page's presenter.
            _startupCoordinator.DialogPresenter = this.DialogPresenter;
            // Make sure we send the users subject Id if they have opted out
            if(_appConfiguration.UserOptedInToAnalytics == false)
            {
                _analyticsTracker.SendSubjectId();
            }
            _analyticsTracker.TrackEvent("LetsGo_Pressed");

            // Mark first run as completed.
            _appConfiguration.UserHasCompletedFirstRun = true;
            _appConfiguration.RequiresReauthentication = false; // always set to false the first time

            // Both configuration flags are already written before this await, so they stay set
            // even if completing the first run throws.
            await _firstRunService.CompleteFirstRun();

            _startupCoordinator.MonitorConnectivity();
            IsCompleted = false;
            // Passes this model as the ISitesLoadedListener; IsCompleted is cleared just before,
            // so it starts false for this load.
            await _startupCoordinator.LoadSites(this);
            return Unit.Default;
        }

        private Task<Unit> ExecuteLetsGo(CancellationToken cancellationToken)
        {
            // Adapts OnLetsGo to the delegate shape that ReactiveCommand.CreateFromTask expects.
            return OnLetsGo();
        }
    }
}
