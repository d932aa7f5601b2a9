/*
 * Backs the privacy settings sign-in step by mirroring an analytics switch into the app
 * configuration and the analytics tracker. Switch changes pass through a throttle into
 * UpdateOptInt, which writes the opt-in flag, creates or removes the log id, and starts or stops
 * tracking. PerformLogin then marks the updated privacy terms as accepted and hands over to the
 * web sign-in.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.ServiceStatus;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Pages.Login
{
    public class PrivacySettingsPageModel : OptInPrivacySettingsBasePageModel, IViewModel
    {
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IAppConfiguration _appConfiguration;

        public ReactiveCommand<Unit, Unit> AcceptContinue { get; }
        public ReactiveCommand<bool, Unit> UpdateOptInt { get; }
        
        [Reactive] 
        public bool AnalyticsOptIn { get; set; }

        public string Id => "PrivacySettingsPage";

        public PrivacySettingsPageModel(ISchedulerProvider schedulerProvider, IAnalyticsTracker analyticsTracker, IBrowser browser, IAppConfiguration appConfiguration, IErrorReporter errorReporter, IServiceStatusController serviceStatusController) :
            base(schedulerProvider, analyticsTracker, browser, errorReporter, serviceStatusController)
        {
            _analyticsTracker = analyticsTracker;
            _appConfiguration = appConfiguration;
            AcceptContinue = ReactiveCommand.CreateFromTask(OnAcceptContinue,
                outputScheduler: schedulerProvider.MainThread);
            // Failures of the accept command go to the error reporter rather than to ReactiveUI's
            // default exception handler.
            AcceptContinue.ThrownExceptions.Subscribe(errorReporter.TrackError);

            UpdateOptInt = ReactiveCommand.CreateFromTask(async (bool optIn) =>
            {
                //If nothing has changed, just exit
                if (appConfiguration.UserOptedInToAnalytics == optIn) return;

                // The stored flag is nullable, and null never equals optIn, so a first false with
                // no stored choice still runs the opt-out branch and stores false.
                if (optIn)
                {
                    appConfiguration.UserOptedInToAnalytics = true;
                    appConfiguration.SetupLogId();
                    await _analyticsTracker.Start();
                }
                else
                {
                    appConfiguration.UserOptedInToAnalytics = false;
                    appConfiguration.RemoveLogId();
                    await _analyticsTracker.Stop();
                }

            }, outputScheduler: schedulerProvider.MainThread);
            UpdateOptInt.ThrownExceptions.Subscribe(errorReporter.TrackError);
            
            // Throttle passes a value only after 0.2 s with no further change, so toggling on,
            // off, on quickly sends a single true. InvokeCommand also skips values that arrive
            // while an earlier update is still running.
            this.WhenAnyValue(x => x.AnalyticsOptIn)
                .Throttle(TimeSpan.FromSeconds(.2), scheduler: schedulerProvider.MainThread)
                .InvokeCommand(UpdateOptInt);
        }

        protected override async Task PerformLogin()
        {
            // Acceptance is recorded whatever the opt-in state, but the event is tracked only when
            // the stored flag is true, not when it is false or unset.
            _appConfiguration.UserHasAcceptedUpdatedPrivacy = true;

            if (_appConfiguration.UserOptedInToAnalytics != null)
            {
                if (_appConfiguration.UserOptedInToAnalytics.Value)
                {
                    _analyticsTracker.TrackEvent("PrivacySetting_OptIn");
                }
            }

            // With no web sign-in handler attached, the method completes without navigating.
            await (OnDisplayWebLogin?.Invoke() ?? Task.CompletedTask);
        }
    }
}
