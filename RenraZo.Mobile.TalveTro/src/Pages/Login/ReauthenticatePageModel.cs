/*
 * Drives reauthentication in two steps. Login opens the identity service's authorize URL in the
 * system browser with the reauthenticate redirect, and CompleteLogin later receives the returned
 * link. The first-run service consumes that link and finishes the reauthentication; any failure
 * there is reported, an alert invites a retry and nothing further runs. Only after success does
 * the startup coordinator take this page's dialog presenter, watch connectivity and load the sites
 * with this page as listener.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.FirstRun;
using RenraZo.Xamarin.Identity;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Pages.Login
{
    /// <summary>
    /// Signs the user in again when the session can't be renewed: the web sign-in returns to the
    /// reauthenticate callback, whose tokens replace the old ones; then the sites load as at unlock.
    /// </summary>
    public class ReauthenticatePageModel : ReactiveViewModel, IViewModel, ISitesLoadedListener
    {
        private readonly IErrorReporter _errorReporter;
        private readonly IIdentityService _identityService;
        private readonly IIdentityConfiguration _identityConfiguration;
        private readonly IBrowser _browser;
        private readonly IFirstRunService _firstRunService;
        private readonly IStartupCoordinator _startupCoordinator;

        public string Id => "ReauthenticatePage";
        public static bool ShouldResetPin { get; set; }

        public bool IsCompleted { get; set; }

        public ReactiveCommand<Unit, Unit> Login { get; }

        /// <summary>
        /// Takes the callback link the web sign-in returned to.
        /// </summary>
        public ReactiveCommand<string, Unit> CompleteLogin { get; }

        public ReauthenticatePageModel(IErrorReporter errorReporter, ISchedulerProvider schedulerProvider, IIdentityService identityService,
            IIdentityConfiguration identityConfiguration, IBrowser browser, IFirstRunService firstRunService, IStartupCoordinator startupCoordinator)
        {
            _errorReporter = errorReporter;
            _identityService = identityService;
            _identityConfiguration = identityConfiguration;
            _browser = browser;
            _firstRunService = firstRunService;
            _startupCoordinator = startupCoordinator;

            Login = ReactiveCommand.CreateFromTask(OnLogin, outputScheduler: schedulerProvider.MainThread);
            Login.ThrownExceptions.Subscribe(errorReporter.TrackError);
            CompleteLogin = ReactiveCommand.CreateFromTask<string>(OnCompleteLogin, outputScheduler: schedulerProvider.MainThread);
            // Sign-in failures are already caught inside OnCompleteLogin, so this subscription
            // sees only errors from the steps after its try block, such as site loading.
            CompleteLogin.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        private Task OnLogin()
        {
            var signInUrl = _identityService.CreateAuthorizeUrl(_identityConfiguration.ReauthenticateRedirectUri);
            // The task ends once the browser is launched; the sign-in result arrives separately
            // through CompleteLogin.
            return _browser.OpenAsync(signInUrl, BrowserLaunchMode.SystemPreferred);
        }

        private async Task OnCompleteLogin(string callback)
        {
            try
            {
                // If handling the callback throws, CompleteReauthenticate is not attempted.
                await _firstRunService.HandleRedirectUrl(callback);
                await _firstRunService.CompleteReauthenticate();
            }
            catch (Exception e)
            {
                // As at the first sign-in, a failed or abandoned sign-in can be tried again.
                _errorReporter.TrackError(e);
                // When DialogPresenter is unset, the failure is only reported.
                DialogPresenter?.ShowAlert("Please try to sign in again.", "We couldn't sign you in");
                return;
            }

            // The presenter is assigned first so it is already set when MonitorConnectivity and
            // LoadSites run.
            _startupCoordinator.DialogPresenter = DialogPresenter;
            _startupCoordinator.MonitorConnectivity();
            // IsCompleted is cleared before loading starts, and this page is passed in as the
            // listener for the load.
            IsCompleted = false;
            await _startupCoordinator.LoadSites(this);
        }
    }
}
