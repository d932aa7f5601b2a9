/*
 * Backs the login-details screen. LoadUserDetails resets the error and visibility flags, shows any
 * pending success message once, and then fires Load. Load fetches the details through the query,
 * using a key built from the account list, and wraps them in a LoginDetailsViewModel. Load
 * failures go to the API error handler and set ApiErrored, while failures in the other commands
 * are only tracked. IsBusy follows the query's busy flag on the main thread. The change-email and
 * change-password commands resolve page models from the service locator, set their state and push
 * them.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Extensions;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Mobile.TalveTro.Services.Queries;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Device = Xamarin.Forms.Device;

namespace RenraZo.Mobile.TalveTro.Pages.More
{
    public class LoginDetailsPageModel : ReactiveViewModel, INavigationAware, IViewModel
    {
        private readonly IErrorReporter _errorReporter;
        private readonly IApiErrorHandler _apiErrorHandler;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly ILoginDetailsQuery _loginDetailsQuery;
        private readonly IAccountsService _accountsService;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IView _navigationService;
        private readonly global::Xamarin.Essentials.Interfaces.IBrowser _browser;
        private readonly ISnackbar _snackbar;
        /// <summary>
        /// LoadUserDetails shows this text as a success snackbar and then empties it, so each
        /// message appears at most once.
        /// </summary>
        public string SuccessMessage { get; set; } = string.Empty;
        private readonly IServiceLocator _serviceLocator;

        public LoginDetailsPageModel(IAccountsService accountsService,
            ILoginDetailsQuery loginDetailsQuery,
            ISchedulerProvider schedulerProvider,
            IApiErrorHandler apiErrorHandler,
            IErrorReporter errorReporter,
            IAnalyticsTracker analyticsTracker,
            IView navigationService,
            global::Xamarin.Essentials.Interfaces.IBrowser browser,
            ISnackbar snackbar,
            IServiceLocator? serviceLocator = null)
        {
            _accountsService = accountsService;
            _loginDetailsQuery = loginDetailsQuery;
            _schedulerProvider = schedulerProvider;
            _apiErrorHandler = apiErrorHandler;
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _navigationService = navigationService;
            _browser = browser;
            _snackbar = snackbar;
            // When no locator is injected, the global ServiceLocator.Current is used to resolve
            // the change-email and change-password page models.
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;

            // Watches the query's IsBusy through the field path and feeds the woven IsBusy
            // property, delivering changes on the main thread.
            this.WhenAnyValue(x => x._loginDetailsQuery.IsBusy)
                .ToPropertyEx(this, x => x.IsBusy, scheduler: _schedulerProvider.MainThread);

            // Exceptions from OnLoad surface on ThrownExceptions rather than being rethrown, so
            // Load_OnError is the only place a load failure is handled.
            Load = ReactiveCommand.CreateFromTask(_ => OnLoad(), outputScheduler: _schedulerProvider.MainThread);
            Load.ThrownExceptions.Subscribe(Load_OnError);

            Cancel = ReactiveCommand.CreateFromTask(OnCancel, outputScheduler: _schedulerProvider.MainThread);
            // For the navigation commands a failure is only reported, with no flag or message
            // shown to the user.
            Cancel.ThrownExceptions.Subscribe(errorReporter.TrackError);

            ViewYourInformation = ReactiveCommand.CreateFromTask(OnViewYourInformation, outputScheduler: _schedulerProvider.MainThread);
            ViewYourInformation.ThrownExceptions.Subscribe(errorReporter.TrackError);

            ChangeEmailAddress =
                ReactiveCommand.CreateFromTask(OnChangeEmailAddress, outputScheduler: _schedulerProvider.MainThread);
            ChangeEmailAddress.ThrownExceptions.Subscribe(errorReporter.TrackError);

            ChangePassword =
                ReactiveCommand.CreateFromTask(OnChangePassword, outputScheduler: _schedulerProvider.MainThread);
            ChangePassword.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        [ObservableAsProperty]
        public bool IsBusy { get; }

        [Reactive]
        public string Username { get; private set; }

        [Reactive]
        public string Password { get; private set; }

        [Reactive]
        public bool ApiErrored { get; private set; }

        [Reactive]
        public bool ShowLoginDetails { get; set; }

        [Reactive]
        public LoginDetailsViewModel LoginDetails { get; private set; }

        public ReactiveCommand<Unit, Unit> Load { get; }

        public ReactiveCommand<Unit, Unit> Cancel { get; }

        public ReactiveCommand<Unit, Unit> ViewYourInformation { get; }

        public ReactiveCommand<Unit, Unit> ChangeEmailAddress { get; }

        public ReactiveCommand<Unit, Unit> ChangePassword { get; }

        public string Id => "LoginDetailsPage";

        public Task OnViewAppearing()
        {
            _analyticsTracker.TrackEvent("AccountDetails_ViewPage");
            return Task.CompletedTask;
        }

        public Task OnViewDisappearing()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Entry point for showing the page's data, and it must run before Load to reset state.
        /// </summary>
        public void LoadUserDetails()
        {
            // Clears any loading dialog still showing, if the base class has a presenter set.
            DialogPresenter?.HideLoading();
            ApiErrored = false;
            // Details stay hidden until OnLoad succeeds and sets this back to true.
            ShowLoginDetails = false;
            _analyticsTracker.TrackEvent("AccountDetails_ViewPage");

            if (!string.IsNullOrEmpty(SuccessMessage))
            {
                _snackbar.ShowMessageSuccess(SuccessMessage);
                SuccessMessage = string.Empty;
            }

            // Runs Load once through InvokeCommand, which skips the call if Load cannot execute,
            // for example while a previous load is still running.
            Observable.Return(Unit.Default).InvokeCommand(Load);
        }

        private async Task OnLoad()
        {
            // The cache key ties the cached result to the current set of accounts.
            var loginDetails = await _loginDetailsQuery.GetLoginDetails(GetCacheKey());

            // Zero-width spaces are added to the email here, and OnChangeEmailAddress strips them
            // again before passing the address on.
            LoginDetails = new LoginDetailsViewModel
                           {
                               EmailAddress = loginDetails.EmailAddress.AddZeroWidthSpaces(),
                               Password = loginDetails.Password
                           };

            // Reached only after a successful fetch, which also clears an error flag left by an
            // earlier failed attempt.
            ShowLoginDetails = true;
            ApiErrored = false;
        }

        /// <summary>
        /// Receives every exception from Load. It reports the exception to both handlers and flags
        /// the API error for the view.
        /// </summary>
        private void Load_OnError(Exception e)
        {
            _apiErrorHandler.HandleException(e);
            _errorReporter.TrackError(e);
            ApiErrored = true;
        }

        private async Task OnCancel()
        {
            _analyticsTracker.TrackEvent("AccountDetails_Cancel");
            await _navigationService.PopPage();
        }

        private async Task OnViewYourInformation()
        {
            // Opens the policy page outside the app, in the device's external browser.
            await _browser.OpenAsync("https://energy-supplier.example/about-us/legal/mobile-app-privacy-policy", global::Xamarin.Essentials.BrowserLaunchMode.External);
        }

        private string GetCacheKey()
        {
            // Hyphen-joins the account entries and adds a fixed suffix. For example, accounts A1
            // and B2 give "A1-B2-customer-info/logindetails", and an empty list gives
            // "-customer-info/logindetails".
            return string.Join("-", _accountsService.Accounts) + "-customer-info/logindetails";
        }

        private async Task OnChangeEmailAddress()
        {
            var changeEmailPageModel = _serviceLocator.GetInstance<ChangeEmailPageModel>();
            // The zero-width spaces are removed so the change page receives the address as it was
            // loaded.
            changeEmailPageModel.CurrentEmail = LoginDetails.EmailAddress.RemoveZeroWidthSpaces();
            changeEmailPageModel.SetState();
            await this._navigationService.PushPage(changeEmailPageModel);
        }

        private async Task OnChangePassword()
        {
            var changePasswordPage = _serviceLocator.GetInstance<ChangePasswordPageModel>();
            // Unlike change-email, no current value is passed; only SetState is called before
            // pushing.
            changePasswordPage.SetState();
            await _navigationService.PushPage(changePasswordPage);
        }
        
    }
}
