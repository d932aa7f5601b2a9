/*
 * Shows a popup list of accounts and, once one is picked, closes the popup and sends the user
 * either to an in-app direct debit review or to an external web page. The view fills Accounts and
 * invokes ChooseAccount with an account number, or Cancel. Both commands pop the popup first
 * through the state-aware popup service. Accounts whose payment method equals the DDB constant
 * take the review path and every other account takes the setup page. DirectDebitAccountViewModel
 * uses the same test to choose its button text.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.DirectDebit;
using RenraZo.Mobile.TalveTro.Services.FeatureToggles;
using RenraZo.Mobile.TalveTro.Services.MigrationStatus;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    public class DirectDebitAccountSelectorViewModel : ReactiveObject
    {
        private readonly IStateAwarePopups _stateAwarePopups;
        private readonly IBrowser _browser;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IAppConfiguration _appConfiguration;
        private readonly IMigrationStatusController _migrationStatusController;
        private readonly IDirectDebitReviewService _directDebitReviewService;
        private readonly IFeatureToggles _featureToggles;

        /// <summary>
        /// Must be filled before ChooseAccount runs, because OnChooseAccount looks the chosen
        /// account up here by AccountNo.
        /// </summary>
        [Reactive] public ObservableCollection<DirectDebitAccountViewModel> Accounts { get; set; }
        public ReactiveCommand<string, Unit> ChooseAccount { get; protected set; }
        public ReactiveCommand<Unit, Unit> Cancel { get; protected set; }

        public DirectDebitAccountSelectorViewModel(IErrorReporter errorReporter,
                                                   ISchedulerProvider schedulerProvider,
                                                   IStateAwarePopups stateAwarePopups,
                                                   IBrowser browser,
                                                   IAnalyticsTracker analyticsTracker,
                                                   IAppConfiguration appConfiguration,
                                                   IDirectDebitReviewService directDebitReviewService,
                                                   IFeatureToggles featureToggles
            )
        {
            _stateAwarePopups = stateAwarePopups;
            _browser = browser;
            _analyticsTracker = analyticsTracker;
            _appConfiguration = appConfiguration;
            _directDebitReviewService = directDebitReviewService;
            _featureToggles = featureToggles;

            // A null canExecute leaves the command always runnable, and results are delivered on
            // the main-thread scheduler. Exceptions from the task go to ThrownExceptions, which
            // forwards them to the error reporter instead of the caller.
            ChooseAccount = ReactiveCommand.CreateFromTask<string>(OnChooseAccount, null, schedulerProvider.MainThread);
            ChooseAccount.ThrownExceptions.Subscribe(errorReporter.TrackError);

            Cancel = ReactiveCommand.CreateFromTask(_ => OnCancel(), null, schedulerProvider.MainThread);
            Cancel.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        private async Task OnChooseAccount(string accountNumber)
        {
            // If several accounts share the number, FirstOrDefault takes the first one in list
            // order.
            var selectedAccount = Accounts.FirstOrDefault(a => a.AccountViewModel.AccountNo == accountNumber);

            // The popup is closed before any navigation, so the review screen or browser opens
            // with the selector already gone.
            await _stateAwarePopups.PopAsync();

            var url = string.Empty;

            if (selectedAccount.PaymentMethod == DirectDebitAccountViewModel.DDB)
            {
                _analyticsTracker.TrackEvent("DirectDebit_DirectDebitReviewClicked");

                if(_featureToggles.IsEnabled("DirectDebitReview", true))
                {
                    await _directDebitReviewService.ShowDirectDebitReviewAsync(selectedAccount);
                }
                else
                {
                    // Only the first nine characters of the account number are hashed with SHA-256
                    // and placed into the configured URL format. For example, "1234567890123"
                    // hashes "123456789". Shorter numbers make Substring throw
                    // ArgumentOutOfRangeException, which reaches the error reporter through
                    // ThrownExceptions.
                    url = string.Format(_appConfiguration.DirectDebitReviewUrl,
                    Sha256Service.Sha256Hash(accountNumber.Substring(0, 9)));

                    await _browser.OpenAsync(url, BrowserLaunchMode.External);
                }
            }
            else
            {
                _analyticsTracker.TrackEvent("DirectDebit_DirectDebitSetupClicked");
                // Uses the same nine-character hashing as the review fallback, but with the setup
                // URL format.
                url = string.Format(_appConfiguration.DirectDebitSetupUrl,
                    Sha256Service.Sha256Hash(accountNumber.Substring(0, 9))
                );

                await _browser.OpenAsync(url, BrowserLaunchMode.External);

            }
        }

        private async Task OnCancel()
        {
            await _stateAwarePopups.PopAsync();
        }
    }


    public class DirectDebitAccountViewModel
    {
        public static string DDB = "DirectDebitBudget";
        public static string QC = "QuarterlyCredit";

        [Reactive] public Pages.SiteSelection.AccountViewModel AccountViewModel { get; set; }
        [Reactive] public string PaymentMethod { get; set; }

        public string DirectDebitSupportText
        {
            get
            {
                // This is a value comparison of strings. Null, "QuarterlyCredit" and any other
                // value fall through to the setup text, matching the routing in OnChooseAccount.
                if (PaymentMethod == DDB)
                    return "Review Direct Debit";

                return "Set up Direct Debit";
            }
        }
    }

}
