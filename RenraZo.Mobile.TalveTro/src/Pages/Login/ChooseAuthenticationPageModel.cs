/*
 * Asks during first run whether to unlock with the device's biometrics. The constructor reads the
 * biometric kind once from the local authentication service. That kind chooses the icon, title,
 * description and button text: Face ID wording for FaceId, fingerprint wording for any other kind.
 * Confirming records that kind as the first-run authentication choice and declining records Pin.
 * Both answers track the choice and then push the first-run-complete page.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using CommonServiceLocator;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.Authentication;
using RenraZo.Mobile.TalveTro.Services.FirstRun;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Pages.Login
{
    /// <summary>
    /// Offers the phone's fingerprint or face unlock after the PIN is set; either answer ends on
    /// the first-run-complete page.
    /// </summary>
    public class ChooseAuthenticationPageModel : ReactiveViewModel, IViewModel
    {
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IFirstRunService _firstRunService;
        private readonly IView _navigationService;
        private readonly IServiceLocator _serviceLocator;
        /// <summary>
        /// Captured once at construction. Both the wording and the confirm command use this value.
        /// </summary>
        private readonly LocalAuthenticationType _localAuthenticationType;

        public string Id => ViewModelLocator.ChooseAuthenticationPageKey;

        public string Icon { get; }
        public string Title { get; }
        public string Description { get; }
        public string ConfirmButtonText { get; }

        public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
        public ReactiveCommand<Unit, Unit> NoCommand { get; }

        public ChooseAuthenticationPageModel(IErrorReporter errorReporter, IAnalyticsTracker analyticsTracker, ISchedulerProvider schedulerProvider,
            ILocalAuthenticationService localAuthenticationService, IFirstRunService firstRunService, IView navigationService,
            IServiceLocator serviceLocator = null)
        {
            _analyticsTracker = analyticsTracker;
            _firstRunService = firstRunService;
            _navigationService = navigationService;
            // An injected locator takes precedence over the global ServiceLocator.Current.
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;
            _localAuthenticationType = localAuthenticationService.GetLocalAuthType();

            // Any kind other than FaceId, including Pin, gets the fingerprint icon and wording.
            var isFace = _localAuthenticationType == LocalAuthenticationType.FaceId;
            Icon = isFace ? "face_id_icon" : "fingerprint_icon";
            Title = isFace ? "Use Face ID?" : "Use your fingerprint?";
            Description = isFace
                ? "Unlock the app with your face instead of your PIN."
                : "Unlock the app with your fingerprint instead of your PIN.";
            ConfirmButtonText = isFace ? "Use Face ID" : "Use fingerprint";

            ConfirmCommand = ReactiveCommand.CreateFromTask(() => Choose(_localAuthenticationType), outputScheduler: schedulerProvider.MainThread);
            ConfirmCommand.ThrownExceptions.Subscribe(errorReporter.TrackError);
            // Declining stores Pin explicitly in the first-run service rather than leaving any
            // earlier choice in place.
            NoCommand = ReactiveCommand.CreateFromTask(() => Choose(LocalAuthenticationType.Pin), outputScheduler: schedulerProvider.MainThread);
            NoCommand.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        private async Task Choose(LocalAuthenticationType choice)
        {
            // The Method attribute carries the enum name of the choice, for example FaceId or Pin.
            _analyticsTracker.TrackEvent("EnableTouchID_Chosen", "Method", choice.ToString());
            _firstRunService.AuthenticationChoice = choice;
            // The first-run-complete page model is resolved from the locator at the moment of the
            // press and pushed with animation.
            await _navigationService.PushPage(_serviceLocator.GetInstance<FirstRunCompletePageModel>(), animated: true);
        }
    }
}
