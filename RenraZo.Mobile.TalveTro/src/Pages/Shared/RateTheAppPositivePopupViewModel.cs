/*
 * Handles the two answers on the follow-up popup that opens after a user says they like the app.
 * Both commands record an analytics event, store a result string in app configuration, hide both
 * panels on the shared RateTheAppViewModel and close the popup. The positive answer then also asks
 * the rate-the-app service to start rating. Because the stored result is no longer empty, later
 * calls to SetVisibleState hide both panels instead of counting days again.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.RateTheApp;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using IStateAwarePopups = RenraZo.Mobile.TalveTro.Framework.IStateAwarePopups;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    public class RateTheAppPositivePopupViewModel : ReactiveObject
    {
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IStateAwarePopups _stateAwarePopups;
        private readonly IAppConfiguration _appConfiguration;
        private readonly IRateTheAppService _rateTheAppService;
        private readonly IAnalyticsTracker _analyticsTracker;
        /// <summary>
        /// Shared instance of the view model that shows the panels, so its visibility flags can be
        /// switched off from here.
        /// </summary>
        private readonly RateTheAppViewModel _rateTheAppViewModel;

        public ReactiveCommand<Unit, Unit> YesOfCourse { get; protected set; }

        public ReactiveCommand<Unit, Unit> NoThanks { get; protected set; }


        public RateTheAppPositivePopupViewModel(IErrorReporter errorReporter, ISchedulerProvider schedulerProvider,
                                        IStateAwarePopups stateAwarePopups, IAppConfiguration appConfiguration,
                                        IRateTheAppService rateTheAppService, IAnalyticsTracker analyticsTracker,
                                        RateTheAppViewModel rateTheAppViewModel)
        {
            _schedulerProvider = schedulerProvider;
            _stateAwarePopups = stateAwarePopups;
            _appConfiguration = appConfiguration;
            _rateTheAppService = rateTheAppService;
            _analyticsTracker = analyticsTracker;
            _rateTheAppViewModel = rateTheAppViewModel;

            // Command results are delivered on the main thread. Subscribing to ThrownExceptions
            // sends a failing task to the error reporter instead of ReactiveUI's default exception
            // handler.
            YesOfCourse = ReactiveCommand.CreateFromTask(_ => OnYesOfCourse(), outputScheduler: _schedulerProvider.MainThread);
            YesOfCourse.ThrownExceptions.Subscribe(errorReporter.TrackError);

            NoThanks = ReactiveCommand.CreateFromTask(_ => OnNoThanks(), outputScheduler: _schedulerProvider.MainThread);
            NoThanks.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        private async Task OnYesOfCourse()
        {
            _analyticsTracker.TrackEvent("RateTheApp_Positive_Positive");

            // Here the popup closes before the result is stored and before the rating request,
            // whereas OnNoThanks stores the result first and closes the popup last.
            await _stateAwarePopups.PopAsync();

            _appConfiguration.RateTheAppResult = RateTheAppResult.PositivePositive.ToString();
            _rateTheAppViewModel.IsIntermittentVisible = false;
            _rateTheAppViewModel.IsSuccessVisible = false;

            // Runs last, after the panels are hidden, and any exception it throws surfaces through
            // YesOfCourse.ThrownExceptions.
            await _rateTheAppService.RateTheApp();
        }

        private async Task OnNoThanks()
        {
            _analyticsTracker.TrackEvent("RateTheApp_Positive_Negative");

            _appConfiguration.RateTheAppResult = RateTheAppResult.PositiveNegative.ToString();
            _rateTheAppViewModel.IsIntermittentVisible = false;
            _rateTheAppViewModel.IsSuccessVisible = false;

            await _stateAwarePopups.PopAsync();
        }
    }
}
