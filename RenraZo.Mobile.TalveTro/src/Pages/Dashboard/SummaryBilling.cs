/*
 * Builds the dashboard summary items and chooses a list template for each. Each card is a pair: a
 * marker item with no members of its own, and an action item that builds one ReactiveCommand in
 * its constructor. Every command delivers on the main-thread scheduler, mirrors IsExecuting into
 * IsBusy and routes ThrownExceptions to the error reporter. A command logs an analytics event,
 * then awaits FeatureHelper.ShowFortcomingFeature, opens a browser, or pushes a popup or page,
 * depending on how many accounts the alert lists. The meter-reading and Direct Debit commands read
 * Alert.Accounts, so Alert must be set before either command runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Payments;
using RenraZo.Mobile.TalveTro.Pages.Readings;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Mobile.TalveTro.Services.DirectDebit;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using BrowserLaunchMode = Xamarin.Essentials.BrowserLaunchMode;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    /// <summary>
    /// Picks a template by the concrete runtime type of a summary item, so one list can mix all ten
    /// item kinds.
    /// </summary>
    public class SummaryItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// These properties are set from outside, typically in XAML; one left unset makes
        /// OnSelectTemplate return null for its item type.
        /// </summary>
        public DataTemplate SummaryBillingTemplate { get; set; }
        public DataTemplate SummaryBillingActionTemplate { get; set; }

        public DataTemplate SummaryMeterReadingTemplate { get; set; }
        public DataTemplate SummaryMeterReadingActionTemplate { get; set; }

        public DataTemplate SummaryPaymentsTemplate { get; set; }
        public DataTemplate SummaryPaymentsActionTemplate { get; set; }


        public DataTemplate SummaryTariffTemplate { get; set; }
        public DataTemplate SummaryTariffActionTemplate { get; set; }

        public DataTemplate SummaryDirectDebitReviewTemplate { get; set; }
        public DataTemplate SummaryDirectDebitReviewActionTemplate { get; set; }

        /// <summary>
        /// All matched classes are sealed, so no item can match two arms and arm order does not
        /// matter. A null item or any other type falls to the discard arm and throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return item switch
                   {
                       SummaryBilling _ => SummaryBillingTemplate,
                       SummaryBillingAction _ => SummaryBillingActionTemplate,
                       SummaryMeterReading _ => SummaryMeterReadingTemplate,
                       SummaryMeterReadingAction _ => SummaryMeterReadingActionTemplate,
                       SummaryPayments _ => SummaryPaymentsTemplate,
                       SummaryPaymentsAction _ => SummaryPaymentsActionTemplate,
                       SummaryTariff _ => SummaryTariffTemplate,
                       SummaryTariffAction _ => SummaryTariffActionTemplate,
                       SummaryDirectDebitReview _ => SummaryDirectDebitReviewTemplate,
                       SummaryDirectDebitReviewAction _ => SummaryDirectDebitReviewActionTemplate,
                       _ => throw new ArgumentOutOfRangeException()
                   };

        }
    }

    /// <summary>
    /// Common base for every summary item; the Reactive attribute makes Alert raise
    /// property-changed notifications so bound views refresh when it is replaced.
    /// </summary>
    public abstract class SummaryItem : ReactiveObject
    {
        [Reactive]
        public AlertViewModel Alert { get; set; }
    }

    /// <summary>
    /// Has no members; only its type matters, for template selection.
    /// </summary>
    public sealed class SummaryBilling : SummaryItem
    {
    }

    /// <summary>
    /// Action row for the billing card; its command logs an event and then awaits
    /// FeatureHelper.ShowFortcomingFeature.
    /// </summary>
    public sealed class SummaryBillingAction : SummaryItem
    {
        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IStateAwareDialogs _dialogs;
        private readonly IServiceLocator _serviceLocator;
        private readonly bool _isViewingBillingActive = false;

        /// <summary>
        /// Filled by ToPropertyEx in the constructor; IsBusy reads false until then.
        /// </summary>
        private ObservableAsPropertyHelper<bool> _isBusy;
        [ObservableAsProperty]
        public bool IsBusy => _isBusy?.Value ?? false;

        public ReactiveCommand<Unit, Unit> ViewBills { get; protected set; }

        public SummaryBillingAction(IErrorReporter errorReporter,
                                    IAnalyticsTracker analyticsTracker,
                                    ISchedulerProvider schedulerProvider,
                                    IStateAwareDialogs dialogs,
                                    IServiceLocator serviceLocator = null)
        {
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _dialogs = dialogs;
            // With no locator injected, the global ServiceLocator.Current is captured now, so it
            // must already be configured when this item is constructed.
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;

            // The outputScheduler makes command results and IsExecuting changes arrive on the main
            // thread, where bound UI may be touched.
            ViewBills = ReactiveCommand.CreateFromTask(ViewBillsAsync, outputScheduler: _schedulerProvider.MainThread);
            // IsBusy stays true from the start of ViewBillsAsync until its task completes or
            // faults.
            ViewBills.IsExecuting.ToPropertyEx(this, x => x.IsBusy);
            // Subscribing here keeps a fault in the task away from ReactiveUI's default exception
            // handler and sends it to TrackError instead.
            ViewBills.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        /// <summary>
        /// Logs the click before the dialog, so the event is recorded even if the dialog call
        /// fails.
        /// </summary>
        async Task ViewBillsAsync()
        {
            _analyticsTracker.TrackEvent("Dashboard_Alert_ViewBillsClicked");
            await FeatureHelper.ShowFortcomingFeature(_dialogs);
        }
    }

    public sealed class SummaryMeterReading : SummaryItem
    {
    }

    /// <summary>
    /// Action row for the meter-reading card; it opens either an account selector popup or the
    /// reading page, depending on how many accounts the alert lists.
    /// </summary>
    public sealed class SummaryMeterReadingAction : SummaryItem
    {
        private readonly IView _navigationService;
        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IStateAwarePopups _stateAwarePopups;
        private readonly IServiceLocator _serviceLocator;

        /// <summary>
        /// Guard flag set for the duration of SubmitMeterReadingAsync; it is the only mutable field
        /// here.
        /// </summary>
        private bool _isSubmitMeterReadingActive = false;
        private readonly bool _isViewingMeterReadingActive = false;

        private ObservableAsPropertyHelper<bool> _isBusy;
        [ObservableAsProperty]
        public bool IsBusy => _isBusy?.Value ?? false;

        public ReactiveCommand<Unit, Unit> SubmitMeterReading { get; private set; }

        public SummaryMeterReadingAction(IErrorReporter errorReporter,
                                         IAnalyticsTracker analyticsTracker,
                                         ISchedulerProvider schedulerProvider,
                                         IView navigationService,
                                         IStateAwarePopups stateAwarePopups,
                                         IServiceLocator serviceLocator = null)
        {

            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _navigationService = navigationService;
            _stateAwarePopups = stateAwarePopups;
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;

            SubmitMeterReading = ReactiveCommand.CreateFromTask(SubmitMeterReadingAsync, outputScheduler: _schedulerProvider.MainThread);
            SubmitMeterReading.IsExecuting.ToPropertyEx(this, x => x.IsBusy);
            SubmitMeterReading.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        /// <summary>
        /// With two or more alert accounts, the user chooses one in the popup. With exactly one,
        /// the reading page is opened for that account directly.
        /// </summary>
        async Task SubmitMeterReadingAsync()
        {
            // A second call while the flag is still set returns at once without logging or
            // navigating.
            if (_isSubmitMeterReadingActive) return;
            _isSubmitMeterReadingActive = true;

            _analyticsTracker.TrackEvent("Dashboard_Alert_SubmitReadingClicked");

            // Example: accounts {A1, A2} give a count of 2 and push "AccountSelectorPopUp";
            // accounts {A1} take the else branch. An empty list also takes the else branch, where
            // First throws InvalidOperationException, which the command reports through
            // TrackError.
            if (Alert.Accounts.Count() > 1)
                await _stateAwarePopups.PushAsync("AccountSelectorPopUp", true);
            else
            {
                // A page model is resolved from the locator, and AccountNo is set on it before the
                // modal push so the page opens for that account.
                SubmitMeterReadingPageModel pageModel = _serviceLocator.GetInstance<SubmitMeterReadingPageModel>();
                pageModel.AccountNo = Alert.Accounts.First();
                await _navigationService.PushModal(pageModel);
            }

            // Clears the guard only after the awaited navigation returns normally.
            _isSubmitMeterReadingActive = false;
        }
    }

    public sealed class SummaryPayments : SummaryItem
    {
    }

    /// <summary>
    /// Same shape as SummaryBillingAction but takes no service locator.
    /// </summary>
    public sealed class SummaryPaymentsAction : SummaryItem
    {
        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IStateAwareDialogs _dialogs;
        private readonly bool _isViewingPaymentsActive = false;

        private ObservableAsPropertyHelper<bool> _isBusy;
        [ObservableAsProperty]
        public bool IsBusy => _isBusy?.Value ?? false;

        public ReactiveCommand<Unit, Unit> ViewPayments { get; }

        public SummaryPaymentsAction(IErrorReporter errorReporter,
                                     IAnalyticsTracker analyticsTracker,
                                     ISchedulerProvider schedulerProvider,
                                     IStateAwareDialogs dialogs)
        {
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _dialogs = dialogs;

            ViewPayments = ReactiveCommand.CreateFromTask(ViewPaymentsAsync, outputScheduler: _schedulerProvider.MainThread);
            ViewPayments.IsExecuting.ToPropertyEx(this, x => x.IsBusy);
            ViewPayments.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        /// <summary>
        /// Logs the event, then awaits the same FeatureHelper call as the billing action.
        /// </summary>
        async Task ViewPaymentsAsync()
        {
            _analyticsTracker.TrackEvent("Dashboard_Alert_ViewPaymentsClicked");
            await FeatureHelper.ShowFortcomingFeature(_dialogs);
        }
    }

    public sealed class SummaryTariff : SummaryItem
    {
    }

    /// <summary>
    /// Action row for the tariff card; its command opens a fixed web page in the external browser.
    /// </summary>
    public sealed class SummaryTariffAction : SummaryItem, ISummaryTariffAction
    {
        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IBrowser _browser;
        private readonly IServiceLocator _serviceLocator;
        private readonly bool _isViewingTariffActive = false;

        private ObservableAsPropertyHelper<bool> _isBusy;
        [ObservableAsProperty]
        public bool IsBusy => _isBusy?.Value ?? false;

        public ReactiveCommand<Unit, Unit> ViewTariff { get; protected set; }

        public SummaryTariffAction(IErrorReporter errorReporter,
                                   IAnalyticsTracker analyticsTracker,
                                   ISchedulerProvider schedulerProvider,
                                   IBrowser browser,
                                   IServiceLocator serviceLocator = null)
        {
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _browser = browser;
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;

            ViewTariff = ReactiveCommand.CreateFromTask(ViewTariffAsync, outputScheduler: _schedulerProvider.MainThread);
            ViewTariff.IsExecuting.ToPropertyEx(this, x => x.IsBusy);
            ViewTariff.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        /// <summary>
        /// Logs the click, then hands a constant address, whose query string carries campaign
        /// tracking parameters, to the browser.
        /// </summary>
        async Task ViewTariffAsync()
        {
            _analyticsTracker.TrackEvent("Dashboard_Alert_ViewTariffClicked");

            var url = "https://products.energy-provider.example/change-tariff/logged-in?utm_campaign=tariff_change_mobile_app&utm_medium=mobile_app&utm_source=customer_app&utm_content=tariff_change&WT.mc_id=mobile_app%7ccustomer_app%7ctariff_change_mobile_app%7ctariff_change";

            // External launch mode hands the address to the device's browser instead of an in-app
            // view. ConfigureAwait(false) lets the continuation run off the main thread, which is
            // harmless because nothing follows the await.
            await _browser.OpenAsync(url, BrowserLaunchMode.External).ConfigureAwait(false);
        }

    }

    public sealed class SummaryDirectDebitReview : SummaryItem
    {
    }

    /// <summary>
    /// Action row for the Direct Debit review card; it needs the accounts service to map alert
    /// account numbers to the selected site's account view models.
    /// </summary>
    public sealed class SummaryDirectDebitReviewAction : SummaryItem
    {
        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IDirectDebitReviewService _directDebitReviewService;
        private readonly IStateAwarePopups _stateAwarePopups;
        private readonly IAccountsService _accountsService;
        private readonly IServiceLocator _serviceLocator;
        private readonly bool _isViewingDirectDebitReviewActive = false;

        private ObservableAsPropertyHelper<bool> _isBusy;
        [ObservableAsProperty]
        public bool IsBusy => _isBusy?.Value ?? false;

        public ReactiveCommand<Unit, Unit> ViewDirectDebitReview { get; }

        public SummaryDirectDebitReviewAction(IErrorReporter errorReporter,
                                              IAnalyticsTracker analyticsTracker,
                                              ISchedulerProvider schedulerProvider,
                                              IDirectDebitReviewService directDebitReviewService,
                                              IStateAwarePopups stateAwarePopups,
                                              IAccountsService accountsService,
                                              IServiceLocator serviceLocator = null)
        {
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _directDebitReviewService = directDebitReviewService;
            _stateAwarePopups = stateAwarePopups;
            _accountsService = accountsService;
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;

            // Runs on the main thread because the task pushes a popup or the review page.
            ViewDirectDebitReview = ReactiveCommand.CreateFromTask(ViewDirectDebitReviewAsync, outputScheduler: _schedulerProvider.MainThread);
            ViewDirectDebitReview.IsExecuting.ToPropertyEx(this, x => x.IsBusy);
            ViewDirectDebitReview.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        /// <summary>
        /// For several alert accounts, the selector view model is filled before its popup is
        /// pushed. For one account or none, the review service is called directly.
        /// </summary>
        async Task ViewDirectDebitReviewAsync()
        {
            _analyticsTracker.TrackEvent("Dashboard_Alert_ViewDirectDebitReviewClicked");

            // Example: alert accounts {A1, A3} with site accounts A1, A2 and A3 give two selector
            // entries, A1 then A3, in the site's order, each marked with the DDB payment method.
            // Alert numbers absent from the selected site are dropped.
            if(Alert.Accounts.Count() > 1)
            {
                // The alert's accounts are those whose Direct Debit was reviewed, so each opens its review.
                _serviceLocator.GetInstance<DirectDebitAccountSelectorViewModel>().Accounts = new ObservableCollection<DirectDebitAccountViewModel>(
                    _accountsService.SelectedSite.Accounts.Where(a => Alert.Accounts.Contains(a.AccountNo))
                        .Select(a => new DirectDebitAccountViewModel { AccountViewModel = a, PaymentMethod = DirectDebitAccountViewModel.DDB }));
                // The popup is pushed only after Accounts has been assigned, so the list is in
                // place before the popup appears.
                await _stateAwarePopups.PushAsync(ViewModelLocator.DirectDebitAccountSelectorPageKey, true);
            }
            else
                await _directDebitReviewService.ShowDirectDebitReviewAsync(Alert.Accounts.FirstOrDefault());

        }
    }
}
