/*
 * Drives a direct debit review page. Each time the page appears it checks whether a migration is
 * in progress, then asks the service for the account's review eligibility, and loads the review
 * data only when the account is eligible. WhenAnyValue pipelines combine the state flags into the
 * Show* properties that pick which panel the page displays: migrating, tariff review, or an API,
 * meters or billing fallout. The remaining commands record an analytics event and then close the
 * modal, open a browser or push a popup. OnViewDisappearing resets the check flags so the next
 * appearance starts again.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.DirectDebit;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    public class DirectDebitReviewPageModel : ReactiveViewModel, INavigationAware
    {
        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IApiErrorHandler _apiErrorHandler;
        private readonly IDirectDebitReviewService _directDebitReviewService;
        private readonly IBrowser _browser;
        private readonly IView _navigationService;
        private readonly IAppConfiguration _appConfiguration;
        private readonly IStateAwarePopups _stateAwarePopups;
        /// <summary>
        /// Used only to resolve the calculation popup's view model; when no locator is passed,
        /// ServiceLocator.Current is used.
        /// </summary>
        private readonly IServiceLocator _serviceLocator;

        public string Id => "DirectDebitReviewPage";

        /// <summary>
        /// Must be set before the page appears, because the checks, the load and the change-payment
        /// URL all read its account number; if it is null, the command throws and its
        /// ThrownExceptions handler receives the error.
        /// </summary>
        [Reactive]
        public DirectDebitAccountViewModel DirectDebitAccount { get; set; }

        [Reactive]
        public ReviewEligibility Eligibility { get; set; }

        [ObservableAsProperty]
        public bool IsBusy { get; }

        [Reactive]
        public bool IsMigrationInProgress { get; set; }

        [Reactive]
        public bool ChecksPerformed { get; set; }

        [Reactive]
        public bool IsEligible { get; set; }

        [ObservableAsProperty]
        public bool ShowMigrating { get; }

        [ObservableAsProperty]
        public bool ShowError { get; }

        [ObservableAsProperty]
        public bool ShowTariffReview { get; }

        [ObservableAsProperty]
        public bool ShowApiFallout { get; }

        [ObservableAsProperty]
        public bool ShowMetersFallout { get; }

        [ObservableAsProperty]
        public bool ShowBillingFallout { get; }

        [Reactive]
        public DirectDebitReviewViewModel DirectDebitReview { get; private set; }

        [Reactive]
        public bool ApiErrored { get; private set; }

        public ReactiveCommand<Unit, Unit> PerformChecks { get; }

        public ReactiveCommand<Unit, Unit> Load { get; }

        public ReactiveCommand<Unit, Unit> Cancel { get; }

        public ReactiveCommand<Unit, Unit> ShowInfo { get; }

        public ReactiveCommand<Unit, Unit> ShowCalculation { get; }

        public ReactiveCommand<Unit, Unit> ShowQuestionAnswerPage { get; }

        public ReactiveCommand<Unit, Unit> OK { get;  }

        public ReactiveCommand<Unit, Unit> ChangePayment { get; }

        public DirectDebitReviewPageModel(IErrorReporter errorReporter, 
                                          IAnalyticsTracker analyticsTracker, 
                                          ISchedulerProvider schedulerProvider, 
                                          IApiErrorHandler apiErrorHandler, 
                                          IDirectDebitReviewService directDebitReviewService,
                                          IBrowser browser, 
                                          IView navigationService, 
                                          IAppConfiguration appConfiguration,
                                          IStateAwarePopups stateAwarePopups,
                                          IServiceLocator serviceLocator = null)
        {
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _apiErrorHandler = apiErrorHandler;
            _directDebitReviewService = directDebitReviewService;
            _browser = browser;
            _navigationService = navigationService;
            _appConfiguration = appConfiguration;
            _stateAwarePopups = stateAwarePopups;
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;

            // These starting values keep every panel hidden before any check. ChecksPerformed
            // false holds ShowTariffReview off, and IsEligible true stops the ineligible branch of
            // ShowError.
            ChecksPerformed = false;
            IsEligible = true;

            // ShowError is already true whenever ApiErrored is true, so this flag ends up equal to
            // ApiErrored.
            this.WhenAnyValue(x => x.ShowError, y => y.ApiErrored, (x, y) => x && y)
                .ToPropertyEx(this, x => x.ShowApiFallout, scheduler: _schedulerProvider.MainThread);

            // True only on the error view when the eligibility result is MoreThanTwoRegisters.
            this.WhenAnyValue(x => x.ShowError, y => y.Eligibility, (x, y) => x && y == ReviewEligibility.MoreThanTwoRegisters)
                .ToPropertyEx(this, x => x.ShowMetersFallout, scheduler: _schedulerProvider.MainThread);

            this.WhenAnyValue(x => x.ShowError, y => y.Eligibility, (x, y) => x && y == ReviewEligibility.BillingExceptionValidateRule)
                .ToPropertyEx(this, x => x.ShowBillingFallout, scheduler: _schedulerProvider.MainThread);

            // ShowError is true after an API error, or when the account is ineligible and the
            // service is idle. For example, ApiErrored false, IsEligible false and IsBusy false
            // give true; the same flags while the service is busy give false.
            this.WhenAnyValue(
                    (@this) => @this.ApiErrored,
                    (@this) => @this.IsEligible,
                    (@this) => @this._directDebitReviewService.IsBusy,
                    (a, b, c) => a || (!b && !c))
                .ToPropertyEx(this, x => x.ShowError, scheduler: _schedulerProvider.MainThread);

            this.WhenAnyValue(x => x._directDebitReviewService.IsBusy)
                .ToPropertyEx(this, x => x.IsBusy, scheduler: _schedulerProvider.MainThread);

            this.WhenAnyValue(x => x.IsMigrationInProgress)
                .ToPropertyEx(this, x => x.ShowMigrating, scheduler: _schedulerProvider.MainThread);

            // Tariff review shows only when all five conditions hold: no API error, no migration,
            // service idle, checks done and eligible. After an eligible check, the flag stays
            // false while Load keeps the service busy and turns true once it is idle.
            this.WhenAnyValue(
                    (@this) => @this.ApiErrored,
                    (@this) => @this.IsMigrationInProgress,
                    (@this) => @this._directDebitReviewService.IsBusy,
                    (@this) => @this.ChecksPerformed,
                    (@this) => @this.IsEligible,
                    (a, b, c, d, e) => !a && !b && !c && d && e)
                .ToPropertyEx(this, x => x.ShowTariffReview, scheduler: _schedulerProvider.MainThread);

            // The Command that should be executed upon page appearance
            PerformChecks = ReactiveCommand.CreateFromTask(
                _ => OnPerformChecks(),
                outputScheduler: _schedulerProvider.MainThread);
            // Any exception from OnPerformChecks lands here and sets ApiErrored, which switches
            // the page to the API fallout.
            PerformChecks.ThrownExceptions.Subscribe(PerformChecks_OnError);

            // The Command that should be executed only after a direct debit has been migrated and the tariff check passes
            Load = ReactiveCommand.CreateFromTask(
                _ => OnLoad(),
                outputScheduler: _schedulerProvider.MainThread);
            // Load failures take the same route as failed checks, so a failed review fetch also
            // shows the API fallout.
            Load.ThrownExceptions.Subscribe(Load_OnError);

            // The Command that should be executed when "Ok" is selected in the Review Page
            OK = ReactiveCommand.CreateFromTask(
                _ => OnOK(),
                outputScheduler: _schedulerProvider.MainThread);
            // Failures in the navigation and browser commands are only tracked; they change no
            // page state.
            OK.ThrownExceptions.Subscribe(errorReporter.TrackError);

            // The Command that should be executed when "Change payment amount" is clicked on the Fall Out Page
            ChangePayment = ReactiveCommand.CreateFromTask(
                _ => OnChangePayment(),
                outputScheduler: _schedulerProvider.MainThread);
            ChangePayment.ThrownExceptions.Subscribe(errorReporter.TrackError);

            //The Command that should be executed when the 'Cancel' button is selected in the review page
            Cancel = ReactiveCommand.CreateFromTask(
                OnCancel,
                outputScheduler: _schedulerProvider.MainThread);
            Cancel.ThrownExceptions.Subscribe(errorReporter.TrackError);

            //The Command that should be executed when the "Find out how DD Review Works" button is selected
            ShowInfo = ReactiveCommand.CreateFromTask(
                OnShowInfo,
                outputScheduler: _schedulerProvider.MainThread);
            ShowInfo.ThrownExceptions.Subscribe(errorReporter.TrackError);

            //The Command that should display the calculation view
            ShowCalculation = ReactiveCommand.CreateFromTask(
                OnShowCalculation,
                outputScheduler: _schedulerProvider.MainThread);
            ShowCalculation.ThrownExceptions.Subscribe(errorReporter.TrackError);

            //The Command that should show the Question Answer page for Direct Debit
            ShowQuestionAnswerPage = ReactiveCommand.CreateFromTask(
                OnShowQuestionAnswerPage,
                outputScheduler: _schedulerProvider.MainThread);
            ShowQuestionAnswerPage.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        private async Task OnOK()
        {
            _analyticsTracker.TrackEvent("DirectDebitReview_OK");
            await _navigationService.PopModal();
        }

        private async Task OnChangePayment()
        {
            _analyticsTracker.TrackEvent("DirectDebitReview_ChangePayment");

            // The configured URL is a format template that gets the SHA-256 hash of the first nine
            // characters of the account number. An account number shorter than nine characters
            // makes Substring throw, and that exception goes to ChangePayment's ThrownExceptions.
            var url = string.Format(_appConfiguration.DirectDebitReviewUrl,
                Sha256Service.Sha256Hash(DirectDebitAccount.AccountViewModel.AccountNo.Substring(0, 9)));

            // External launch mode opens the link in the system browser rather than inside the
            // app.
            await _browser.OpenAsync(url, BrowserLaunchMode.External);
        }

        private async Task OnCancel()
        {
            // Close the Review Application Page
            _analyticsTracker.TrackEvent("DirectDebitReview_Cancel");
            await _navigationService.PopModal();
        }

        private async Task OnPerformChecks()
        {
            // M1 -> Check Migration Status
            IsMigrationInProgress = _directDebitReviewService.IsMigrationInProgress();

            // The eligibility call is skipped while a migration is in progress, so Eligibility
            // keeps whatever value it last had.
            if (!IsMigrationInProgress)
            {
                // M2 -> Perform Checks
                Eligibility = await _directDebitReviewService.GetReviewEligibleStatus(
                    DirectDebitAccount.AccountViewModel.AccountNo);

                // An Unknown result counts as an API error. Any other result that is not
                // IsEligible sets ChecksPerformed true and IsEligible false, so ShowError turns on
                // once the service is idle. For example, MoreThanTwoRegisters leads to
                // ShowMetersFallout.
                ChecksPerformed = Eligibility != ReviewEligibility.Unknown;
                ApiErrored = Eligibility == ReviewEligibility.Unknown;
                IsEligible = Eligibility == ReviewEligibility.IsEligible;

                // ....load data after they pass
                if (Eligibility == ReviewEligibility.IsEligible)
                {
                    // Load starts without being awaited, so PerformChecks can complete while the
                    // review data is still loading.
                    Observable.Return(Unit.Default).InvokeCommand(Load);
                }
            }
            else
            {
                // For M1, all further buttons that appear on screen should be disabled, only appears when this class is called via PerformChecks
                ChecksPerformed = true;
            }
        }

        /// <summary>
        /// Errors from the eligibility checks are reported and set ApiErrored.
        /// </summary>
        private void PerformChecks_OnError(Exception e)
        {
            _apiErrorHandler.HandleException(e);
            _errorReporter.TrackError(e);
            // Setting this flag turns on both ShowError and ShowApiFallout.
            ApiErrored = true;
        }

        private async Task OnLoad()
        {
            DirectDebitReview = await _directDebitReviewService.GetDirectDebitReview(DirectDebitAccount.AccountViewModel.AccountNo);
            // Clears an earlier error once the review has loaded successfully.
            ApiErrored = false;
        }

        private void Load_OnError(Exception e)
        {
            _apiErrorHandler.HandleException(e);
            _errorReporter.TrackError(e);
            ApiErrored = true;
        }

        public Task OnViewAppearing()
        {
            _analyticsTracker.TrackEvent("DirectDebitReview_ViewPage");
            // The checks run again on every appearance, not only the first one.
            Observable.Return(Unit.Default).InvokeCommand(PerformChecks);
            return Task.CompletedTask;
        }

        public Task OnViewDisappearing()
        {
            // Back to the constructor's starting values. Eligibility, IsMigrationInProgress and
            // DirectDebitReview keep their values until the next checks write them.
            ChecksPerformed = false;
            IsEligible = true;
            ApiErrored = false;
            return Task.CompletedTask;
        }

        private async Task OnShowInfo()
        {
            _analyticsTracker.TrackEvent("DirectDebitReview_ShowInfoTapped");
            // Opens the explanatory popup by its registered name.
            await _stateAwarePopups.PushAsync("DirectDebitReviewInfoPopup", true);
        }

        private async Task OnShowCalculation()
        {
            _analyticsTracker.TrackEvent("DirectDebitReview_ShowCalculationTapped");
            // Hands the currently loaded review to the popup's view model before the popup is
            // pushed. The value is null until Load has succeeded.
            _serviceLocator.GetInstance<DirectDebitReviewCalculationPopupViewModel>()
                .DirectDebitReview = DirectDebitReview;
            await _stateAwarePopups.PushAsync("DirectDebitReviewCalculationPopup", true);
        }

        private async Task OnShowQuestionAnswerPage()
        {
            _analyticsTracker.TrackEvent("DirectDebitReview_ShowQuestionAnswerTapped");
            // Opens the configured question and answer page in the system browser.
            await _browser.OpenAsync(_appConfiguration.MovingToVelvelioUrl,BrowserLaunchMode.External);
        }
    }
}
