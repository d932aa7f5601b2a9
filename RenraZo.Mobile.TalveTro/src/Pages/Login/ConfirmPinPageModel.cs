/*
 * Checks a second PIN entry against the first and routes the first-run flow from there. The page
 * that pushes this one sets EnteredPin before OnComplete runs. On a match, OnComplete stores the
 * PIN in the first-run service and schedules navigation on the main-thread scheduler: to the
 * biometric choice page for FaceId or TouchId, otherwise to the completion page. On a mismatch it
 * schedules an alert and then pops this page, sending the user back to the previous entry step.
 */
using CommonServiceLocator;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Extensions;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.Authentication;
using RenraZo.Mobile.TalveTro.Services.FirstRun;
using RenraZo.Mobile.TalveTro.Services.User;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace RenraZo.Mobile.TalveTro.Pages.Login
{
    public class ConfirmPinPageModel : ReactiveViewModel, IViewModel
    {
        // Dependency declaration
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly ILocalAuthenticationService _localAuthenticationService;
        private readonly IFirstRunService _firstRunService;
        private readonly IUserInfoService _userInfoService;
        private readonly IView _navigationService;
        private readonly ViewModelLocator _viewModelLocator;
        private readonly IStateAwareDialogs _dialogs;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IServiceLocator _serviceLocator;

        public string Id => "ConfirmPinPage";
        
        // Constructor
        public ConfirmPinPageModel(ISchedulerProvider schedulerProvider,
            ILocalAuthenticationService localAuthenticationService,
            IFirstRunService firstRunService,
            IUserInfoService userInfoService,
            IView navigationService,
            ViewModelLocator viewModelLocator,
            IStateAwareDialogs dialogs,
            IAnalyticsTracker analyticsTracker,
            IServiceLocator serviceLocator = null)
        {
            _schedulerProvider = schedulerProvider;
            _localAuthenticationService = localAuthenticationService;
            _firstRunService = firstRunService;
            _userInfoService = userInfoService;
            _navigationService = navigationService;
            _viewModelLocator = viewModelLocator;
            _dialogs = dialogs;
            _analyticsTracker = analyticsTracker;
            // Falls back to the global ServiceLocator.Current when no locator is passed, and the
            // next page models are resolved from whichever locator ends up here.
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;
        }

        /// <summary>
        /// Holds the first PIN, which OnComplete compares against, so it must be set before
        /// OnComplete is called.
        /// </summary>
        [Reactive]
        public string EnteredPin { get; set; }

        //When the user has confirmed their pin, make sure the pins match, then proceed to offering them biometric security if they have it, or completing first run if they don't
        public bool OnComplete(string confirmedPin)
        {
            // Ordinal, case-sensitive comparison: "1234" against "1234" gives 0 and passes, while
            // "1234" against "1243" does not. Two null values also compare as equal.
            if (string.CompareOrdinal(this.EnteredPin, confirmedPin) == 0)
            {
                // The PIN is stored only after a match, so a mismatched value never reaches the
                // first-run service.
                _firstRunService.ConfirmedPin = confirmedPin;

                // Read before scheduling, so the branch below uses the type as it was when the PIN
                // was confirmed.
                var localAuthenticationType = _localAuthenticationService.GetLocalAuthType();

                // The scheduling result is discarded and the method does not wait for the
                // navigation, so the returned bool reports only whether the PINs matched.
                _schedulerProvider.MainThread.ScheduleAsync(async (ctrl, ct) => {
                    // Only FaceId and TouchId lead to the biometric offer. Every other type goes
                    // straight to the completion page.
                    if (localAuthenticationType == LocalAuthenticationType.FaceId || localAuthenticationType == LocalAuthenticationType.TouchId)
                    {
                        // Records which biometric type was offered, using the enum's name as the
                        // "Method" value.
                        _analyticsTracker.TrackEvent("EnableTouchID_Available", "Method", localAuthenticationType.ToString());

                        // Push "enable biometric security" page
                        var enableBiometricPage = _serviceLocator.GetInstance<ChooseAuthenticationPageModel>();
                        await _navigationService.PushPage(enableBiometricPage);

                    }
                    else
                    {
                        // Push "first run complete" page
                        var launchPalettePage = _serviceLocator.GetInstance<FirstRunCompletePageModel>();
                        await _navigationService.PushPage(launchPalettePage, animated: true);
                    }

                    return Disposable.Empty;
                });

                return true;
            }
            else
            {
                _schedulerProvider.MainThread.ScheduleAsync(async (ctrl, ct) => {
                    // The alert is awaited before popping, so the page stays until the user
                    // dismisses the dialog.
                    await _dialogs.AlertAsync("Please enter a four-digit PIN to secure the app.", "The PINs you entered didn't match", "OK");
                    // Pop this page
                    await _navigationService.PopPage();
                    return Disposable.Empty;
                });

                return false;
            }            
        }
        
    }
}
