/*
 * Shows a full-screen error whose texts and single action button depend on the error type given to
 * SetErrorType, and carries out that action when the button is pressed. The Retry action asks the
 * startup coordinator to load sites again. The page then closes itself through CloseTarget when a
 * later sites-loaded notification arrives without an error. OnViewAppearing and OnViewDisappearing
 * keep IsShown current, so a hidden instance ignores those notifications. IsLoading mirrors the
 * accounts service's busy flag so the view can show progress.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Login;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Pages.FullscreenError
{
    public class FullscreenErrorPageModel : ReactiveViewModel, INavigationAware, ISitesLoadedListener, IViewModel
    {
        #region Private fields

        private const string CustomerHelpline = "0123 456 7890";
        private const string TalveTroLoginUrl = "https://account.example/your-account/login";

        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IView _navigationService;
        private readonly IAccountsService _accountsService;
        private readonly IPhoneDialer _phoneDialer;
        private readonly IBrowser _browser;
        private readonly IStartupCoordinator _startupCoordinator;
        private readonly IServiceLocator _serviceLocator;

        #endregion

        #region Bindable properties

        public string Id => "FullscreenErrorPage";

        [Reactive]
        public string TitleText { get; set; }

        [Reactive]
        public string DescriptionText { get; set; }

        [Reactive]
        public FormattedString SecondDescriptionText { get; set; }

        [Reactive]
        public string ActionText { get; set; }

        public ReactiveCommand<Unit, Unit> ActionCommand { get; }

        #endregion

        /// <summary>
        /// Holds the enum's default value until SetErrorType is first called.
        /// </summary>
        public FullscreenErrorType ErrorType { get; private set; }

        /// <summary>
        /// Invoked by OnSitesLoaded to close the page, so it must be assigned before sites can
        /// finish loading while the page is shown.
        /// </summary>
        public Action CloseTarget { get; set; }

        [ObservableAsProperty]
        public bool IsLoading { get; }

        public bool IsShown { get; set; }

        public bool IsCompleted { get; set; }

        /// <summary>
        /// ErrorType is assigned and the analytics event is sent before the switch, so an unknown
        /// value is still stored and tracked before the exception is thrown.
        /// </summary>
        public void SetErrorType(FullscreenErrorType fullscreenErrorType)
        {
            ErrorType = fullscreenErrorType;

            _analyticsTracker.TrackEvent("DEV_DEBUG_FullscreenErrorType_" + ErrorType);

            switch (fullscreenErrorType)
            {
                case FullscreenErrorType.RetryAccountInfo:
                    TitleText = "Sorry, something’s gone wrong";
                    DescriptionText =
                        "We couldn't load your account information, please try again.";
                    // Relies on Xamarin.Forms' implicit conversion from string to FormattedString,
                    // which gives an empty text.
                    SecondDescriptionText = string.Empty;
                    ActionText = "Retry";
                    break;
                case FullscreenErrorType.CallAccountInfo:
                    TitleText = "Sorry, something’s gone wrong";
                    DescriptionText =
                        $"We couldn't load your account information.\nPlease call us on {CustomerHelpline} and we'll be happy to help.";
                    SecondDescriptionText = string.Empty;
                    ActionText = "Call " + CustomerHelpline;
                    break;
                case FullscreenErrorType.Logout:
                    TitleText = "Sorry, something’s gone wrong";
                    DescriptionText =
                        "Something’s gone wrong and we need you to log out. Please then log in again to access your accounts.";
                    SecondDescriptionText = string.Empty;
                    ActionText = "Log out";
                    break;
                case FullscreenErrorType.NoSites:
                    TitleText = "We’re sorry...";
                    DescriptionText = "We couldn’t load your account information.";
                    SecondDescriptionText =
                        "This app isn’t yet compatible for Pay as You Go or GARRILIX phone and broadband customers. You’ll need to continue to access your account via the website.";
                    ActionText = "Log out";
                    break;
                case FullscreenErrorType.NoLinkedAccounts:
                    TitleText = "We're sorry... ";
                    DescriptionText = $"We're having trouble loading your account details. You may need to attach your account to your online profile via our website.";
                    // The span text ends with two spaces and builds a message with one bold phrase
                    // in the middle.
                    var formattedString = new FormattedString();
                    formattedString.Spans.Add(new Span {Text = "Our app doesn't yet support "});
                    formattedString.Spans.Add(new Span {Text = "Pay As You Go", FontAttributes = FontAttributes.Bold});
                    formattedString.Spans.Add(new Span {Text = " customers.  "});
                    SecondDescriptionText = formattedString;
                    ActionText = "Attach accounts";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(fullscreenErrorType), fullscreenErrorType, null);
            }
        }

        public FullscreenErrorPageModel(
            IErrorReporter errorReporter,
            IAnalyticsTracker analyticsTracker,
            ISchedulerProvider schedulerProvider,
            IView navigationService,
            IAccountsService accountsService,
            IPhoneDialer phoneDialer,
            IBrowser browser,
            IStartupCoordinator startupCoordinator,
            IServiceLocator serviceLocator = null)
        {
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _navigationService = navigationService;
            _accountsService = accountsService;
            _phoneDialer = phoneDialer;
            _browser = browser;
            _startupCoordinator = startupCoordinator;
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;

            // These defaults match the RetryAccountInfo texts, so the page has content even if it
            // is bound before SetErrorType runs.
            TitleText = "Sorry, something’s gone wrong";
            DescriptionText = "We couldn't load your account information, please try again.";
            SecondDescriptionText = string.Empty;
            ActionText = "Retry";

            // No canExecute observable is given, so the button is disabled only while a previous
            // press is still running. The command's output is delivered on the main thread.
            ActionCommand = ReactiveCommand.CreateFromTask(
                cancellationToken => OnAction(),
                 null,
                 _schedulerProvider.MainThread);
            // Routes failures from OnAction, such as the ArgumentOutOfRangeException for an
            // unknown type, to the error reporter. Without this subscriber, ReactiveUI would pass
            // them to its default exception handler.
            ActionCommand.ThrownExceptions.Subscribe(errorReporter.TrackError);

            // Follows IsBusy through the WhenAny expression and republishes it on the main thread
            // as IsLoading, which starts as false.
            this
                .WhenAny(x => x._accountsService.IsBusy, x => x.Value)
                .ObserveOn(_schedulerProvider.MainThread)
                .ToPropertyEx(
                    this,
                    x => x.IsLoading,
                    false,
                    scheduler: _schedulerProvider.MainThread);

            // Every loading notification is handled on the main thread, even while the page is not
            // shown. OnSitesLoaded filters them.
            accountsService.LoadingNotifications.ObserveOn(_schedulerProvider.MainThread).Subscribe(OnSitesLoaded);
        }

        private void OnSitesLoaded(SitesLoaded sitesLoaded)
        {
            // The page closes only when it is visible and the load succeeded. A NoSites page stays
            // open even after a successful load, because its only way out is logging out.
            if (!IsShown || sitesLoaded.IsErrored || ErrorType == FullscreenErrorType.NoSites)
            {
                return;
            }
            CloseTarget();
        }

        private async Task OnAction()
        {
            _analyticsTracker.TrackEvent("FullscreenError_Action_Pressed");

            switch (ErrorType)
            {
                case FullscreenErrorType.RetryAccountInfo:
                    // IsCompleted is cleared before the reload starts. The page passes itself to
                    // LoadSites, which matches its role as the sites-loaded listener.
                    IsCompleted = false;
                    await _startupCoordinator.LoadSites(this);
                    break;
                case FullscreenErrorType.CallAccountInfo:
                    _phoneDialer.Open(CustomerHelpline);
                    break;
                case FullscreenErrorType.Logout:
                // Logout and NoSites both resolve a LogoutPageModel from the service locator and
                // push it.
                case FullscreenErrorType.NoSites:
                    var logoutViewModel = _serviceLocator.GetInstance<LogoutPageModel>();
                    await _navigationService.PushPage(logoutViewModel, sleepAfterPush: true);
                    break;
                case FullscreenErrorType.NoLinkedAccounts:
                    // UriBuilder turns the constant login address into a Uri, which is opened in
                    // the external browser rather than inside the app.
                    var uri = new UriBuilder(TalveTroLoginUrl);
                    await _browser.OpenAsync(uri.Uri, BrowserLaunchMode.External);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public Task OnViewAppearing()
        {
            _analyticsTracker.TrackEvent("FullscreenError_ViewPage");
            // Setting IsShown here allows OnSitesLoaded to close the page. OnViewDisappearing
            // clears it again.
            IsShown = true;
            return Task.CompletedTask;
        }

        public Task OnViewDisappearing()
        {
            IsShown = false;
            return Task.CompletedTask;
        }
    }
}
