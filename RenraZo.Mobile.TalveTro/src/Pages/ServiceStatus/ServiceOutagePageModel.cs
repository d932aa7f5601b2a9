/*
 * Drives the page shown while the service is unavailable, exposing title, action text and outage
 * start and end descriptions for binding. Setting Outage feeds three pipelines built in the
 * constructor. One derives ShowUnplanned from the outage type, and the other two turn the outage
 * into start and end message strings. The action command re-checks the mobile log-on status and,
 * once the outage is no longer both alerted and active, reports the service as available and
 * passes the fresh status on. Navigation callbacks track page views and keep IsShown in step with
 * visibility.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Login;
using RenraZo.Mobile.TalveTro.Services.ServiceStatus;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace RenraZo.Mobile.TalveTro.Pages.ServiceStatus
{
    public class ServiceOutagePageModel : ReactiveViewModel, INavigationAware, ISitesLoadedListener
    {
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IServiceStatusController _serviceStatusController;
        private readonly bool _showMoreInfo;
        private string _titleText;
        private string _startDescription;
        private string _endDescription;
        private string _actionText;
        private ServiceOutage _outage;
        private ObservableAsPropertyHelper<bool> _showUnplanned;

        public string Id { get; } = "ServiceOutagePage";

        /// <summary>
        /// Set true in OnViewAppearing and false in OnViewDisappearing.
        /// </summary>
        public bool IsShown { get; set; }

        public string TitleText
        {
            get => _titleText;
            set => this.RaiseAndSetIfChanged(ref _titleText, value);
        }

        public string StartDescription
        {
            get => _startDescription;
            private set => this.RaiseAndSetIfChanged(ref _startDescription, value);
        }

        public string EndDescription
        {
            get => _endDescription;
            private set => this.RaiseAndSetIfChanged(ref _endDescription, value);
        }

        public string ActionText
        {
            get => _actionText;
            set => this.RaiseAndSetIfChanged(ref _actionText, value);
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ActionCommand { get; private set; }

        public Action CloseTarget { get; set; }

        public bool IsCompleted { get; set; }

        public ServiceOutage Outage
        {
            get => _outage;
            set => this.RaiseAndSetIfChanged(ref _outage, value);
        }

        [ObservableAsProperty]
        public bool ShowUnplanned => _showUnplanned?.Value ?? false;

        public ServiceOutagePageModel(
            IErrorReporter errorReporter,
            IAnalyticsTracker analyticsTracker,
            ISchedulerProvider schedulerProvider,
            IServiceStatusController serviceStatusController)
        {
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _serviceStatusController = serviceStatusController;

            TitleText = "Sorry, you can't manage your energy right now";
            ActionText = "Refresh the app";

            // Command results are delivered on the main thread scheduler, so bound UI state
            // changes on the UI thread.
            ActionCommand = ReactiveCommand.CreateFromTask(_ => this.OnAction(), outputScheduler: _schedulerProvider.MainThread);
            // Sending ThrownExceptions to the error reporter keeps a failed status check away from
            // ReactiveUI's default exception handler, and the page stays as it is.
            ActionCommand.ThrownExceptions.Subscribe(errorReporter.TrackError);
            
            // Starts false and is true only while the current outage's Type is Unplanned.
            this.WhenAnyValue(x => x.Outage.Type, x => x == OutageType.Unplanned)
                .ToPropertyEx(this, x => x.ShowUnplanned, false, _schedulerProvider.MainThread);
            // WhenAnyValue emits the current Outage at once, so StartDescription starts as an
            // empty string and follows every later assignment. EndDescription below works the same
            // way.
            this.WhenAnyValue(x => x.Outage, GetStartMessage)
                .Do(start => StartDescription = start)
                .Subscribe();
            this.WhenAnyValue(x => x.Outage, GetEndMessage)
                .Do(end => EndDescription = end)
                .Subscribe();
        }

        private async Task OnAction()
        {
            _analyticsTracker.TrackEvent("ServiceOutage_Action_Pressed");
            ServiceOutage mcisStatus = await _serviceStatusController.GetMobileLogOnStatus();

            // The service counts as back when no alert is set or the alert is no longer active. If
            // the alert is both set and active, nothing else happens and the outage page stays up.
            if(!mcisStatus.AlertIsSet || !mcisStatus.IsActive)
            {
                // Awaited before the fresh status is signalled, so the two calls always run in
                // this order.
                await _serviceStatusController.Interrupted.OnServiceAvailable();
                _serviceStatusController.SignalForthcomingOutage(mcisStatus);
            }
        }

        /// <summary>
        /// The null guard is needed because the Outage pipeline fires with null before any outage
        /// is assigned.
        /// </summary>
        private string GetStartMessage(ServiceOutage serviceOutage)
        {
            if (serviceOutage == null)
            {
                return string.Empty;
            }

            return serviceOutage.GetStartMessage();
        }

        private string GetEndMessage(ServiceOutage serviceOutage)
        {
            if (serviceOutage == null)
            {
                return string.Empty;
            }

            return serviceOutage.GetEndMessage();
        }

        public Task OnViewAppearing()
        {
            // Tracked on every appearance, not once per page instance.
            _analyticsTracker.TrackEvent("ServiceOutage_PLOGALL_ViewPage");
            IsShown = true;
            return Task.CompletedTask;
        }

        public Task OnViewDisappearing()
        {
            IsShown = false;
            return Task.CompletedTask;
        }
    }
}
