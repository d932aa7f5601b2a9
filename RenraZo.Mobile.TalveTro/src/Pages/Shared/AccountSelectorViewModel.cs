/*
 * Lets the user pick one of the selected site's accounts from a popup and routes them to meter
 * reading entry or to an explanation. When the view appears, Accounts is taken from the accounts
 * service's selected site. Choosing an account number closes the popup and then either pushes the
 * reading page modally or shows a confirm dialog that can open an external browser. Both commands
 * run on the main-thread scheduler and pass thrown exceptions to the error reporter. Accounts must
 * be loaded before ChooseAccount runs, because OnChooseAccount searches it.
 */
using CommonServiceLocator;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Readings;
using RenraZo.Mobile.TalveTro.Pages.SiteSelection;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
public class AccountSelectorViewModel : ReactiveObject, INavigationAware
    {
        private readonly IErrorReporter _errorReporter;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IAccountsService _accountsService;
        private readonly IView _navigationService;
        private readonly IAppConfiguration _appConfiguration;
        private readonly IStateAwarePopups _stateAwarePopups;
        private readonly IBrowser _browser;
        private readonly IStateAwareDialogs _dialogs;
        private readonly IServiceLocator _serviceLocator;
        /// <summary>
        /// Raises change notifications when replaced; it stays null until LoadDataAsync assigns the
        /// selected site's collection by reference.
        /// </summary>
        [Reactive] public ObservableCollection<AccountViewModel> Accounts { get; set; }
        /// <summary>
        /// The parameter is an account number, matched exactly against AccountNo.
        /// </summary>
        public ReactiveCommand<string, Unit> ChooseAccount { get; protected set; }
        public ReactiveCommand<Unit, Unit> Cancel { get; protected set; }

        /// <summary>
        /// When no service locator is passed, the global ServiceLocator.Current is used.
        /// </summary>
        public AccountSelectorViewModel(IErrorReporter errorReporter, ISchedulerProvider schedulerProvider, IAccountsService accountsService, IView navigationService, IAppConfiguration appConfiguration, IStateAwarePopups stateAwarePopups, IBrowser browser, IStateAwareDialogs dialogs, IServiceLocator serviceLocator = null)
        {
            _errorReporter = errorReporter;
            _schedulerProvider = schedulerProvider;
            _accountsService = accountsService;
            _navigationService = navigationService;
            _appConfiguration = appConfiguration;
            _stateAwarePopups = stateAwarePopups;
            _browser = browser;
            _dialogs = dialogs;
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;

            // A null canExecute leaves the command always enabled.
            ChooseAccount = ReactiveCommand.CreateFromTask<string>(OnChooseAccount, null, _schedulerProvider.MainThread);
            // ReactiveUI sends unobserved command exceptions to its default handler, so
            // subscribing here keeps failures reported rather than escalated.
            ChooseAccount.ThrownExceptions.Subscribe(errorReporter.TrackError);

            // The cancellation token is ignored; cancelling only closes the popup.
            Cancel = ReactiveCommand.CreateFromTask(token => OnCancel(), null, _schedulerProvider.MainThread);
            Cancel.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        private async Task OnChooseAccount(string accountNumber)
        {
            var account = Accounts.FirstOrDefault(a => a.AccountNo == accountNumber);

            // Only an account found in the list that is Active opens reading entry, as on the
            // dashboard's account menu; one being moved gets the explanation. An unknown account
            // number falls to the explanation branch, so the account is never dereferenced when
            // it is null.
            if (Accounts.FirstOrDefault(a => a.AccountNo == accountNumber) != null && account.Status == Customer.Info.Nswag.Client.V4.AccountStatus.Active)
            {
                // The selector popup is closed before the modal is pushed.
                await this._stateAwarePopups.PopAsync();
                // The page model comes from the service locator and is given the account number
                // before it is shown.
                var popup = _serviceLocator.GetInstance<SubmitMeterReadingPageModel>();
                popup.AccountNo = accountNumber;
                await _navigationService.PushModal(popup, null, true);
            }
            else
            {
                await this._stateAwarePopups.PopAsync();
                // Shown for an inactive or unknown account after the popup has already closed.
                var result = await _dialogs.ConfirmAsync(
                    "\nWe're currently doing some work on your account." +
                    "\n\nIf you're moving home, we'll email you to ask for your readings." +
                    "\n\nIf you're changing supplier, your new supplier will give us your final reading." +
                    "\n\nFor anything else, please use our online form.", 
                    "You can't submit your meter reading at this time", "Go Online", "OK");

                // Only a true result from the dialog opens the online form, in the external
                // browser; otherwise nothing more happens.
                if (result)
                {
                    var ub = new UriBuilder("https://supplier.example/forms/meter-reading-form/name");

                    await _browser.OpenAsync(ub.Uri, global::Xamarin.Essentials.BrowserLaunchMode.External);
                }
            }

        }

        private async Task OnCancel()
        {
            await this._stateAwarePopups.PopAsync();
        }

        /// <summary>
        /// Any failure while loading is reported and swallowed, so Accounts keeps its previous
        /// value.
        /// </summary>
        public async Task OnViewAppearing()
        {
            try
            {
                await LoadDataAsync();
            }
            catch (Exception ex)
            {
                _errorReporter.TrackError(ex);
            }
        }

        /// <summary>
        /// Nothing is released when the view disappears.
        /// </summary>
        public Task OnViewDisappearing()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs synchronously and returns a completed task; a null SelectedSite throws here, and
        /// OnViewAppearing reports it.
        /// </summary>
        public Task LoadDataAsync()
        {
            Accounts = _accountsService.SelectedSite.Accounts;
            return Task.CompletedTask;
        }
    }
}
