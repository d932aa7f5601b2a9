/*
 * Backs a popup that offers actions on one gas or electricity account: bills, usage, meter
 * reading, payment, Direct Debit, tariff details and close. Each action is a ReactiveCommand that
 * runs an async handler, delivers its result on the main thread and sends any exception to the
 * error reporter. Every handler first awaits closing the popup, records an analytics event and
 * then switches a main-page tab, pushes a modal page, opens the external browser or hands off to
 * the Direct Debit review service. The caller sets AccountNo, Service and
 * DirectDebitAccountViewModel before the commands run.
 */
using System;
using System.Threading.Tasks;
using System.Reactive;
using System.Reactive.Concurrency;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Readings;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using System.Reactive.Linq;
using RenraZo.Mobile.TalveTro.Navigation;
using RenraZo.Mobile.TalveTro.Pages.UsageReadings;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using Rg.Plugins.Popup.Extensions;
using RenraZo.Mobile.TalveTro.Services.DirectDebit;
using RenraZo.Mobile.TalveTro.Services.FeatureToggles;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using CommonServiceLocator;
using RenraZo.Customer.Info.Nswag.Client.V4;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    public class AccountActionSelectorViewModel : ReactiveObject
    {
        private readonly IStateAwarePopups _stateAwarePopups;
        private readonly IErrorReporter _errorReporter;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IAppConfiguration _appConfiguration;
        private readonly IBrowser _browser;
        private readonly IView _navigationService;
        private readonly IMainPageNavigation _mainPageNavigation;
        private readonly IDirectDebitReviewService _directDebitReviewService;
        private readonly IFeatureToggles _featureToggles;
        private readonly IServiceLocator _serviceLocator;
        /// <summary>
        /// One flag per action. A handler returns at once while its own flag is set, so a repeated
        /// tap during the pop or the navigation starts nothing new. The flags are separate, so two
        /// different actions can still overlap.
        /// </summary>
        private bool _executingViewBills;
        private bool _executingViewUsage;
        private bool _executingSubmitMeterReading;
        private bool _executingMakeAPayment;
        private bool _executingDirectDebit;
        private bool _executingViewTariffDetails;

        /// <summary>
        /// When this is null the Direct Debit action takes its setup branch, and ShowDirectDebit is
        /// false.
        /// </summary>
        public DirectDebitAccountViewModel DirectDebitAccountViewModel { get; set; }
        /// <summary>
        /// Computed on each read and raises no change notification, so DirectDebitAccountViewModel
        /// must be set before the view binds to this.
        /// </summary>
        public bool ShowDirectDebit => DirectDebitAccountViewModel != null;

        /// <summary>
        /// Besides the title and icon, ViewUsageAsync passes this value to the usage page as the
        /// energy type to show.
        /// </summary>
        [Reactive] public ServiceType Service { get; set; }
        [Reactive] public bool ShowSubmitMeter { get; set; }
        /// <summary>
        /// DirectDebitAsync uses only the first nine characters, so the value must be at least nine
        /// characters long when the Direct Debit browser branches run. SubmitMeterReadingAsync
        /// passes the whole value to the meter reading page.
        /// </summary>
        public string AccountNo { get; set; }

        /// <summary>
        /// Service must be Gas or Electricity before the view reads this. Any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string AccountTitleDisplay => 
            Service switch
            {
                ServiceType.Gas => "Your gas account",
                ServiceType.Electricity => "Your electricity account",
                _ => throw new ArgumentOutOfRangeException()
            };
            
        /// <summary>
        /// Follows the same rule as AccountTitleDisplay: any service other than Gas or Electricity throws.
        /// </summary>
        public string Icon => 
            Service switch
            {
                ServiceType.Gas => "gas_icon",
                ServiceType.Electricity => "electricity_icon",
                _ => throw new ArgumentOutOfRangeException()
            };

        public ReactiveCommand<Unit, Unit> CloseAccountActionSelector { get; }
        public ReactiveCommand<Unit, Unit> ViewBills { get; }
        public ReactiveCommand<Unit, Unit> ViewUsage { get; }
        public ReactiveCommand<Unit, Unit> SubmitMeterReading { get; }
        public ReactiveCommand<Unit, Unit> MakeAPayment { get; }
        public ReactiveCommand<Unit, Unit> DirectDebit { get; }
        public ReactiveCommand<Unit, Unit> ViewTariffDetails { get; }

        public AccountActionSelectorViewModel(
            IStateAwarePopups stateAwarePopups, 
            IErrorReporter errorReporter, 
            ISchedulerProvider schedulerProvider,
            IAnalyticsTracker analyticsTracker,
            IAppConfiguration appConfiguration,
            IBrowser browser,
            IView navigationService,
            IMainPageNavigation mainPageNavigation,
            IDirectDebitReviewService directDebitReviewService,
            IFeatureToggles featureToggles,
            IServiceLocator serviceLocator = null)
        {
            _stateAwarePopups = stateAwarePopups;
            _errorReporter = errorReporter;
            _schedulerProvider = schedulerProvider;
            _analyticsTracker = analyticsTracker;
            _appConfiguration = appConfiguration;
            _browser = browser;
            _navigationService = navigationService;
            _mainPageNavigation = mainPageNavigation;
            _directDebitReviewService = directDebitReviewService;
            _featureToggles = featureToggles;
            // When no locator is passed in, the global ServiceLocator.Current is read once here
            // and kept for every later page-model lookup.
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;

            // Each command wraps its handler task. The outputScheduler makes completion and
            // results arrive on the main thread, where the UI must be touched.
            CloseAccountActionSelector = ReactiveCommand.CreateFromTask(
                _ => CloseAccountActionSelectorAsync(),
                outputScheduler: _schedulerProvider.MainThread);

            // ReactiveUI routes command exceptions to ThrownExceptions. Subscribing here sends
            // them to the error reporter instead of the global ReactiveUI exception handler.
            CloseAccountActionSelector
                .ThrownExceptions
                .Subscribe(errorReporter.TrackError);

            ViewBills = ReactiveCommand.CreateFromTask(
                _ => ViewBillsAsync(),
                outputScheduler: _schedulerProvider.MainThread);

            ViewBills
                .ThrownExceptions
                .Subscribe(errorReporter.TrackError);

            ViewUsage = ReactiveCommand.CreateFromTask(
                _ => ViewUsageAsync(),
                outputScheduler: _schedulerProvider.MainThread);

            ViewUsage
                .ThrownExceptions
                .Subscribe(errorReporter.TrackError);

            SubmitMeterReading = ReactiveCommand.CreateFromTask(
                _ => SubmitMeterReadingAsync(),
                outputScheduler: _schedulerProvider.MainThread);

            SubmitMeterReading
                .ThrownExceptions
                .Subscribe(errorReporter.TrackError);

            MakeAPayment = ReactiveCommand.CreateFromTask(
                _ => MakeAPaymentAsync(),
                outputScheduler: _schedulerProvider.MainThread);

            MakeAPayment
                .ThrownExceptions
                .Subscribe(errorReporter.TrackError);

            DirectDebit = ReactiveCommand.CreateFromTask(
                _ => DirectDebitAsync(),
                outputScheduler: _schedulerProvider.MainThread);

            DirectDebit
                .ThrownExceptions
                .Subscribe(errorReporter.TrackError);

            ViewTariffDetails = ReactiveCommand.CreateFromTask(
                _ => ViewTariffDetailsAsync(),
                outputScheduler: _schedulerProvider.MainThread);

            ViewTariffDetails
                .ThrownExceptions
                .Subscribe(errorReporter.TrackError);
        }

        /// <summary>
        /// Picks a Direct Debit flow from the account's payment method. An account already on DDB
        /// gets the review, either in-app or in the browser depending on the "DirectDebitReview"
        /// toggle. Any other method opens the setup page in the external browser.
        /// </summary>
        private async Task DirectDebitAsync()
        {
            if (_executingDirectDebit)
            {
                return;
            }

            _executingDirectDebit = true;
            await _stateAwarePopups.PopAsync();
            var url = string.Empty;
            // The null-conditional access means a null DirectDebitAccountViewModel does not throw
            // here. The comparison then sees null against DDB.
            if (DirectDebitAccountViewModel?.PaymentMethod == DirectDebitAccountViewModel.DDB)
            {
                _analyticsTracker.TrackEvent("AccountSummary_DirectDebitReviewClicked");
                if (_featureToggles.IsEnabled("DirectDebitReview", true))
                {
                    // The in-app review receives the whole account view model, not just the
                    // account number.
                    await _directDebitReviewService.ShowDirectDebitReviewAsync(DirectDebitAccountViewModel);
                }
                else
                {
                    // The configured review URL is used as a format string, with the hashed value
                    // placed at {0}. For example, AccountNo "1234567890123" has "123456789" passed
                    // to Sha256Hash. Substring throws if AccountNo has fewer than nine characters.
                    url = string.Format(_appConfiguration.DirectDebitReviewUrl, Sha256Service.Sha256Hash(AccountNo.Substring(0, 9)));
                    await _browser.OpenAsync(url, BrowserLaunchMode.External);
                }
            }
            else
            {
                _analyticsTracker.TrackEvent("AccountSummary_DirectDebitSetupClicked");
                // Builds the URL the same way as the review fallback, but from
                // DirectDebitSetupUrl.
                url = string.Format(_appConfiguration.DirectDebitSetupUrl, Sha256Service.Sha256Hash(AccountNo.Substring(0, 9)));
                await _browser.OpenAsync(url, BrowserLaunchMode.External);
            }

            _executingDirectDebit = false;
        }

        private async Task MakeAPaymentAsync()
        {
            if (_executingMakeAPayment)
            {
                return;
            }

            _executingMakeAPayment = true;
            await _stateAwarePopups.PopAsync();
            _analyticsTracker.TrackEvent("AccountSummary_MakePaymentClicked");
            
            // Setting Query replaces any query string already in MakeAPaymentUrl with the
            // configured MakeAPaymentQuery, so only the configured query reaches the browser.
            var uriBuilder = new UriBuilder(_appConfiguration.MakeAPaymentUrl)
            {
                Query = _appConfiguration.MakeAPaymentQuery
            };

            await _browser.OpenAsync(uriBuilder.Uri, BrowserLaunchMode.External);
            _executingMakeAPayment = false;
        }

        private async Task SubmitMeterReadingAsync()
        {
            if (_executingSubmitMeterReading)
            {
                return;
            }

            _executingSubmitMeterReading = true;
            // The finally block clears the flag even when popping, resolving the page model or
            // pushing throws. The command therefore stays usable after an error is reported
            // through ThrownExceptions.
            try
            {
                await _stateAwarePopups.PopAsync();
                _analyticsTracker.TrackEvent("AccountSummary_SubmitReadingClicked");
                // The page model is resolved and given the account number before it is pushed, so
                // the page has AccountNo when it appears.
                var submitMeterReadingViewModel = _serviceLocator.GetInstance<SubmitMeterReadingPageModel>();
                submitMeterReadingViewModel.AccountNo = AccountNo;
                await _navigationService.PushModal(submitMeterReadingViewModel);
            }
            finally
            {
                _executingSubmitMeterReading = false;
            }
        }

        private async Task ViewBillsAsync()
        {
            if (_executingViewBills)
            {
                return;
            }

            _executingViewBills = true;
            await _stateAwarePopups.PopAsync();
            _analyticsTracker.TrackEvent("AccountSummary_ViewBillsClicked");
            // Navigation here is a tab switch on the main page, not a push, and it is not awaited.
            _mainPageNavigation.NavigateToTab(MainPageTabs.Statements);
            _executingViewBills = false;
        }

        private async Task ViewUsageAsync()
        {
            if (_executingViewUsage)
            {
                return;
            }

            _executingViewUsage = true;
            await _stateAwarePopups.PopAsync();
            _analyticsTracker.TrackEvent("AccountSummary_ViewUsageClicked");
            // The energy type is set on whatever instance the locator returns before the tab
            // switch. It only reaches the Usage tab if the locator hands back the same instance
            // that the tab displays.
            _serviceLocator.GetInstance<UsageReadingsPageModel>().ShowEnergyType = Service;
            _mainPageNavigation.NavigateToTab(MainPageTabs.Usage);
            _executingViewUsage = false;
        }

        private async Task ViewTariffDetailsAsync()
        {
            if (_executingViewTariffDetails)
            {
                return;
            }

            _executingViewTariffDetails = true;
            try
            {
                await _stateAwarePopups.PopAsync();
                _analyticsTracker.TrackEvent("AccountSummary_ViewTariffClicked");
                // Unlike the meter reading page, this page model gets no account number or service
                // before it is pushed.
                var tariffDetailsPageModel = _serviceLocator.GetInstance<TariffDetailsPageModel>();
                await _navigationService.PushModal(tariffDetailsPageModel);
            }
            finally
            {
                _executingViewTariffDetails = false;
            }
        }

        private async Task CloseAccountActionSelectorAsync()
        {
            // Close only pops the popup. It has no guard flag and no analytics event.
            await _stateAwarePopups.PopAsync();
        }
    }
}
