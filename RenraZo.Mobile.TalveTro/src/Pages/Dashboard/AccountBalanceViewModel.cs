/*
 * Backs one gas or electricity row on the dashboard, holding its balance, account number and
 * service type, and deriving the row's label, icon, automation id and screen-reader text from
 * them. Two main-thread commands open popups. One shows balance-unavailable info. The other fills
 * in the account action selector view model, then pushes the selector popup. Whether that selector
 * offers meter submission depends on the smart status and on the matching account in the selected
 * site, checked against migration status. Both commands log an analytics event first and send
 * failures to the error reporter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CommonServiceLocator;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Pages.SiteSelection;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Mobile.TalveTro.Services.MigrationStatus;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    public class AccountBalanceViewModel : ReactiveObject
    {
        private readonly IErrorReporter _errorReporter;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IStateAwarePopups _stateAwarePopups;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IMigrationStatusController _migrationStatusController;
        private readonly IAccountsService _accountsService;
        /// <summary>
        /// Set while the action sheet push is awaited, so repeated taps during that time return
        /// without pushing a second popup.
        /// </summary>
        private bool _executingViewActionSheet;
        public DirectDebitAccountViewModel DirectDebitAccountViewModel { get; set; }
        /// <summary>
        /// Reactive-marked properties raise change notifications; the derived string properties
        /// below are recomputed on every read and raise none of their own.
        /// </summary>
        [Reactive] public string Balance { get; set; }
        [Reactive] public BalanceType BalanceType { get; set; }
        [Reactive] public ServiceType Service { get; set; }
        [Reactive] public BalanceSummaryDisplayType BalanceSummaryDisplayType { get; set; }
        public DateTimeOffset BalanceDate { get; set; }
        public SmartStatus Smart { get; set; }

        public ReactiveCommand<Unit, Unit> ViewBalanceUnavailableInfo { get; }
        public ReactiveCommand<Unit, Unit> ViewActionSheet { get; }

        /// <summary>
        /// Only Gas and Electricity are mapped; any other Service value throws when this is read.
        /// </summary>
        public string AccountTypeDisplay
        {
            get
            {
                switch (Service)
                {
                    case ServiceType.Gas: return "Gas";
                    case ServiceType.Electricity: return "Electricity";
                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }

        [Reactive] public string AccountNo { get; set; }
        public string Icon
        {
            get
            {
                switch (Service)
                {
                    case ServiceType.Gas: return "gas_icon";
                    case ServiceType.Electricity: return "electricity_icon";
                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// For example, Service Gas, AccountNo "123" and Balance "10.00" give
        /// "Gas_AutomationId_AccountNo:123_Balance:10.00".
        /// </summary>
        public string AccountBalanceRowId => $"{Service}_AutomationId_AccountNo:{AccountNo}_Balance:{Balance}";
        public string AccountBalanceVoiceOverText => $"{Service}, AccountNumber {AccountNo}, Balance {Balance}, {BalanceType}";
        public AccountBalanceViewModel(
            IErrorReporter errorReporter, 
            ISchedulerProvider schedulerProvider, 
            IStateAwarePopups stateAwarePopups, 
            IAnalyticsTracker analyticsTracker, 
            IMigrationStatusController migrationStatusController,
            IAccountsService accountsService)
        {
            _errorReporter = errorReporter;
            _schedulerProvider = schedulerProvider;
            _stateAwarePopups = stateAwarePopups;
            _analyticsTracker = analyticsTracker;
            _migrationStatusController = migrationStatusController;
            _accountsService = accountsService;

            // No can-execute observable is given, and results are delivered on the main-thread
            // scheduler.
            ViewBalanceUnavailableInfo = ReactiveCommand.CreateFromTask(_ => ViewBalanceUnavailableInfoAsync(), null, _schedulerProvider.MainThread);
            // Exceptions from the command are passed to the error reporter.
            ViewBalanceUnavailableInfo.ThrownExceptions.Subscribe(errorReporter.TrackError);

            ViewActionSheet = ReactiveCommand.CreateFromTask(_ => ViewActionSheetAsync(), null, _schedulerProvider.MainThread);
            ViewActionSheet.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        private async Task ViewBalanceUnavailableInfoAsync()
        {
            _analyticsTracker.TrackEvent("Dashboard_ViewBalanceUnavailable");
            await _stateAwarePopups.PushAsync("BalanceUnavailableInfoPopup",true);
        }

        private async Task ViewActionSheetAsync()
        {
            if (_executingViewActionSheet) return;

            _executingViewActionSheet = true;
            _analyticsTracker.TrackEvent("Dashboard_ViewAccountSummary");
            // The selector view model comes from the service locator and is filled in from this
            // row before the popup is pushed.
            var vm = ServiceLocator.Current.GetInstance<AccountActionSelectorViewModel>();
            vm.DirectDebitAccountViewModel = DirectDebitAccountViewModel;
            vm.Service = Service;
            // Meter submission is offered only when the row is FullSmart and SmrIsAvailable also
            // returns true for this service.
            vm.ShowSubmitMeter = Smart == SmartStatus.FullSmart && SmrIsAvailable(Service);
            vm.AccountNo = AccountNo;
            await _stateAwarePopups.PushAsync("AccountActionSelectorPopUp",true);
            _executingViewActionSheet = false;
        }
        
        private bool SmrIsAvailable(ServiceType serviceType)
        {
            // Takes the first account of the selected site with this service; a null service or
            // null selected site gives a null account.
            var account = _accountsService
                ?.SelectedSite
                ?.Accounts
                .FirstOrDefault(account => account.Service == serviceType);
            // With no matching account, a list holding a null account number is passed to the
            // migration check.
            var migrationStatus = _migrationStatusController.IsSiteMigrated(new List<string> { account?.AccountNo });
            // With no account, availability depends only on migration not being in progress;
            // otherwise the account must also be Active.
            if (account == null) return migrationStatus != AppMigrationStatus.InProgress;
            return migrationStatus != AppMigrationStatus.InProgress && account.Status == AccountStatus.Active;
        }
    }
}
