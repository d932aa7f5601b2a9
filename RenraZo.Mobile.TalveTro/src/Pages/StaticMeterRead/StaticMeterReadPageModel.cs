/*
 * Backs a static meter-read page. On appearing it logs a page-view event and takes its display
 * model from the app content cache. Three commands each log a press event first: two open a
 * destination from the model's call-to-action in the external browser, and one checks the back-end
 * service status. Model is only set in OnViewAppearing, so the call-to-action commands depend on
 * that having run and having produced a model with a Cta.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Autofac;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Mobile.TalveTro.Services.ServiceStatus;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace RenraZo.Mobile.TalveTro.Pages.StaticMeterRead
{
    public class StaticMeterReadPageModel : ReactiveViewModel, INavigationAware
    {
        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IAppContentCache _appContentCache;
        private readonly global::Xamarin.Essentials.Interfaces.IBrowser _browser;
        private readonly IServiceStatusController _serviceStatusController;
        [Reactive] public StaticMeterReadModel Model { get; set; }
        public string Id { get { return "StaticMeterReadPage"; } }
        public Action CloseTarget { get; set; }

        public ReactiveCommand<Unit, Unit> ActionCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> PrimaryCtaCommand { get; protected set; }
        public ReactiveCommand<Unit, Unit> LinkCtaCommand { get; protected set; }

        public StaticMeterReadPageModel(IErrorReporter errorReporter, IAnalyticsTracker analyticsTracker, ISchedulerProvider schedulerProvider,
            IAppContentCache appContentCache, global::Xamarin.Essentials.Interfaces.IBrowser browser, IServiceStatusController serviceStatusController)
        {
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _appContentCache = appContentCache;
            _browser = browser;
            _serviceStatusController = serviceStatusController;

            // Each command delivers its results on the main thread. Its ThrownExceptions stream is
            // subscribed to the error reporter, so a failed task is reported rather than going to
            // ReactiveUI's default exception handler.
            ActionCommand = ReactiveCommand.CreateFromTask(OnAction, outputScheduler: schedulerProvider.MainThread);
            ActionCommand.ThrownExceptions.Subscribe(errorReporter.TrackError);
            PrimaryCtaCommand = ReactiveCommand.CreateFromTask(OnPrimaryCta, outputScheduler: schedulerProvider.MainThread);
            PrimaryCtaCommand.ThrownExceptions.Subscribe(errorReporter.TrackError);
            LinkCtaCommand = ReactiveCommand.CreateFromTask(OnLinkCta, outputScheduler: schedulerProvider.MainThread);
            LinkCtaCommand.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        public Task OnViewAppearing()
        {
            _analyticsTracker.TrackEvent("StaticMeterRead_ViewPage");
            // The null-conditional chain sets Model to null instead of throwing when the cache or
            // its content is missing.
            this.Model = _appContentCache?.Content?.StaticMeterRead;
            return Task.CompletedTask;
        }

        public Task OnViewDisappearing()
        {
            return Task.CompletedTask;
        }
        private async Task OnAction()
        {
            _analyticsTracker.TrackEvent("StaticMeterRead_Action_Pressed");
            var backendStatus = await _serviceStatusController.GetBackEndServiceStatus();
            // An alert that is both set and active ends the command at once. In every other case,
            // including an alert that is set but inactive, the command goes on to the steps below.
            if (backendStatus.AlertIsSet && backendStatus.IsActive)
            {
                return;
            }

            // The command waits here for the interrupted-state signal before passing the already
            // fetched status on, so the outage signal always follows service availability.
            await _serviceStatusController.Interrupted.OnServiceAvailable();
            _serviceStatusController.SignalForthcomingOutage(backendStatus);
        }
        private async Task OnPrimaryCta()
        {
            _analyticsTracker.TrackEvent("StaticMeterRead_PrimaryCta_Pressed");
            // If Model or Model.Cta is null this throws, and the exception reaches the error
            // reporter through ThrownExceptions.
            await _browser.OpenAsync(Model.Cta.PrimaryCtaDestination, BrowserLaunchMode.External);
        }

        private async Task OnLinkCta()
        {
            _analyticsTracker.TrackEvent("StaticMeterRead_LinkCta_Pressed");
            await _browser.OpenAsync(Model.Cta.LinkCtaDestination, BrowserLaunchMode.External);
        }
    }
}
