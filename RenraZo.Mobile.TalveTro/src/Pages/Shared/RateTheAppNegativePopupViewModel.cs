/*
 * Backs the follow-up popup shown after a negative app rating, with two commands, Yes and
 * NoThanks. Each one logs an analytics event, closes the popup, stores the chosen answer in app
 * configuration and clears both visibility flags on the shared RateTheAppViewModel. Yes then opens
 * an external survey in the system browser. Failures in either command go to the error reporter.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    public class RateTheAppNegativePopupViewModel : ReactiveObject
    {
        /// <summary>
        /// UriBuilder parses this on each Yes, so a malformed value throws inside the command and
        /// reaches the error reporter.
        /// </summary>
        private const string MopinionUrl = "https://surveys.example/survey/public/take-survey/YOUR_SURVEY_ID";
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IStateAwarePopups _stateAwarePopups;
        private readonly IAppConfiguration _appConfiguration;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IBrowser _browser;
        private readonly RateTheAppViewModel _rateTheAppViewModel;

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global", Justification = "Invoked from the UI.")]
        public ReactiveCommand<Unit, Unit> Yes { get; protected set; }

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global", Justification = "Invoked from the UI.")]
        public ReactiveCommand<Unit, Unit> NoThanks { get; protected set; }

        public RateTheAppNegativePopupViewModel(
            IErrorReporter errorReporter,
            ISchedulerProvider schedulerProvider,
            IStateAwarePopups stateAwarePopups,
            IAppConfiguration appConfiguration,
            IAnalyticsTracker analyticsTracker,
            IBrowser browser,
            RateTheAppViewModel rateTheAppViewModel)
        {
            _schedulerProvider = schedulerProvider;
            _stateAwarePopups = stateAwarePopups;
            _appConfiguration = appConfiguration;
            _analyticsTracker = analyticsTracker;
            _browser = browser;
            _rateTheAppViewModel = rateTheAppViewModel;

            // Command results are observed on the main thread. Subscribing to ThrownExceptions
            // keeps a failed task from reaching ReactiveUI's default exception handler, which
            // would rethrow it.
            Yes = ReactiveCommand.CreateFromTask(_ => OnYes(), outputScheduler: _schedulerProvider.MainThread);
            Yes.ThrownExceptions.Subscribe(errorReporter.TrackError);

            NoThanks = ReactiveCommand.CreateFromTask(_ => OnNoThanks(), outputScheduler: _schedulerProvider.MainThread);
            NoThanks.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        private async Task OnYes()
        {
            _analyticsTracker.TrackEvent("RateTheApp_Negative_Positive");
            // The popup closes first, so if PopAsync throws, no answer is saved and the browser is
            // not opened.
            await _stateAwarePopups.PopAsync();
            // The answer is stored as the enum member name, so renaming a RateTheAppResult member
            // changes the saved value.
            _appConfiguration.RateTheAppResult = RateTheAppResult.NegativePositive.ToString();
            _rateTheAppViewModel.IsIntermittentVisible = false;
            _rateTheAppViewModel.IsSuccessVisible = false;
            var url = new UriBuilder(MopinionUrl);
            await _browser.OpenAsync(url.Uri, BrowserLaunchMode.External);
        }

        private async Task OnNoThanks()
        {
            _analyticsTracker.TrackEvent("RateTheApp_Negative_Negative");
            // Unlike in Yes, the answer is saved before the popup closes, so it is kept even if
            // PopAsync fails.
            _appConfiguration.RateTheAppResult = RateTheAppResult.NegativeNegative.ToString();
            _rateTheAppViewModel.IsIntermittentVisible = false;
            _rateTheAppViewModel.IsSuccessVisible = false;
            await _stateAwarePopups.PopAsync();
        }
    }
}
