/*
 * Combines the selected site's active accounts from the accounts service with the payment setups
 * that the Direct Debit query returns, and uses them to fill AccountBalances and the flags the
 * dashboard binds to. Load and Refresh both run the query on the thread pool. Both read the
 * current accounts and cache key when they execute, and both share Balances_OnNext and
 * Balances_OnError, which move their work onto the main thread. The query's busy flag drives
 * IsBusy and also blocks a second load while one is running. User or site reset notifications
 * empty the card, and the popup commands push or pop keyed popups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.More;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Pages.SiteSelection;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Mobile.TalveTro.Services.Queries;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using static RenraZo.Mobile.TalveTro.Framework.Culture;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    /// <summary>
    /// The balance card of the dashboard and the payments tab: one row per active account of the
    /// selected site, how the customer pays (smart or not, Direct Debit or not) and the prompt for
    /// a fuel whose account the site lacks. Balances come with the sites; the payment methods are
    /// loaded here.
    /// </summary>
    public class AccountBalanceSummaryViewModel : ReactiveObject
    {
        /// <summary>
        /// Only Balances_OnError uses this field; the commands report their failures to the
        /// constructor's errorReporter argument directly.
        /// </summary>
        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IAccountsService _accountsService;
        private readonly IDirectDebitQuery _directDebitQuery;
        private readonly IStateAwarePopups _stateAwarePopups;
        private readonly IAppConfiguration _appConfiguration;
        private readonly IApiErrorHandler _apiErrorHandler;
        /// <summary>
        /// Resolves the per-row balance models, the Direct Debit selector and
        /// AddAnotherAccountPageModel when they are needed, not in the constructor.
        /// </summary>
        private readonly IServiceLocator _serviceLocator;

        /// <summary>
        /// Only Balances_OnNext fills this collection and only Clear empties it. Each row's
        /// DirectDebitAccountViewModel is what OnDirectDebit gathers for the selector.
        /// </summary>
        public ObservableCollectionExtended<AccountBalanceViewModel> AccountBalances { get; } = new ObservableCollectionExtended<AccountBalanceViewModel>();

        /// <summary>
        /// Follows the Direct Debit query's IsBusy rather than this model's own commands.
        /// DashboardPageModel combines it into its placeholder and IsRefreshing properties.
        /// </summary>
        [ObservableAsProperty] public bool IsBusy { get; }
        [Reactive] public bool ShowBalances { get; set; }
        [Reactive] public bool IsInError { get; set; }
        /// <summary>
        /// True when at least one row's payment setup uses the DDB method; IsConventionalMeter
        /// depends on it.
        /// </summary>
        [Reactive] public bool IsDirectDebitEnabled { get; set; }
        [Reactive] public bool IsConventionalMeter { get; set; }
        [Reactive] public string FormattedLastUpdate { get; set; }
        /// <summary>
        /// SetMissingAccount sets all three missing-account properties. Clear and the dismiss
        /// command reset only ShowMissingAcount, so the icon and text keep their last values.
        /// </summary>
        [Reactive] public bool ShowMissingAcount { get; set; }
        [Reactive] public string MissingAcountIcon { get; set; }
        [Reactive] public string MissingAcountText { get; set; }

        /// <summary>
        /// Both commands emit the payment setups for the current accounts. DashboardPageModel runs
        /// Load when it first shows a site and Refresh on pull-to-refresh or app resume.
        /// </summary>
        public ReactiveCommand<Unit, ICollection<PaymentMethodAccountSetup>> Load { get; }
        public ReactiveCommand<Unit, ICollection<PaymentMethodAccountSetup>> Refresh { get; }
        /// <summary>
        /// The parameter is an analytics prefix, and OnDirectDebit appends _DirectDebitClicked to
        /// it.
        /// </summary>
        public ReactiveCommand<string, Unit> DirectDebit { get; }
        public ReactiveCommand<Unit, Unit> ViewMissingAccount { get; }
        public ReactiveCommand<Unit, Unit> DismissMissingAccount { get; }
        public ReactiveCommand<Unit, Unit> GoToTalveTro { get; }
        /// <summary>
        /// Both close commands pop whatever popup is on top of the stack, not the popup with a
        /// particular key.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseMissingAccount { get; }
        public ReactiveCommand<Unit, Unit> ViewBalanceInfo { get; }
        public ReactiveCommand<Unit, Unit> CloseBalanceInfo { get; }

        public AccountBalanceSummaryViewModel(IErrorReporter errorReporter, IAnalyticsTracker analyticsTracker, ISchedulerProvider schedulerProvider,
            IAccountsService accountsService, IDirectDebitQuery directDebitQuery, IStateAwarePopups stateAwarePopups,
            IAppConfiguration appConfiguration, IApiErrorHandler apiErrorHandler, ICacheController cacheController, IServiceLocator serviceLocator = null)
        {
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _accountsService = accountsService;
            _directDebitQuery = directDebitQuery;
            _stateAwarePopups = stateAwarePopups;
            _appConfiguration = appConfiguration;
            _apiErrorHandler = apiErrorHandler;
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;

            // ObserveOn moves each change onto the main thread before the bound property updates,
            // whatever thread the query sets its flag from.
            this.WhenAny(x => x._directDebitQuery.IsBusy, x => x.Value)
                .ObserveOn(_schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.IsBusy, false, _schedulerProvider.MainThread);

            // Load and Refresh share this gate. The dashboard starts them with InvokeCommand,
            // which skips an invocation while the gate is false, so a load already in flight is
            // not doubled.
            var canLoad = this.WhenAnyValue(x => x.IsBusy).Select(x => !x);
            // Accounts and the cache key are read when the command executes, so they reflect the
            // site selected at that moment, not at construction.
            Load = ReactiveCommand.CreateFromObservable(() => _directDebitQuery.GetDirectDebitDetails(_accountsService.Accounts, GetCacheKey()), canLoad, _schedulerProvider.ThreadPool);
            // Results arrive on the thread pool; Balances_OnNext schedules its own work onto the
            // main thread.
            Load.Subscribe(Balances_OnNext);
            // Subscribing to ThrownExceptions stops ReactiveUI from passing a failed load to its
            // default exception handler; the card is marked in error instead.
            Load.ThrownExceptions.Subscribe(Balances_OnError);
            Refresh = ReactiveCommand.CreateFromObservable(() => _directDebitQuery.RefreshDirectDebitDetails(_accountsService.Accounts, GetCacheKey()), canLoad, _schedulerProvider.ThreadPool);
            Refresh.Subscribe(Balances_OnNext);
            Refresh.ThrownExceptions.Subscribe(Balances_OnError);

            DirectDebit = ReactiveCommand.CreateFromTask<string>(OnDirectDebit, outputScheduler: _schedulerProvider.MainThread);
            DirectDebit.ThrownExceptions.Subscribe(errorReporter.TrackError);
            ViewMissingAccount = ReactiveCommand.CreateFromTask(() => Push("Dashboard_ViewMissingAccount", ViewModelLocator.AddMissingAccountPageKey), outputScheduler: _schedulerProvider.MainThread);
            ViewMissingAccount.ThrownExceptions.Subscribe(errorReporter.TrackError);
            DismissMissingAccount = ReactiveCommand.Create(OnDismissMissingAccount, outputScheduler: _schedulerProvider.MainThread);
            DismissMissingAccount.ThrownExceptions.Subscribe(errorReporter.TrackError);
            GoToTalveTro = ReactiveCommand.CreateFromTask(OnGoToTalveTro, outputScheduler: _schedulerProvider.MainThread);
            GoToTalveTro.ThrownExceptions.Subscribe(errorReporter.TrackError);
            CloseMissingAccount = ReactiveCommand.CreateFromTask(() => _stateAwarePopups.PopAsync(), outputScheduler: _schedulerProvider.MainThread);
            CloseMissingAccount.ThrownExceptions.Subscribe(errorReporter.TrackError);
            ViewBalanceInfo = ReactiveCommand.CreateFromTask(() => Push("Dashboard_ViewBalanceInfo", ViewModelLocator.BalanceInfoPageKey), outputScheduler: _schedulerProvider.MainThread);
            ViewBalanceInfo.ThrownExceptions.Subscribe(errorReporter.TrackError);
            CloseBalanceInfo = ReactiveCommand.CreateFromTask(() => _stateAwarePopups.PopAsync(), outputScheduler: _schedulerProvider.MainThread);
            CloseBalanceInfo.ThrownExceptions.Subscribe(errorReporter.TrackError);

            // A user reset and a site reset both empty the card, so rows from the previous user or
            // site are not shown while new data loads.
            cacheController.ResetUserDataNotifications.ObserveOn(_schedulerProvider.MainThread).Subscribe(_ => Clear());
            cacheController.ResetSiteDataNotifications.ObserveOn(_schedulerProvider.MainThread).Subscribe(_ => Clear());
        }

        /// <summary>
        /// Each entry of Accounts is joined in its string form; for example, entries 111 and 222
        /// give the key 111-222-customer-info/payment-setup.
        /// </summary>
        private string GetCacheKey() => string.Join("-", _accountsService.Accounts) + "-customer-info/payment-setup";

        private void Clear()
        {
            AccountBalances.Clear();
            ShowBalances = false;
            IsInError = false;
            ShowMissingAcount = false;
            IsConventionalMeter = false;
        }

        private void Balances_OnNext(ICollection<PaymentMethodAccountSetup> setups)
        {
            _schedulerProvider.MainThread.Schedule(() =>
            {
                // Inactive accounts are dropped. A null site or a null account list gives an empty
                // list, which hides the card through ShowBalances.
                var accounts = _accountsService.SelectedSite?.Accounts?.Where(a => a.IsActive).ToList() ?? new List<AccountViewModel>();
                // Setups are matched to accounts by account number. An account with no matching
                // setup, or a null setups collection, leaves that row without a Direct Debit
                // entry.
                var balances = accounts.Select(a => ToBalance(a, setups?.FirstOrDefault(s => s.AccountNo == a.AccountNo))).ToList();
                // With notifications suspended, the view sees one reset when the block ends
                // instead of a change for every removed and added row.
                using (AccountBalances.SuspendNotifications())
                {
                    AccountBalances.Clear();
                    AccountBalances.AddRange(balances);
                }

                // Clears an earlier error state because a successful result has just arrived.
                ShowBalances = balances.Count > 0;
                IsInError = false;
                // The time stamp is the local time when the result reached this model, formatted
                // with GarrilixCulture.
                FormattedLastUpdate = $"Last updated {DateTime.Now.ToString("dd MMM yyyy HH:mm", GarrilixCulture)}";
                // Must be set before the next line, which reads it.
                IsDirectDebitEnabled = balances.Any(b => b.DirectDebitAccountViewModel?.PaymentMethod == DirectDebitAccountViewModel.DDB);
                // For example, a single non-smart account whose setup is not DDB gives true. Any
                // smart account, any DDB setup or no rows at all gives false.
                IsConventionalMeter = ShowBalances && accounts.All(a => a.Smart != SmartStatus.Smart) && !IsDirectDebitEnabled;
                SetMissingAccount(accounts);
            });
        }

        /// <summary>
        /// A site with one fuel may have an account for the other one that is not linked yet; the
        /// prompt stays away from a site where it was dismissed.
        /// </summary>
        private void SetMissingAccount(IList<AccountViewModel> accounts)
        {
            // Example: a site with only a gas account gives hasGas true and hasElectricity false,
            // so missing is electricity and the prompt shows unless the site was dismissed. With
            // both fuels or with neither, hasGas equals hasElectricity and the prompt stays
            // hidden.
            var hasGas = accounts.Any(a => a.Service == ServiceType.Gas);
            var hasElectricity = accounts.Any(a => a.Service == ServiceType.Electricity);
            // Splits the comma-joined list that OnDismissMissingAccount writes. A null SiteId
            // never matches, because Split yields no null entries.
            var dismissed = (_appConfiguration.MissingAccountDismissedSites ?? string.Empty).Split(',').Contains(_accountsService.SelectedSite?.SiteId);
            var missing = hasGas ? "electricity" : "gas";

            ShowMissingAcount = accounts.Count > 0 && hasGas != hasElectricity && !dismissed;
            MissingAcountIcon = missing + "_icon";
            MissingAcountText = $"Can’t see your {missing} account?";
        }

        private AccountBalanceViewModel ToBalance(AccountViewModel account, PaymentMethodAccountSetup setup)
        {
            // The row model is resolved from the locator for each account.
            var balanceViewModel = _serviceLocator.GetInstance<AccountBalanceViewModel>();
            // The balance is parsed with the invariant culture. For example, "-12.50" parses to
            // -12.5, giving a Balance of 12.50 in GarrilixCulture currency, with Debit as both the
            // type and the display type. Unparseable text leaves amount at 0, so Balance is empty,
            // BalanceType is Credit and the display type is None.
            var hasAmount = double.TryParse(account.Balance, NumberStyles.Float, CultureInfo.InvariantCulture, out var amount);
            balanceViewModel.AccountNo = account.AccountNo;
            balanceViewModel.Service = account.Service;
            balanceViewModel.Smart = account.Smart;
            balanceViewModel.Balance = hasAmount ? Math.Abs(amount).ToString("C", GarrilixCulture) : string.Empty;
            balanceViewModel.BalanceType = amount < 0 ? BalanceType.Debit : BalanceType.Credit;
            balanceViewModel.BalanceSummaryDisplayType = !hasAmount ? BalanceSummaryDisplayType.None
                : amount > 0 ? BalanceSummaryDisplayType.Credit
                : amount < 0 ? BalanceSummaryDisplayType.Debit
                : BalanceSummaryDisplayType.Zero;
            // A row without a setup gets a null entry, which OnDirectDebit filters out.
            balanceViewModel.DirectDebitAccountViewModel = setup == null ? null : new DirectDebitAccountViewModel
            {
                AccountViewModel = account,
                PaymentMethod = setup.PaymentMethod
            };
            return balanceViewModel;
        }

        /// <summary>
        /// Any rows already shown are kept, so the dashboard shows its error state only when
        /// ShowBalances is false.
        /// </summary>
        private void Balances_OnError(Exception e)
        {
            _errorReporter.TrackError(e);
            _apiErrorHandler.HandleException(e);
            // The error flag is bound to the view, so it is set on the main thread like the other
            // properties.
            _schedulerProvider.MainThread.Schedule(() => IsInError = true);
        }

        /// <summary>
        /// The selector lists the accounts that can pay by Direct Debit, set up or not.
        /// </summary>
        private async Task OnDirectDebit(string tracking)
        {
            _analyticsTracker.TrackEvent(tracking + "_DirectDebitClicked");
            var selector = _serviceLocator.GetInstance<DirectDebitAccountSelectorViewModel>();
            // Only rows that have a payment setup reach the selector. The collection is rebuilt on
            // every click from the current rows.
            selector.Accounts = new ObservableCollection<DirectDebitAccountViewModel>(
                AccountBalances.Select(b => b.DirectDebitAccountViewModel).Where(d => d != null));
            await _stateAwarePopups.PushAsync(ViewModelLocator.DirectDebitAccountSelectorPageKey, true);
        }

        private async Task Push(string trackingEvent, string popupKey)
        {
            _analyticsTracker.TrackEvent(trackingEvent);
            await _stateAwarePopups.PushAsync(popupKey, true);
        }

        /// <summary>
        /// The missing account is added on the website, as from More's "Add another account".
        /// </summary>
        private async Task OnGoToTalveTro()
        {
            // Awaited in turn, so the popup has finished closing before
            // AddAnotherAccountPageModel's command starts.
            await _stateAwarePopups.PopAsync();
            await _serviceLocator.GetInstance<AddAnotherAccountPageModel>().GoToTalveTro.Execute();
        }

        private void OnDismissMissingAccount()
        {
            _analyticsTracker.TrackEvent("Dashboard_DismissMissingAccount");
            var siteId = _accountsService.SelectedSite?.SiteId;
            // Example: a stored value of A followed by dismissing site B gives A,B. Dismissing A
            // again leaves A,B because of Distinct. A null stored value gives just B.
            _appConfiguration.MissingAccountDismissedSites = string.Join(",",
                (_appConfiguration.MissingAccountDismissedSites ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries).Append(siteId).Distinct());
            ShowMissingAcount = false;
        }
    }
}
