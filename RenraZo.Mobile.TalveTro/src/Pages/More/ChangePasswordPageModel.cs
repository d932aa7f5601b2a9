/*
 * Runs a two-step password change. The page starts in the current-password step. OkNext sends that
 * password for validation and, on the reply PasswordValid, switches to the new-password step.
 * Submit sends the new password and, on PasswordUpdatedThankYou, sets a success message on the
 * login details page model and pops. Four rule streams turn the new password into tick or cross
 * image names. Submit is enabled only when the confirmation matches, three of those rules pass and
 * the password has no whitespace. Both calls go through Send, which shows a loading dialog and
 * turns an exception into an alert and a null result.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Services.Commands;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Pages.More
{
    /// <summary>
    /// Changes the sign-in password in two steps, like ChangeEmailPageModel: the current password
    /// is checked first (OkNext), then the new one is sent (Submit). The four rule images tick as
    /// the new password meets each rule.
    /// </summary>
    public class ChangePasswordPageModel : ReactiveViewModel, IViewModel, INavigationAware
    {
        /// <summary>
        /// Image names held by each rule property. Submit's can-execute compares the rule
        /// properties directly with RuleMet.
        /// </summary>
        private const string RuleMet = "validation_tick";
        private const string RuleNotMet = "validation_cross";
        private const string ApiError = "Sorry, something went wrong. Please try again later.";
        private const string ApiErrorTitle = "Something went wrong";

        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IView _navigationService;
        private readonly IValidatePasswordCommand _validatePasswordCommand;
        private readonly IUpdatePasswordCommand _updatePasswordCommand;
        private readonly IApiErrorHandler _apiErrorHandler;
        private readonly IServiceLocator _serviceLocator;

        public string Id => ViewModelLocator.ChangePasswordPageKey;

        [Reactive] public string CurrentPassword { get; set; }
        [Reactive] public string NewPassword { get; set; }
        [Reactive] public string ConfirmPassword { get; set; }
        [Reactive] public bool ShowCurrentPassword { get; set; }
        [Reactive] public bool ShowNewPassword { get; set; }
        [Reactive] public string ConfirmPasswordErrorText { get; set; }
        [ObservableAsProperty] public bool ConfirmPasswordHasError { get; }
        [ObservableAsProperty] public string NumCharactersValidationSource { get; }
        [ObservableAsProperty] public string NoSpacingValidationSource { get; }
        [ObservableAsProperty] public string CharacterCaseValidationSource { get; }
        [ObservableAsProperty] public string SpecialCharactersValidationSource { get; }

        public ReactiveCommand<Unit, Unit> OkNext { get; }
        public ReactiveCommand<Unit, Unit> Submit { get; }

        public ChangePasswordPageModel(IErrorReporter errorReporter, ISchedulerProvider schedulerProvider, IAnalyticsTracker analyticsTracker,
            IView navigationService, IValidatePasswordCommand validatePasswordCommand, IUpdatePasswordCommand updatePasswordCommand,
            IApiErrorHandler apiErrorHandler, IServiceLocator serviceLocator = null)
        {
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _navigationService = navigationService;
            _validatePasswordCommand = validatePasswordCommand;
            _updatePasswordCommand = updatePasswordCommand;
            _apiErrorHandler = apiErrorHandler;
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;
            // Called before the rule streams subscribe, so their first values come from empty
            // strings.
            SetState();

            // Null is mapped to empty so each rule can read Length and enumerate the characters.
            var newPassword = this.WhenAnyValue(x => x.NewPassword).Select(p => p ?? string.Empty);
            // Length must be 7 to 14 inclusive: "abcdefg" (7 characters) passes and a 15-character
            // password fails. Each rule starts as RuleNotMet.
            Rule(newPassword, p => p.Length >= 7 && p.Length <= 14).ToPropertyEx(this, x => x.NumCharactersValidationSource, RuleNotMet, false, schedulerProvider.MainThread);
            // An empty password fails this rule too, so its tick stays off until something is
            // typed.
            Rule(newPassword, p => p.Length > 0 && !p.Any(char.IsWhiteSpace)).ToPropertyEx(this, x => x.NoSpacingValidationSource, RuleNotMet, false, schedulerProvider.MainThread);
            // Needs at least one upper-case and one lower-case letter: "Abc" passes, "abc" fails.
            Rule(newPassword, p => p.Any(char.IsUpper) && p.Any(char.IsLower)).ToPropertyEx(this, x => x.CharacterCaseValidationSource, RuleNotMet, false, schedulerProvider.MainThread);
            // A digit or one of @, # or - meets this rule: "Pass-word" passes, "Password" fails.
            Rule(newPassword, p => p.Any(c => char.IsDigit(c) || "@#-".Contains(c))).ToPropertyEx(this, x => x.SpecialCharactersValidationSource, RuleNotMet, false, schedulerProvider.MainThread);

            // No mismatch text is shown while the confirmation is empty, so the error appears only
            // once the user types into it.
            this.WhenAnyValue(x => x.NewPassword, x => x.ConfirmPassword,
                    (p, confirm) => string.IsNullOrEmpty(confirm) || p == confirm ? string.Empty : "The passwords don’t match")
                .Subscribe(text => ConfirmPasswordErrorText = text);
            // The error flag is derived only from the text, so whatever sets
            // ConfirmPasswordErrorText also drives the flag.
            this.WhenAnyValue(x => x.ConfirmPasswordErrorText, text => !string.IsNullOrEmpty(text))
                .ToPropertyEx(this, x => x.ConfirmPasswordHasError, false, schedulerProvider.MainThread);

            var okCanExecute = this.WhenAnyValue(x => x.CurrentPassword, p => !string.IsNullOrEmpty(p));
            // The no-spacing property is not an input here; whitespace is checked on the raw
            // password instead. Two empty fields are equal but still fail the length rule, so
            // Submit stays disabled.
            var submitCanExecute = this.WhenAnyValue(x => x.NewPassword, x => x.ConfirmPassword, x => x.SpecialCharactersValidationSource,
                x => x.NumCharactersValidationSource, x => x.CharacterCaseValidationSource,
                (p, confirm, special, length, characterCase) => p == confirm && special == RuleMet && length == RuleMet && characterCase == RuleMet
                                                                && !p.Any(char.IsWhiteSpace));

            // OkNext is enabled while the current password is non-empty.
            OkNext = ReactiveCommand.CreateFromTask(OnOkNext, okCanExecute, schedulerProvider.MainThread);
            OkNext.ThrownExceptions.Subscribe(errorReporter.TrackError);
            Submit = ReactiveCommand.CreateFromTask(OnSubmit, submitCanExecute, schedulerProvider.MainThread);
            Submit.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        /// <summary>
        /// Maps every password value to RuleMet or RuleNotMet using the given test.
        /// </summary>
        private static IObservable<string> Rule(IObservable<string> password, Func<string, bool> isMet) =>
            password.Select(p => isMet(p) ? RuleMet : RuleNotMet);

        /// <summary>
        /// Public. Returns to the current-password step and empties all three fields, which also
        /// turns every rule back to a cross.
        /// </summary>
        public void SetState()
        {
            ShowCurrentPassword = true;
            ShowNewPassword = false;
            CurrentPassword = string.Empty;
            NewPassword = string.Empty;
            ConfirmPassword = string.Empty;
        }

        private async Task OnOkNext()
        {
            var result = await Send(() => _validatePasswordCommand.ValidatePasswordAsync(CurrentPassword));
            // Any other non-null reply is an outcome code passed to ShowError. A null reply means
            // Send already showed the failure.
            if (result == "PasswordValid")
            {
                ShowCurrentPassword = false;
                ShowNewPassword = true;
            }
            else if (result != null)
            {
                ShowError(result);
            }
        }

        private async Task OnSubmit()
        {
            var result = await Send(() => _updatePasswordCommand.SubmitUpdatePasswordAsync(NewPassword));
            // Only this exact reply counts as success; other non-null codes go to ShowError.
            if (result == "PasswordUpdatedThankYou")
            {
                _analyticsTracker.TrackEvent("Password_ChangeSuccessful");
                // The success message is set on the login details page model, resolved from the
                // locator, before the page pops.
                _serviceLocator.GetInstance<LoginDetailsPageModel>().SuccessMessage = "Successfully updated password";
                await _navigationService.PopPage(true);
            }
            else if (result != null)
            {
                ShowError(result);
            }
        }

        /// <summary>
        /// Null when the call failed; the failure has been shown.
        /// </summary>
        private async Task<string> Send(Func<Task<string>> command)
        {
            // The loading dialog is hidden in finally, on success and failure alike. Each dialog
            // call is skipped when there is no presenter.
            try
            {
                DialogPresenter?.ShowLoadingDialog("Submitting...");
                return await command();
            }
            catch (Exception ex)
            {
                // The exception goes to the API error handler and the error reporter before the
                // generic alert is shown.
                _apiErrorHandler.HandleException(ex);
                _errorReporter.TrackError(ex);
                DialogPresenter?.ShowAlert(ApiError, ApiErrorTitle);
                return null;
            }
            finally
            {
                DialogPresenter?.HideLoading();
            }
        }

        private void ShowError(string result)
        {
            // Each outcome code is tracked as an event: AccountLocked, for example, becomes
            // Password_AccountLocked.
            _analyticsTracker.TrackEvent("Password_" + result);
            switch (result)
            {
                case "AccountLocked":
                    DialogPresenter?.ShowAlert("Your account has been locked. Please reset your password on our website.", "Account locked");
                    break;
                case "InvalidLoginPassword":
                    // Only a wrong current password clears its field, which also disables OkNext
                    // until the password is typed again.
                    CurrentPassword = string.Empty;
                    DialogPresenter?.ShowAlert("The password you entered is incorrect. Please try again.", "Incorrect password");
                    break;
                case "PasswordSameAsCurrent":
                    DialogPresenter?.ShowAlert("Your new password must be different from your current one.", "Password not changed");
                    break;
                // Unrecognised outcome codes get the generic failure alert.
                default:
                    DialogPresenter?.ShowAlert(ApiError, ApiErrorTitle);
                    break;
            }
        }

        public Task OnViewAppearing()
        {
            _analyticsTracker.TrackEvent("UpdatePassword_ViewPage");
            return Task.CompletedTask;
        }

        public Task OnViewDisappearing() => Task.CompletedTask;
    }
}
