/*
 * Shared base for the login opt-in page models. Accept hands the service status controller the
 * subclass's PerformLogin together with this instance as the IInterrupted target.
 * OnServiceAvailable runs PerformLogin and then hides the outage display. A separate command
 * tracks a tap and then opens the privacy policy in the external browser.
 */
using System;
using System.Reactive;
using CommonServiceLocator;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Services.ServiceStatus;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Pages.Login
{
    public abstract class OptInPrivacySettingsBasePageModel : ReactiveViewModel, IInterrupted
    {
        private const string PrivacyPolicyUrl = "https://energy-supplier.example/about-us/legal/mobile-app-privacy-policy";
        private readonly IBrowser _browser;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IServiceStatusController _serviceStatusController;

        protected abstract Task PerformLogin();

        public ReactiveCommand<Unit, Unit> ViewPolicy { get; }
        /// <summary>
        /// Set by the view so that PerformLogin can show web login.
        /// </summary>
        public Func<Task> OnDisplayWebLogin { get; set; }

        public OptInPrivacySettingsBasePageModel(
            ISchedulerProvider schedulerProvider,
            IAnalyticsTracker analyticsTracker,
            IBrowser browser,
            IErrorReporter errorReporter,
            IServiceStatusController serviceStatusController)
        {
            _browser = browser;
            _analyticsTracker = analyticsTracker;
            _serviceStatusController = serviceStatusController;
            // The policy command delivers results on the main thread and sends exceptions to the
            // error reporter.
            ViewPolicy = ReactiveCommand.CreateFromTask(OnViewPolicy, outputScheduler: schedulerProvider.MainThread);
            ViewPolicy.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        protected async Task OnAcceptContinue()
        {
            await _serviceStatusController.PerformMobileLogonCheck(PerformLogin, this);
        }

        public async Task<Unit> OnServiceAvailable()
        {
            // Login runs first; if it throws, HideServiceOutage is not reached.
            await PerformLogin();
            await _serviceStatusController.HideServiceOutage();

            // Unit.Default only fills the Task<Unit> return type.
            return Unit.Default;
        }

        private async Task OnViewPolicy()
        {
            // The tap is tracked before the browser opens, so it is recorded even if opening
            // fails.
            _analyticsTracker.TrackEvent("PrivacySettingPage_PrivacyPolicyTapped");
            await _browser.OpenAsync(new Uri(PrivacyPolicyUrl), BrowserLaunchMode.External);
        }
    }
}
