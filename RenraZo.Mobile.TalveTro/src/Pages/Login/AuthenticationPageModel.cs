/*
 * Runs the unlock screen after sign-in. On every appearance it clears the entered PIN. It then
 * reads the saved unlock choice from the secure store and, for Touch ID or Face ID, prompts the
 * device's local authentication at once. If the saved choice is neither, or the prompt does not
 * succeed, the user goes through SubmitPin, which compares the entry ordinally with the stored
 * PIN. Both success paths meet in Unlock, which hands this page's dialog presenter to the startup
 * coordinator, starts connectivity monitoring and loads sites with this model as the listener.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.Authentication;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using RenraZo.Xamarin.Infrastructure.SecureStore;

namespace RenraZo.Mobile.TalveTro.Pages.Login
{
    /// <summary>
    /// Unlocks the app for a signed-in user: the fingerprint or face when they chose it, else the
    /// PIN set at first run. Unlocking loads the sites, then the main screen follows.
    /// </summary>
    public class AuthenticationPageModel : ReactiveViewModel, IViewModel, INavigationAware, ISitesLoadedListener
    {
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ILocalAuthenticationService _localAuthenticationService;
        private readonly ISecureStore _secureStore;
        private readonly IStateAwareDialogs _dialogs;
        private readonly IStartupCoordinator _startupCoordinator;

        public string Id => ViewModelLocator.AuthenticatePageKey;

        /// <summary>
        /// Unlock resets this to false each time a site load starts.
        /// </summary>
        public bool IsCompleted { get; set; }

        [Reactive] public string EnteredPin { get; set; }

        /// <summary>
        /// Whether the user chose the fingerprint or face at first run.
        /// </summary>
        [Reactive] public bool ShowBiometrics { get; private set; }

        /// <summary>
        /// Takes the PIN as entered; true when it is the stored one.
        /// </summary>
        public ReactiveCommand<string, bool> SubmitPin { get; }

        public ReactiveCommand<Unit, Unit> UseBiometrics { get; }

        public AuthenticationPageModel(IErrorReporter errorReporter, IAnalyticsTracker analyticsTracker, ISchedulerProvider schedulerProvider,
            ILocalAuthenticationService localAuthenticationService, ISecureStore secureStore, IStateAwareDialogs dialogs,
            IStartupCoordinator startupCoordinator)
        {
            _analyticsTracker = analyticsTracker;
            _localAuthenticationService = localAuthenticationService;
            _secureStore = secureStore;
            _dialogs = dialogs;
            _startupCoordinator = startupCoordinator;

            // Command results come back on the main thread scheduler. Exceptions are passed to the
            // error reporter through ThrownExceptions.
            SubmitPin = ReactiveCommand.CreateFromTask<string, bool>(OnSubmitPin, outputScheduler: schedulerProvider.MainThread);
            SubmitPin.ThrownExceptions.Subscribe(errorReporter.TrackError);
            UseBiometrics = ReactiveCommand.CreateFromTask(OnUseBiometrics, outputScheduler: schedulerProvider.MainThread);
            UseBiometrics.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        public async Task OnViewAppearing()
        {
            _analyticsTracker.TrackEvent("Authentication_ViewPage");
            EnteredPin = string.Empty;
            // The same method backs the UseBiometrics command, so pressing it repeats this check
            // and prompt.
            await OnUseBiometrics();
        }

        public Task OnViewDisappearing() => Task.CompletedTask;

        private async Task OnUseBiometrics()
        {
            var choice = await _secureStore.Get(UserKeys.LocalAuthentication);
            // Only the stored names TouchId or FaceId enable biometrics. Any other stored value,
            // or none, leaves ShowBiometrics false and the method returns without prompting.
            ShowBiometrics = choice == nameof(LocalAuthenticationType.TouchId) || choice == nameof(LocalAuthenticationType.FaceId);
            if (!ShowBiometrics)
                return;

            // Anything but a match leaves the PIN pad.
            if (await _localAuthenticationService.Authenticate() == AuthenticationStatus.Valid)
            {
                _analyticsTracker.TrackEvent("Authentication_Biometric_Success");
                await Unlock();
            }
        }

        private async Task<bool> OnSubmitPin(string pin)
        {
            // The submitted PIN is written to the bound property before it is checked.
            EnteredPin = pin;
            // Ordinal comparison: an entry of "1234" against a stored "1234" gives 0 and unlocks.
            // Any difference in a character or in length gives a non-zero result and takes the
            // failure branch.
            if (string.CompareOrdinal(pin, await _secureStore.Get(UserKeys.Pin)) != 0)
            {
                _analyticsTracker.TrackEvent("Authentication_Pin_Failed");
                // The field is emptied before the alert is awaited, so the pad is already blank
                // while the dialog shows.
                EnteredPin = string.Empty;
                await _dialogs.AlertAsync("Please try again.", "Incorrect PIN", "OK");
                return false;
            }

            _analyticsTracker.TrackEvent("Authentication_Pin_Success");
            await Unlock();
            return true;
        }

        /// <summary>
        /// Shared by the biometric and PIN success paths. The dialog presenter and connectivity
        /// monitoring are set up on the coordinator before the site load is awaited.
        /// </summary>
        private async Task Unlock()
        {
            _startupCoordinator.DialogPresenter = DialogPresenter;
            _startupCoordinator.MonitorConnectivity();
            IsCompleted = false;
            await _startupCoordinator.LoadSites(this);
        }
    }
}
