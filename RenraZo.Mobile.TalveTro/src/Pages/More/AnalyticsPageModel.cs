/*
 * View model for the analytics consent page. AnalyticsOptIn mirrors the stored consent flag. Each
 * change to it waits out a 0.2 second throttle and then runs UpdateOptInt, which saves the flag,
 * sets or removes the log id, and starts or stops the tracker. ViewPolicy opens a URL in the
 * external browser. Exceptions from both commands go to the error reporter.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Xamarin.Infrastructure.Reactive;
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Essentials.Interfaces;
using Xamarin.Essentials;

namespace RenraZo.Mobile.TalveTro.Pages.More
{
    public class AnalyticsPageModel : ReactiveViewModel, IViewModel, INavigationAware
    {
        public string Id => "AnalyticsPage";

        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IBrowser _browser;
        private readonly IAppConfiguration _appConfiguration;

        [Reactive] public bool AnalyticsOptIn { get; set; }

        public ReactiveCommand<bool, System.Reactive.Unit> UpdateOptInt { get; }

        public ReactiveCommand<string, System.Reactive.Unit> ViewPolicy { get; }

        public AnalyticsPageModel(ISchedulerProvider schedulerProvider, IAppConfiguration appConfiguration, IErrorReporter errorReporter, IAnalyticsTracker analyticsTracker, IBrowser browser)
        {
            AnalyticsOptIn = true;
            _analyticsTracker = analyticsTracker;
            _browser = browser;
            _appConfiguration = appConfiguration;

            // Replaces the initial true with the stored flag. A missing (null) flag becomes false.
            SetUserOptedInToAnalytics();

            UpdateOptInt = ReactiveCommand.CreateFromTask< bool>(async (optIn) =>
            {
                // Ends the command when the stored flag already matches, so the first emission of
                // the loaded value usually does nothing. A null stored flag never equals the
                // argument, so that case still runs a branch.
                if (appConfiguration.UserOptedInToAnalytics == optIn)
                {
                    return;
                }

                if (optIn)
                {
                    appConfiguration.UserOptedInToAnalytics = true;
                    appConfiguration.SetupLogId();
                    await _analyticsTracker.Start();
                    _analyticsTracker.TrackEvent("Analytics_OptIn");
                }
                else
                {
                    // The opt-out event is tracked while the tracker is still running, before
                    // consent is cleared and the tracker stopped.
                    _analyticsTracker.TrackEvent("Analytics_OptOut");
                    appConfiguration.UserOptedInToAnalytics = false;
                    appConfiguration.RemoveLogId();
                    await _analyticsTracker.Stop();
                }
            }, null, schedulerProvider.MainThread);

            UpdateOptInt.ThrownExceptions.Subscribe(errorReporter.TrackError);

            ViewPolicy = ReactiveCommand.CreateFromTask<string>(async (url) =>
            {
                // A malformed or null url makes the Uri constructor throw. That exception reaches
                // ThrownExceptions and is reported.
                await _browser.OpenAsync(new Uri(url), BrowserLaunchMode.External);
            }, null, schedulerProvider.MainThread);

            ViewPolicy.ThrownExceptions.Subscribe(errorReporter.TrackError);

            // With rapid toggling, only a value left unchanged for 0.2 seconds reaches
            // UpdateOptInt.
            this.WhenAnyValue((x) => x.AnalyticsOptIn)
                .Throttle(TimeSpan.FromSeconds(0.2), schedulerProvider.MainThread)
                .InvokeCommand(UpdateOptInt);
        }

        public void SetUserOptedInToAnalytics()
        {
            AnalyticsOptIn = _appConfiguration.UserOptedInToAnalytics ?? false;
        }

        public Task OnViewAppearing()
        {
            // Records a view each time the page appears.
            _analyticsTracker.TrackEvent("Analytics_ViewPage");
            return Task.CompletedTask;
        }

        public Task OnViewDisappearing()
        {
            return Task.CompletedTask;
        }
    }
}
