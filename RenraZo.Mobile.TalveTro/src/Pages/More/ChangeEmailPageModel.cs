/*
 * Drives a two-step change-email screen. In the first step the user enters a new address and a
 * confirmation, and reactive subscriptions validate both as they change. OkNext then switches the
 * page to a password step. Submit sends the old address, new address and password to the
 * update-email command. The command's string result decides what happens next: on success a
 * message is set for the login-details page and this page is popped; any other result shows an
 * alert and clears the password.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CommonServiceLocator;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Pages.More
{
    public class ChangeEmailPageModel : ReactiveViewModel, INavigationAware
    {
        public const string EmailValidation = @"^([a-zA-Z0-9_\'\-\+\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,24}|[0-9]{1,3})(\]?)$";
        public const string EmailValidationError =
            "Email address must include @ and can contain only letters, numbers, dots and dashes (including underscores~).";
        public const string ConfirmEmailValidationError = 
            "Please confirm your new email address. Email addresses must match.";

        /// <summary>
        /// Shown both when the call throws and when it returns a result that SetError does not
        /// recognise.
        /// </summary>
        public const string ApiError = "There’s nothing you need to do.Please try again later.";
        public const string ApiErrorTitle = "Sorry, you can’t view your login details right now.";

        public const string AccountLockedError =
            "The account linked to this email address is locked due to multiple login attempts using incorrect details. Please try again later.";
        public const string AccountLockedErrorTitle = "You can’t update your email address right now";

        public const string InvalidLoginPasswordError = "The password you have provided is incorrect. Try again with the correct password. ";
        public const string InvalidLoginPasswordErrorTitle = "Incorrect password";

        
        public const string ProfileExistsErrorTitle = "Email address already in use";    
        public const string ProfileExistsError =
            "The new email address you have entered is already in use. Try again with a different email address.";
        
        
        private readonly IErrorReporter _errorReporter;
        private readonly IApiErrorHandler _apiErrorHandler;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IUpdateEmailCommand _updateEmailCommand;
        private readonly IView _navigationService;
        private readonly ISnackbar _snackbar;
        private readonly IServiceLocator _serviceLocator;

        [Reactive]
        public string CurrentEmail { get; set; }
        
        [Reactive]
        public string NewEmail { get; set; }

        [Reactive] public string NewEmailErrorText { get; set; }

        [ObservableAsProperty]
        public bool NewEmailHasError { get; }
        
        
        [Reactive]
        public string ConfirmEmail { get; set; }

        [Reactive]
        public string ConfirmEmailErrorText { get; set; }

        [ObservableAsProperty]
        public bool ConfirmEmailHasError { get; }
        
        [Reactive]
        public string Password { get; set; }

        [Reactive]
        public bool ShowEmailInput { get; set; }
        
        [Reactive]
        public bool ShowConfirmPassword { get; set; }
        
        public ReactiveCommand<Unit, Unit> OkNext { get; }
        public ReactiveCommand<Unit, Unit> Submit { get; }
        
        
        
        public ChangeEmailPageModel(
            IErrorReporter errorReporter,
            ISchedulerProvider schedulerProvider,
            IAnalyticsTracker analyticsTracker,
            IView navigationService,
            IUpdateEmailCommand updateEmailCommand,
            IApiErrorHandler apiErrorHandler,
            ISnackbar snackbar,
            IServiceLocator serviceLocator = null)
        {
            NewEmail = string.Empty;
            NewEmailErrorText = string.Empty;
            ConfirmEmail = string.Empty;
            ConfirmEmailErrorText = string.Empty;
            Password = string.Empty;

            _errorReporter = errorReporter;
            _schedulerProvider = schedulerProvider;
            _analyticsTracker = analyticsTracker;
            _navigationService = navigationService;
            _updateEmailCommand = updateEmailCommand;
            _apiErrorHandler = apiErrorHandler;
            _snackbar = snackbar;
            // When no locator is injected, the process-wide one is used; OnSubmit needs it to
            // reach the login-details page model.
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;

            // OkNext is enabled only while both address fields are non-empty and neither currently
            // has an error text. The error texts are recomputed by the subscriptions further down,
            // so enablement follows their latest values.
            var okCanExecute = this.WhenAnyValue(x => x.NewEmail, x => x.ConfirmEmail, x => x.NewEmailErrorText,
                x => x.ConfirmEmailErrorText,
                (newEmail, confirmEmail, newEmailErrorText, confirmEmailErrorText) =>
                    !string.IsNullOrEmpty(newEmail)
                    && !string.IsNullOrEmpty(confirmEmail)
                    && string.IsNullOrEmpty(NewEmailErrorText)
                    && string.IsNullOrEmpty(ConfirmEmailErrorText));
            
            var submitCanExecute = this.WhenAnyValue(x => x.Password, password => !string.IsNullOrEmpty(password));

            OkNext = ReactiveCommand.CreateFromTask(OnOkNext, okCanExecute, schedulerProvider.MainThread);
            // Routing ThrownExceptions to the error reporter keeps a command failure from reaching
            // ReactiveUI's default exception handler.
            OkNext.ThrownExceptions.Subscribe(errorReporter.TrackError);
            
            // Submit is enabled by a non-empty password alone. ShowError clears Password, so after
            // any failed attempt the user must type it again.
            Submit = ReactiveCommand.CreateFromTask(OnSubmit, submitCanExecute, schedulerProvider.MainThread);
            Submit.ThrownExceptions.Subscribe(errorReporter.TrackError);

            // The HasError flags are true whenever the matching error text has at least one
            // character. The constructor starts each text as an empty string, so the flags start
            // false.
            this.WhenAny(x => x.NewEmailErrorText, x => x.Value.Count() > 0)
                .ToPropertyEx(this, x => x.NewEmailHasError, scheduler: schedulerProvider.MainThread);
            this.WhenAny(x => x.ConfirmEmailErrorText, x => x.Value.Count() > 0)
                .ToPropertyEx(this, x => x.ConfirmEmailHasError, scheduler: schedulerProvider.MainThread);
            
            // An empty new address deliberately yields no error, so nothing is flagged before the
            // user types. OkNext still stays disabled in that case because of its own emptiness
            // check.
            this.WhenAnyValue(x => x.NewEmail)
                .ObserveOn(schedulerProvider.MainThread)
                .Subscribe(x => NewEmailErrorText =
                    string.IsNullOrEmpty(x)
                        ? string.Empty
                        : Regex.IsMatch(NewEmail, EmailValidation)
                            ? string.Empty
                            : EmailValidationError);
            
            // The confirmation is compared with NewEmail whenever either field changes.
            this.WhenAnyValue(x => x.ConfirmEmail, x => x.NewEmail, (confirmEmail, newEmail) => confirmEmail)
                .ObserveOn(schedulerProvider.MainThread)
                .Subscribe(x => ConfirmEmailErrorText =
                    string.IsNullOrEmpty(x)
                        ? string.Empty
                        : NewEmail == ConfirmEmail
                            ? string.Empty
                            : ConfirmEmailValidationError);
        }

        public string Id => "ChangeEmailPage";

        /// <summary>
        /// Only swaps the visible section to the password step; no request is made here.
        /// </summary>
        private Task OnOkNext()
        {
            ShowEmailInput = false;
            ShowConfirmPassword = true;
            return Task.CompletedTask;
        }

        private async Task OnSubmit()
        {
            try
            {
                // DialogPresenter comes from the base view model; when it is null, no loading
                // dialog or alerts appear but the request still runs.
                DialogPresenter?.ShowLoadingDialog("Submitting...");
                
                var result = await _updateEmailCommand.SubmitUpdateEmailAsync(new UserRequest
                {
                    OldEmailValue = CurrentEmail,
                    NewEmailValue = NewEmail,
                    CurrentPassword = Password
                });
                
                // The loading dialog is hidden before the result is inspected, so an error alert
                // is never shown on top of it.
                DialogPresenter?.HideLoading();
                
                if (result == "EmailAddressUpdatedThankYou")
                {
                    _analyticsTracker.TrackEvent("Email_ChangeSuccessful");
                    // The success message is placed on the login-details page model resolved from
                    // the locator before popping back, so that page can show it on return.
                    _serviceLocator.GetInstance<LoginDetailsPageModel>().SuccessMessage = "Successfully updated email address";
                    await _navigationService.PopPage(true);
                }
                else
                {
                    SetError(result);
                }
            }
            catch (Exception ex)
            {
                // Any exception is passed to the API error handler and the error reporter, then
                // the user sees the generic alert and the password is cleared.
                DialogPresenter?.HideLoading();
                _apiErrorHandler.HandleException(ex);
                _errorReporter.TrackError(ex);
                ShowError(ApiError, ApiErrorTitle);
            }
        }

        public Task OnViewAppearing()
        {
            // Records a page-view event each time the view appears.
            _analyticsTracker.TrackEvent("UpdateEmail_ViewPage");
            return Task.CompletedTask;
        }
        public Task OnViewDisappearing()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the page to the email-entry step and clears the entered values. CurrentEmail is
        /// left unchanged.
        /// </summary>
        public void SetState()
        {
            ShowEmailInput = true;
            ShowConfirmPassword = false;
            NewEmail = string.Empty;
            ConfirmEmail = string.Empty;
            Password = string.Empty;
        }

        private void SetError(string result)
        {
            // Each recognised result string logs its own analytics event before its alert.
            // Unrecognised strings fall through to the generic message without an event.
            switch (result)
            {
                case "AccountLocked":
                    _analyticsTracker.TrackEvent("Email_AccountLocked");
                    ShowError(AccountLockedError, AccountLockedErrorTitle);
                    break;
                case "InvalidLoginPassword":
                    _analyticsTracker.TrackEvent("Email_InvalidLoginPassword");
                    ShowError(InvalidLoginPasswordError, InvalidLoginPasswordErrorTitle);
                    break;
                case "ProfileExists":
                    _analyticsTracker.TrackEvent("Email_ProfileExists");
                    ShowError(ProfileExistsError, ProfileExistsErrorTitle);
                    break;
                default:
                    ShowError(ApiError, ApiErrorTitle);
                    break;
            }
        }
        
        private void ShowError(string message, string title)
        {
            // Clearing the password disables Submit until it is re-entered.
            Password = string.Empty;
            DialogPresenter?.ShowAlert(message, title);
        }

    }
}
