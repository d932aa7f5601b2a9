/*
 * Backs the confirmation popup shown after a meter reading is submitted. Each time the view
 * appears, it works out whether more than one legacy account is active and notifies the cache
 * controller that a reading was submitted. Both commands close the popup. The second one also
 * tracks an analytics event and then opens the account selector popup. Failures in either command
 * go to the error reporter.
 */
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using System;
using System.Threading.Tasks;
using RenraZo.Mobile.TalveTro.Services.Caches;
using Syncfusion.SfChart.XForms;
using static RenraZo.Xamarin.Infrastructure.Reactive.SchedulerProvider;
using Xamarin.Essentials;
using ReactiveUI;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    public class SubmitSuccessViewModel : ReactiveObject, INavigationAware
    {
        private readonly IErrorReporter _errorReporter;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IView _navigationService;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IAccountsService _accountsService;
        private readonly IStateAwarePopups _stateAwarePopups;
        private readonly ICacheController _cacheController;
        private bool _isDualFuel = false;
        private RateTheAppViewModel _rateTheAppViewModel;

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Cancel { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SubmitAnotherMeterReading { get; }

        public bool IsDualFuel
        {
            get => _isDualFuel;
            set => this.RaiseAndSetIfChanged(ref _isDualFuel, value);
        }

        public RateTheAppViewModel RateTheAppViewModel
        {
            get => _rateTheAppViewModel;
            set => this.RaiseAndSetIfChanged(ref _rateTheAppViewModel, value);
        }

        public SubmitSuccessViewModel(
            IErrorReporter errorReporter,
            IAnalyticsTracker analyticsTracker,
            ISchedulerProvider schedulerProvider,
            IView navigationService,
            IAccountsService accountsService,
            IStateAwarePopups stateAwarePopups,
            ICacheController cacheController,
            RateTheAppViewModel rateTheAppViewModel
            )
        {
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _navigationService = navigationService;
            _accountsService = accountsService;
            _stateAwarePopups = stateAwarePopups;
            _cacheController = cacheController;
            RateTheAppViewModel = rateTheAppViewModel;
            
            // Both commands deliver results on the main thread and send exceptions to the error
            // reporter rather than leaving them unobserved.
            Cancel = ReactiveCommand.CreateFromTask(this.OnCancel, outputScheduler: _schedulerProvider.MainThread);
            Cancel.ThrownExceptions.Subscribe(errorReporter.TrackError);

            SubmitAnotherMeterReading = ReactiveCommand.CreateFromTask(this.OnSubmitAnotherMeterReading, outputScheduler: _schedulerProvider.MainThread);
            SubmitAnotherMeterReading.ThrownExceptions.Subscribe(errorReporter.TrackError);
        }

        /// <summary>
        /// The Fody Reactive attribute makes this auto-property raise change notifications like the
        /// hand-written properties above.
        /// </summary>
        [Reactive]
        public string Message { get; set; }

        public Task OnViewAppearing()
        {
            // True only for two or more active legacy accounts, so zero or one gives false. It is
            // recomputed on every appearance, so it follows account changes between showings.
            IsDualFuel = _accountsService.ActiveLegacyAccounts.Length > 1;
            // Runs on every appearance, so showing the popup again repeats this notification.
            _cacheController.OnSubmitMeterReading();
            return Task.CompletedTask;
        }

        public Task OnViewDisappearing()
        {
            return Task.CompletedTask;
        }
        private async Task OnCancel()
        {
            // Closes the topmost popup without the analytics event that the other command records.
            await _stateAwarePopups.PopAsync();
        }

        private async Task OnSubmitAnotherMeterReading()
        {
            _analyticsTracker.TrackEvent("SubmitReadingSuccess_SubmitAnotherReadingClicked");
            // The success popup is popped before the selector is pushed, so the selector replaces
            // it rather than opening on top of it.
            await _stateAwarePopups.PopAsync(); //closes success popup
            await _stateAwarePopups.PushAsync("AccountSelectorPopUp", true);
        }
    }
}
