/*
 * Base page model for usage pages: it runs a subclass's load and refresh work only when the
 * service-status check does not report an active outage. Load, Refresh and RetryServiceStatus are
 * commands that call PerformSmartCheck or the status controller, deliver results on the main
 * thread and send thrown exceptions to the error reporter. ShowOutageBanner is computed from the
 * controller's SmartServiceStatus, and a second subscription to the same values records an
 * analytics event whenever the banner condition is true. Subclasses supply DoLoad and DoRefresh.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Services.FeatureToggles;
using RenraZo.Mobile.TalveTro.Services.ServiceStatus;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{

    public abstract class BaseUsagePageModel :  ReactiveViewModel, IInterrupted
    {
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IErrorReporter _errorReporter;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IServiceStatusController _serviceStatusController;
        private readonly IFeatureToggles _featureToggles;

        private readonly bool _demoMode;

        public BaseUsagePageModel(IAnalyticsTracker analyticsTracker, IErrorReporter errorReporter,
            ISchedulerProvider schedulerProvider, IServiceStatusController serviceStatusController,
            IFeatureToggles featureToggles = null)
        {
            _analyticsTracker = analyticsTracker;
            _errorReporter = errorReporter;
            _schedulerProvider = schedulerProvider;
            _serviceStatusController = serviceStatusController;
            _featureToggles = featureToggles;

            Load = ReactiveCommand.CreateFromTask(OnLoad, outputScheduler: _schedulerProvider.MainThread);
            // Subscribing to ThrownExceptions sends command failures to the error reporter instead
            // of ReactiveUI's default exception handler.
            Load.ThrownExceptions.Subscribe(errorReporter.TrackError);

            Refresh = ReactiveCommand.CreateFromTask<Unit>(OnRefresh, outputScheduler: _schedulerProvider.MainThread);
            Refresh.ThrownExceptions.Subscribe(errorReporter.TrackError);

            RetryServiceStatus =
                ReactiveCommand.CreateFromTask<Unit>(OnRetryServiceStatus,
                    outputScheduler: _schedulerProvider.MainThread);
            RetryServiceStatus.ThrownExceptions.Subscribe(errorReporter.TrackError);
            
            // The banner is true only when an alert is set and that alert is active. It starts
            // false and updates on the main thread.
            this.WhenAnyValue(x => x._serviceStatusController.SmartServiceStatus.AlertIsSet,
                    y => y._serviceStatusController.SmartServiceStatus.IsActive, (x, y) => x && y)
                .ObserveOn(schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.ShowOutageBanner, false, _schedulerProvider.MainThread);

            // WhenAnyValue also emits the current value, so the event can be tracked as soon as
            // the model is built if an outage is already active.
            this.WhenAnyValue(x => x._serviceStatusController.SmartServiceStatus.AlertIsSet,
                    y => y._serviceStatusController.SmartServiceStatus.IsActive, (x, y) => x && y)
                .Subscribe(TrackOutageBanner);
        }

        private void TrackOutageBanner(bool outageBannerSet)
        {
            if (outageBannerSet)
            {
                _analyticsTracker.TrackEvent("SmartOutage_SetBanner");
            }
        }

        /// <summary>
        /// The operation is skipped only when the toggle is on, an alert is set and it is active.
        /// For example, AlertIsSet true with IsActive false still runs the operation. A disabled
        /// toggle skips the status fetch entirely.
        /// </summary>
        private async Task PerformSmartCheck(Func<Task> operation, IInterrupted interrupted)
        {
            // The second argument to IsEnabled is true, so the outage check is enabled by default.
            if (_featureToggles.IsEnabled("ServiceOutage", true))
            {
                await _serviceStatusController.GetSmartStatus();

                if (_serviceStatusController.SmartServiceStatus.AlertIsSet)
                {
                    if (!_serviceStatusController.SmartServiceStatus.IsActive)
                    {
                        await operation.Invoke();
                    }
                }
                else
                {
                    await operation.Invoke();
                }
            }
            else
            {
                await operation.Invoke();
            }
        }

        [ObservableAsProperty] public bool ShowOutageBanner { get; }

        protected abstract Task DoLoad();
        protected abstract Task DoRefresh();

        public ReactiveCommand<Unit, Unit> Load { get; }

        private async Task OnLoad() => await PerformSmartCheck(DoLoad, this);

        public ReactiveCommand<Unit, Unit> Refresh { get; }

        private async Task<Unit> OnRefresh()
        {
            await PerformSmartCheck(DoRefresh, this);
            return Unit.Default;
        }

        public ReactiveCommand<Unit, Unit> RetryServiceStatus { get; }

        /// <summary>
        /// The status is fetched again on each press, and the page refreshes once the outage is no
        /// longer both set and active.
        /// </summary>
        private async Task<Unit> OnRetryServiceStatus()
        {
            _analyticsTracker.TrackEvent("SmartOutage_Action_Pressed");
            await _serviceStatusController.GetSmartStatus();

            if (!_serviceStatusController.SmartServiceStatus.AlertIsSet || !_serviceStatusController.SmartServiceStatus.IsActive)
            {
                // This calls DoRefresh directly instead of using PerformSmartCheck, because the
                // status was just fetched.
                await OnServiceAvailable();
            }

            return Unit.Default;
        }

        /// <summary>
        /// This refreshes without checking service status, so callers must already know the service
        /// is available.
        /// </summary>
        public async Task<Unit> OnServiceAvailable()
        {
            await DoRefresh();
            return Unit.Default;
        }
    }
}
