/*
 * Drives a "More" screen as a ReactiveUI view model. Each tap is a command that does one of three
 * things: pushes a page model resolved from a service locator, opens an external browser link, or
 * runs the logout or log-id sharing flows. The constructor stores its dependencies and builds
 * every command with main-thread output and error tracking. Logout is routed through the service
 * status controller, which receives both DoLogout and this instance. OnServiceAvailable repeats
 * the logout confirmation and then hides the outage display.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CommonServiceLocator;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Extensions;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Dashboard;
using RenraZo.Mobile.TalveTro.Pages.Login;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Mobile.TalveTro.Services.FeatureToggles;
using RenraZo.Mobile.TalveTro.Services.ServiceStatus;
using RenraZo.Xamarin.Identity;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using RenraZo.Xamarin.Infrastructure.SecureStore;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Pages.More
{
    public class MorePageModel : ReactiveObject, INavigationAware, IInterrupted, IReactiveViewModel
    {
        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IIdentityService _identityService;
        private readonly IAppConfiguration _appConfiguration;
        private readonly ISecureStore _secureStore;
        private readonly IView _navigationService;
        private readonly IStateAwareDialogs _dialogs;
        private readonly IVersionTracking _versionTracking;
        private readonly IBrowser _browser;
        private readonly IClipboard _clipboard;
        private readonly IReportIssueService _reportIssueService;
        private readonly IApplicationLifecycleObserver _applicationLifecycleObserver;
        private readonly IServiceStatusController _serviceStatusController;
        private readonly IServiceLocator _serviceLocator;
        private readonly IFeatureToggles _featureToggles;
        /// <summary>
        /// Set once in the constructor with a display prefix. ShareLogId reads the raw value from
        /// configuration again rather than this property.
        /// </summary>
        [Reactive] public string LogId { get; set; }
        public string Id => "MorePage";
        public ReactiveCommand<Unit, Unit> ViewLoginDetails { get; }
        public ReactiveCommand<Unit, Unit> Logout { get; }
        public ReactiveCommand<string, Unit> ViewLink { get; }
        public ReactiveCommand<Unit, Unit> TermsAndConditions { get; }
        public ReactiveCommand<Unit, Unit> Analytics { get; }
        public ReactiveCommand<Unit, Unit> Notifications { get; }
        public ReactiveCommand<Unit, Unit> ContactUs { get; }
        public ReactiveCommand<Unit, Unit> AddAnotherAccount { get; }
        public ReactiveCommand<Unit, Unit> ViewPromotion { get; }
        /// <summary>
        /// Recomputed on every read from the version tracker's current version.
        /// </summary>
        public string Version => "App version " + _versionTracking.CurrentVersion;
        public string YourDetailsUrl { get; } = "https://account.example/your-details?utm_campaign%3Dupdate_talvetro_app%26utm_medium%3Dmobile_app%26utm_source%3Daccount_app%26utm_content%3Dupdate_details%26WT.mc_id%3Dmobile_app%7Caccount_app%7Cupdate_talvetro_app%7Cupdate_details";
        public ReactiveCommand<Unit, Unit> ShareLogId { get; }
        /// <summary>
        /// Not read or written anywhere in this class.
        /// </summary>
        public IDialogPresenter DialogPresenter { get; set; }

        public MorePageModel(IErrorReporter errorReporter, IAnalyticsTracker analyticsTracker,
            ISchedulerProvider schedulerProvider, IIdentityService identityService, 
            IAppConfiguration appConfiguration, ISecureStore secureStore, IView navigationService,
            IStateAwareDialogs dialogs, IVersionTracking versionTracking, IBrowser browser, 
            IClipboard clipboard, IReportIssueService reportIssueService, IApplicationLifecycleObserver applicationLifecycleObserver,
            IServiceStatusController serviceStatusController, IFeatureToggles featureToggles, IServiceLocator serviceLocator = null)
        {
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _identityService = identityService;
            _appConfiguration = appConfiguration;
            _secureStore = secureStore;
            _navigationService = navigationService;
            _dialogs = dialogs;
            _versionTracking = versionTracking;
            _browser = browser;
            _clipboard = clipboard;
            _applicationLifecycleObserver = applicationLifecycleObserver;
            _serviceStatusController = serviceStatusController;
            _reportIssueService = reportIssueService;
            _featureToggles = featureToggles;
            // Must be assigned before the terms and conditions page model is resolved further
            // down. When no locator is injected, the global current locator is used.
            _serviceLocator = serviceLocator ?? CommonServiceLocator.ServiceLocator.Current;

            var logId = appConfiguration.LogId;
            LogId = $"Log Id: {logId}";

            // The output scheduler delivers each command's results on the main thread. Subscribing
            // to ThrownExceptions sends failures to the error reporter; in ReactiveUI, an
            // unobserved ThrownExceptions stream passes errors to the default exception handler
            // instead.
            ViewLoginDetails = ReactiveCommand.CreateFromTask(OnViewLoginDetails, outputScheduler: _schedulerProvider.MainThread);
            ViewLoginDetails.ThrownExceptions.Subscribe(e => _errorReporter.TrackError(e));
            ViewLoginDetails.Subscribe();

            ViewLink = ReactiveCommand.CreateFromTask<string>(OnViewLink, outputScheduler: _schedulerProvider.MainThread);
            ViewLink.ThrownExceptions.Subscribe(errorReporter.TrackError);

            ContactUs = ReactiveCommand.CreateFromTask(OnContactUs, outputScheduler: _schedulerProvider.MainThread);
            ContactUs.ThrownExceptions.Subscribe(errorReporter.TrackError);

            Logout = ReactiveCommand.CreateFromTask(OnLogout, outputScheduler: _schedulerProvider.MainThread);
            // Unlike the commands above, errors here go through a project extension method rather
            // than a direct TrackError subscription.
            Logout.ThrownExceptions.SubscribeSafeErrorReporting();

            ViewPromotion = ReactiveCommand.CreateFromTask(OnViewPromotion, outputScheduler: _schedulerProvider.MainThread);
            ViewPromotion.ThrownExceptions.SubscribeSafeErrorReporting();

            // get instance for terms and conditions
            var termsAndConditionsPageModel = _serviceLocator.GetInstance<TermsAndConditionsPageModel>();

            TermsAndConditions = ReactiveCommand.CreateFromObservable((Unit p) =>
                {
                    return _navigationService.PushPage(termsAndConditionsPageModel, null, false, true);
                }, outputScheduler: _schedulerProvider.MainThread);
            TermsAndConditions.ThrownExceptions.Subscribe(e => _errorReporter.TrackError(e));
            TermsAndConditions.Subscribe();

            ShareLogId = ReactiveCommand.CreateFromTask(OnShareLogId, outputScheduler: _schedulerProvider.MainThread);
            ShareLogId.ThrownExceptions.Subscribe(errorReporter.TrackError);

            Analytics = ReactiveCommand.CreateFromObservable<Unit, Unit>(ShowAnalytics, outputScheduler: _schedulerProvider.MainThread);
            Analytics.ThrownExceptions.Subscribe(e => _errorReporter.TrackError(e));
            Analytics.Subscribe();

            Notifications = ReactiveCommand.CreateFromObservable<Unit, Unit>(ShowNotifications, outputScheduler: _schedulerProvider.MainThread);
            Notifications.ThrownExceptions.Subscribe(e => _errorReporter.TrackError(e));
            Notifications.Subscribe();

            AddAnotherAccount = ReactiveCommand.CreateFromObservable<Unit,Unit>(ShowAddAnotherAccount, outputScheduler: _schedulerProvider.MainThread);
            AddAnotherAccount.ThrownExceptions.Subscribe(e => _errorReporter.TrackError(e));
            AddAnotherAccount.Subscribe();
        }

         /// <summary>
         /// When the "LoginDetails" toggle check returns true, pushes the login details page with
         /// ShowLoginDetails set to false before navigation. Otherwise it opens YourDetailsUrl
         /// externally and records it under the same event name that ViewLink uses.
         /// </summary>
         private async Task OnViewLoginDetails()
         {
             if (_featureToggles.IsEnabled("LoginDetails", true))
             {
                 var loginDetailsPageModel = _serviceLocator.GetInstance<LoginDetailsPageModel>();
                 loginDetailsPageModel.ShowLoginDetails = false;
                 await _navigationService.PushPage(loginDetailsPageModel, null, false, true);
             }
             else
             {
                 _analyticsTracker.TrackEvent("MorePage_ViewLinkTapped","Url", YourDetailsUrl);
                 // ConfigureAwait(true) resumes on the captured context, keeping the continuation
                 // on the UI thread; the same applies to the other awaits in this class.
                 await _browser.OpenAsync(YourDetailsUrl, BrowserLaunchMode.External).ConfigureAwait(true);
             }
        }

        /// <summary>
        /// The analytics event is recorded before resolution, so it is logged even if resolving or
        /// pushing the page fails.
        /// </summary>
        private IObservable<Unit> ShowAddAnotherAccount(Unit ignored)
        {
            _analyticsTracker.TrackEvent("AttachAProduct_ViewPage");
            AddAnotherAccountPageModel addAnotherAccountPageModel = _serviceLocator.GetInstance<AddAnotherAccountPageModel>();
            return _navigationService.PushPage(addAnotherAccountPageModel, null, false, true);
        }

        /// <summary>
        /// The opt-in state is set on the resolved page model before it is pushed, so the page has
        /// it when shown.
        /// </summary>
        private IObservable<Unit> ShowAnalytics(Unit ignored)
        {   
            AnalyticsPageModel _analyticsPageModel = _serviceLocator.GetInstance<AnalyticsPageModel>();
            _analyticsPageModel.SetUserOptedInToAnalytics();
            return _navigationService.PushPage(_analyticsPageModel, null, false, true);
        }

        /// <summary>
        /// Toggle values are set on the page model before navigation, in the same order as
        /// ShowAnalytics.
        /// </summary>
        private IObservable<Unit> ShowNotifications(Unit ignored)
        {
            NotificationsPageModel _notificationsPageModel = _serviceLocator.GetInstance<NotificationsPageModel>();
            _notificationsPageModel.SetToggleValues();
            return _navigationService.PushPage(_notificationsPageModel, null, false, true);
        }

        private async Task OnContactUs()
        {
            _analyticsTracker.TrackEvent("MorePage_ContactUsTapped");
            // Assigning Query replaces any query string already present in the configured
            // ContactUsUrl; the path and host are kept.
            var uriBuilder = new UriBuilder(_appConfiguration.ContactUsUrl)
            {
                Query = "utm_campaign=ge_talvetro_app&utm_medium=mobile_app&utm_source=account_app&utm_content=ge&WT.mc_id=mobile_app|account_app|ge_talvetro_app|ge"
            };
            await _browser.OpenAsync(uriBuilder.Uri, BrowserLaunchMode.External).ConfigureAwait(true);
        }

        /// <summary>
        /// Receives its URL as the command parameter, so the view decides which link is opened; the
        /// URL is logged before the browser is launched.
        /// </summary>
        private async Task OnViewLink(string url)
        {
            _analyticsTracker.TrackEvent("MorePage_ViewLinkTapped", "Url", url);
            await _browser.OpenAsync(url, BrowserLaunchMode.External).ConfigureAwait(true);
        }

        /// <summary>
        /// Does not log out directly. It passes DoLogout and this instance to the service status
        /// controller, which decides when DoLogout runs.
        /// </summary>
        private async Task OnLogout()
        {
            await _serviceStatusController.PerformMobileLogonCheck(DoLogout, this).ConfigureAwait(true);
        }

        /// <summary>
        /// Records the press before asking, so cancelled logouts are tracked too.
        /// </summary>
        private async Task DoLogout()
        {
            _analyticsTracker.TrackEvent("MorePage_LogoutPressed");

            var confirmed = await _dialogs.ConfirmAsync("To log back in you'll have to re-enter your login details and set up a new PIN.",
                 "Are you sure you want to log out?", "Log out", "Cancel").ConfigureAwait(true);

            // check, if confirmed, then proceed with intiating the logout sequence
            if (confirmed)
            {
                // Resolved only after the user confirms, so cancelling creates no logout page
                // model. The push passes true as its third argument, where every other push in
                // this class passes false.
                var logoutPageModel = _serviceLocator.GetInstance<LogoutPageModel>();
                await _navigationService.PushPage(logoutPageModel, null, true, true);
            }
        }

        /// <summary>
        /// Runs the full confirmation flow again, awaits it to completion whether the user confirms
        /// or cancels, and only then hides the outage. It returns Unit.Default so the result fits
        /// an observable-style Unit contract.
        /// </summary>
        public async Task<Unit> OnServiceAvailable()
        {
            await DoLogout().ConfigureAwait(true);
            await _serviceStatusController.HideServiceOutage().ConfigureAwait(true);
            return Unit.Default;
        }

        private async Task OnShareLogId()
        {
            // The diagnostic record is created before the id is checked, so it is produced even
            // when no log id exists.
            _reportIssueService.CreateDiagnosticRecord();

            var id = _appConfiguration.LogId;
            // With a null or empty log id the method returns silently: nothing goes to the
            // clipboard and no alert is shown.
            if (string.IsNullOrEmpty(id))
            {
                return;
            }

            // Put the log id in the clipboard
            await _clipboard.SetTextAsync(id).ConfigureAwait(true);

            // The alert shows the raw id without the "Log Id: " prefix used by the LogId property.
            var alert = new AlertConfig { OkText = "Ok", Message = $"Your LogId is {id}, and has been copied to the clipboard", Title = "Diagnostic Report Created", AndroidStyleId = AppConstants.AlertAndroidStyleId };
            await _dialogs.AlertAsync(alert).ConfigureAwait(true);
        }

        /// <summary>
        /// Marked async but contains no await, so it completes synchronously once the promotion
        /// command has been invoked.
        /// </summary>
        private async Task OnViewPromotion()
        {
            var promotionViewModel = _serviceLocator.GetInstance<PromotionViewModel>();
            // InvokeCommand runs the promotion command with "More" as its parameter only if that
            // command can execute at that moment. The method does not wait for the promotion to
            // finish.
            Observable.Return("More").InvokeCommand(promotionViewModel.ViewPromotion);
        }

        /// <summary>
        /// Records a page view each time the view appears and returns an already-completed task, so
        /// callers never wait.
        /// </summary>
        public Task OnViewAppearing()
        {
            _analyticsTracker.TrackEvent("MorePage_ViewPage");
            return Task.CompletedTask;
        }
        /// <summary>
        /// Does nothing on disappearing; it exists to satisfy the view model contract with a
        /// completed task.
        /// </summary>
        public Task OnViewDisappearing()
        {
            return Task.CompletedTask;
        }
    }
}
