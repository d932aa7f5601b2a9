/*
 * Page model for the analytics opt-in screen. Accepting turns analytics on and moves on to web
 * login, through the base class's service status check. Choosing privacy settings turns analytics
 * off and pushes the privacy settings page. The _privacySettingsNavigation flag links the two
 * paths: the privacy path sets it, login clears it, and TrackOptIn reads it to decide whether to
 * send the opt-in event.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Extensions;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.ServiceStatus;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Pages.Login
{
    public class OptInPageModel : OptInPrivacySettingsBasePageModel, IViewModel
    {
        /// <summary>
        /// True after the privacy settings path runs, until PerformLogin resets it; while true,
        /// TrackOptIn sends nothing.
        /// </summary>
        private bool _privacySettingsNavigation;

        private readonly IAppConfiguration _appConfiguration;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IBrowser _browser;
        private readonly IView _navigationService;
        private readonly IServiceLocator _serviceLocator;
        
        public string Id => "OptInPage";
        public ReactiveCommand<Unit, Unit> AcceptContinue { get; }
        public ReactiveCommand<Unit, Unit> PrivacySettings { get; }

        public OptInPageModel(
            ISchedulerProvider schedulerProvider,
            IAppConfiguration appConfiguration,
            IErrorReporter errorReporter,
            IAnalyticsTracker analyticsTracker,
            IBrowser browser,
            IView navigationService,
            IServiceStatusController serviceStatusController,
            IServiceLocator serviceLocator = null)
            : base(schedulerProvider, analyticsTracker, browser, errorReporter, serviceStatusController)
        {
            _appConfiguration = appConfiguration;
            _analyticsTracker = analyticsTracker;
            _browser = browser;
            _navigationService = navigationService;
            // When no locator is passed in, the global CommonServiceLocator instance is used.
            _serviceLocator = serviceLocator ?? CommonServiceLocator.ServiceLocator.Current;

            // Results arrive on the main thread. Exceptions are sent to the error reporter instead
            // of ending the command.
            AcceptContinue = ReactiveCommand.CreateFromTask(OnAcceptContinue, outputScheduler: schedulerProvider.MainThread);
            AcceptContinue.ThrownExceptions.Subscribe(errorReporter.TrackError);

            PrivacySettings = ReactiveCommand.CreateFromTask(OnPrivacySettings, outputScheduler: schedulerProvider.MainThread);
            PrivacySettings.ThrownExceptions.Subscribe(errorReporter.TrackError);

            PrivacySettings.SubscribeSafeErrorReporting();
        }

        public void TrackOptIn()
        {
            // A null setting (never chosen) and false both skip tracking; only true continues.
            if (_appConfiguration.UserOptedInToAnalytics.HasValue)
            {
                if (_appConfiguration.UserOptedInToAnalytics == true && !_privacySettingsNavigation)
                {
                    _analyticsTracker.TrackEvent("DataPrivacy_OptIn");
                }
            }
        }

        protected override async Task PerformLogin()
        {
            _privacySettingsNavigation = false;
            
            // The log id is set up before the tracker starts, so the SetUserId call below has a
            // value to send.
            _appConfiguration.SetupLogId();

            await _analyticsTracker.Start();

            //Mark OptIn as true to ensure we track all events while we communicate with the service layer.
            _appConfiguration.UserOptedInToAnalytics = true;
            
            //ensure the authorisation page doesn't re-appear
            _appConfiguration.UserHasAcceptedUpdatedPrivacy = true;

            //Set user id for tracking
            try { Microsoft.AppCenter.AppCenter.SetUserId(_appConfiguration.LogId);} catch {}

            // If no view has set OnDisplayWebLogin, a completed task stands in and login ends
            // here.
            await (OnDisplayWebLogin?.Invoke() ?? Task.CompletedTask);
        }

        private async Task OnPrivacySettings()
        {
            // Sets the flag first, so a later TrackOptIn skips the opt-in event.
            _privacySettingsNavigation = true;
            _appConfiguration.UserOptedInToAnalytics = false;
            await _analyticsTracker.Stop();
            // Analytics is switched off, stopped and its log id removed before the next page is
            // built, so no events are tied to this user.
            _appConfiguration.RemoveLogId();

            var viewModel = _serviceLocator.GetInstance<PrivacySettingsPageModel>();
            // The new settings page starts with analytics opt-in off, matching the state just
            // saved.
            viewModel.AnalyticsOptIn = false;

            // The push is not awaited, so this method can finish before navigation completes; push
            // errors go through the reporting subscription.
            _navigationService.PushPage(viewModel, null, false, true)
                .SubscribeSafeErrorReporting();
        }

    }
}
