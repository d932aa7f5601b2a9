/*
 * Drives a modal page where the user types a reading for each register of the selected account's
 * meter and submits them. The constructor copies busy, success, error and display state from the
 * registers and meter reading services into local properties on the main thread. It also keeps the
 * torch flag in sync both ways, wires the commands, resets state and may start a register cache
 * refresh. Setting AccountNo filters the registers and picks the icon and title. Submitting sends
 * one reading per register. On rejection it flags the registers that failed validation, and
 * SubmissionAttempts carries the server's attempt count into the next try.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Acr.UserDialogs;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Extensions;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Mobile.TalveTro.Services.Commands;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Mobile.TalveTro.Services.FeatureToggles;
using RenraZo.Mobile.TalveTro.Services.MeterReading;
using RenraZo.Mobile.TalveTro.Services.ServiceStatus;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using RenraZo.Xamarin.Infrastructure.Utils;
using ReactiveViewModel = RenraZo.Xamarin.Infrastructure.Reactive.ReactiveViewModel;

namespace RenraZo.Mobile.TalveTro.Pages.Readings
{
    public class SubmitMeterReadingPageModel : ReactiveViewModel, INavigationAware, IViewModel, IInterrupted
    {
        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IView _navigationService;
        private readonly IAccountsService _accountsService;
        private readonly IMeterRegistersCache _meterRegistersCache;
        private readonly IStateAwareDialogs _dialogs;
        private readonly IApiErrorHandler _apiErrorHandler;
        private readonly ISubmitMeterReadingCommand _submitMeterReadingCommand;
        private readonly IConnectivity _connectivity;
        private readonly SubmitSuccessViewModel _submitSuccessViewModel;
        private readonly IFeatureToggles _featureToggles;
        private readonly IStateAwarePopups _stateAwarePopups;
        private readonly IMeterReadingService _meterReadingService;
        private readonly IRegistersService _registersService;
        private readonly IServiceStatusController _serviceStatusController;
        private string _accountNo;
        /// <summary>
        /// Index of the register shown in the carousel; it starts at 0 and the setter hands the old
        /// index to OnPositionChanged.
        /// </summary>
        private int _position;

        public SubmitMeterReadingPageModel(
            IErrorReporter errorReporter,
            IAnalyticsTracker analyticsTracker,
            ISchedulerProvider schedulerProvider,
            IView navigationService,
            IMeterReadingService meterReadingService,
            IAccountsService accountsService,
            IMeterRegistersCache meterRegistersCache,
            IStateAwareDialogs dialogs,
            IApiErrorHandler apiErrorHandler,
            ISubmitMeterReadingCommand submitMeterReadingCommand,
            IConnectivity connectivity,
            SubmitSuccessViewModel submitSuccessViewModel,
            IFeatureToggles featureToggles,
            IStateAwarePopups stateAwarePopups,
            IRegistersService registersService,
            IServiceStatusController serviceStatusController)
        {
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _navigationService = navigationService;
            _accountsService = accountsService;
            _meterRegistersCache = meterRegistersCache;
            _dialogs = dialogs;
            _apiErrorHandler = apiErrorHandler;
            _submitMeterReadingCommand = submitMeterReadingCommand;
            _connectivity = connectivity;
            _submitSuccessViewModel = submitSuccessViewModel;
            _featureToggles = featureToggles;
            _stateAwarePopups = stateAwarePopups;
            _meterReadingService = meterReadingService;
            _registersService = registersService;
            _serviceStatusController = serviceStatusController;

            // Commands run on the main-thread scheduler. Subscribing to ThrownExceptions sends
            // failures to the error reporter instead of ReactiveUI's default handler, which would
            // rethrow them.
            NeedHelp = ReactiveCommand.CreateFromTask(NeedHelpAsync, null, _schedulerProvider.MainThread);
            NeedHelp.ThrownExceptions.Subscribe(errorReporter.TrackError);

            Cancel = ReactiveCommand.CreateFromTask(OnCancelSubmitReading, null, _schedulerProvider.MainThread);
            Cancel.ThrownExceptions.Subscribe(errorReporter.TrackError);

            MeterMetadataTryAgain = ReactiveCommand.Create<Unit>(_ => OnMeterMetadataTryAgain(), null,
                _schedulerProvider.MainThread);
            MeterMetadataTryAgain.ThrownExceptions.Subscribe(errorReporter.TrackError);

            // Each service flag is copied to a local read-only property on the main thread; the
            // bool mirrors start as false until the service emits.
            this.WhenAnyValue(x => x._registersService.MeterRegistersIsBusy)
                .ObserveOn(schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.MeterRegistersIsBusy, false, schedulerProvider.MainThread);

            this.WhenAnyValue(x => x._registersService.MeterRegistersIsSuccess)
                .ObserveOn(schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.MeterRegistersIsSuccess, false, _schedulerProvider.MainThread);

            this.WhenAnyValue(x => x._registersService.MeterRegistersIsInError)
                .ObserveOn(schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.MeterRegistersIsInError, false, schedulerProvider.MainThread);

            this.WhenAnyValue(x => x._registersService.HidePageIndicator)
                .ObserveOn(schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.HidePageIndicator, false, _schedulerProvider.MainThread);

            this.WhenAnyValue(x => x._registersService.MeterSerialDisplayText)
                .ObserveOn(schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.MeterSerialDisplayText, false, schedulerProvider.MainThread);

            this.WhenAnyValue(x => x._meterReadingService.TorchAccessibilityText)
                .ObserveOn(schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.TorchAccessibilityText, false, schedulerProvider.MainThread);

            // The equality check stops a write-back loop, because the service's torch state and
            // this property feed each other.
            this.WhenAnyValue(x => x.TorchIsOn)
                .ObserveOn(schedulerProvider.MainThread)
                .Subscribe(x =>
                {
                    if (x != _meterReadingService.TorchIsOn) _meterReadingService.TorchIsOn = x;
                });

            // A denied torch permission turns the page's torch off, and the subscription above
            // then pushes false to the service. The flag is cleared so a later denial raises it
            // again.
            this.WhenAnyValue(x => x._meterReadingService.TorchPermissionDenied)
                .ObserveOn(schedulerProvider.MainThread)
                .Subscribe(x =>
                {
                    if (x)
                    {
                        TorchIsOn = !x;
                        _meterReadingService.TorchPermissionDenied = false;
                    }
                });

            // Submit is enabled only while the registers service reports a non-empty reading.
            this.WhenAnyValue(x => x._registersService.ReadingIsNotEmpty)
                .ObserveOn(schedulerProvider.MainThread)
                .Subscribe(x => { SubmitMeterReadingCanExecute = x; });

            // Whenever the registers service reports IsDirtyUpdated as true, the attempt counter
            // sent with the next submission is reset to 0.
            this.WhenAnyValue(x => x._registersService.IsDirtyUpdated)
                .ObserveOn(schedulerProvider.MainThread)
                .Subscribe(x =>
                {
                    if (x) SubmissionAttempts = 0;
                });

            // Empty account numbers are skipped, including the one SetDefaults assigns, so the
            // icon and title lookup runs only for a real account.
            this.WhenAnyValue(x => x.AccountNo)
                .ObserveOn(schedulerProvider.MainThread)
                .Subscribe(x =>
                {
                    if (string.IsNullOrEmpty(x)) return;
                    OnAccountNoAvailable();
                });

            SubmitMeterReading = ReactiveCommand.CreateFromTask(SubmitMeterReadingAsync, null, _schedulerProvider.MainThread);
            // SubmitMeterReadingIsBusy is true for as long as a submission is running.
            SubmitMeterReading.IsExecuting.ToPropertyEx(this, x => x.SubmitMeterReadingIsBusy);
            SubmitMeterReading.ThrownExceptions.Subscribe(errorReporter.TrackError);

            // ReloadData runs after SetDefaults, so its check sees the register state left by
            // SetDefaultValues.
            SetDefaults();
            ReloadData();
        }

        private void OnAccountNoAvailable()
        {
            // The account must occur exactly once in the selected site. No match throws
            // ArgumentOutOfRangeException, and more than one match makes SingleOrDefault throw.
            var siteAccount = _accountsService.SelectedSite.Accounts.SingleOrDefault(a => a.AccountNo == AccountNo) ??
                              throw new ArgumentOutOfRangeException();
            // Only gas and electricity are supported; any other service type throws.
            switch (siteAccount.Service)
            {
                case ServiceType.Gas:
                    Icon = "gas_icon";
                    break;
                case ServiceType.Electricity:
                    Icon = "electricity_icon";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The title uses the lower-cased display name of the service type.
            var serviceName = siteAccount.Service.GetDisplayName().ToLower();

            Title =
                $"Enter your {serviceName} meter reading:";
        }

        /// <summary>
        /// Called before the new index is stored, so the register scrolling out of view gets its
        /// OnDisappearing callback. It is skipped for index -1 or when there are no registers.
        /// </summary>
        private void OnPositionChanged(int oldPosition)
        {
            if (oldPosition == -1 || _registersService.Registers == null || _registersService.Registers.Count == 0)
                return;
            _registersService.Registers[oldPosition]?.OnDisappearing?.Invoke();
        }

        public string Id => ViewModelLocator.SubmitMeterReadingPageKey;

        /// <summary>
        /// Each appearance is tracked. The service status controller then checks whether meter
        /// submissions are available and is given this page to interrupt.
        /// </summary>
        public async Task OnViewAppearing()
        {
            _analyticsTracker.TrackEvent("Reading_ViewPage");
            await _serviceStatusController.PerformMeterSubmissionCheck(this);
        }

        /// <summary>
        /// Meter submissions are back: the guidance closes and this page opens again.
        /// </summary>
        public async Task<Unit> OnServiceAvailable()
        {
            await _navigationService.PopPage();
            await _navigationService.PushModal(this);
            return Unit.Default;
        }

        /// <summary>
        /// Setting AccountNo here also runs FilterByAccountNo with an empty string, through the
        /// setter.
        /// </summary>
        private void SetDefaults()
        {
            AccountNo = string.Empty;
            Icon = string.Empty;
            Title = " ";
            _meterReadingService.SelectedRegisterViewModel = null;
            _registersService.SetDefaultValues();
        }

        public string AccountNo
        {
            get => _accountNo;
            set
            {
                // Setting the account number always refilters the registers, even when the value
                // is unchanged, because the filter call sits outside RaiseAndSetIfChanged. The
                // filter hands out a new register list, which the page's carousel then shows.
                this.RaiseAndSetIfChanged(ref _accountNo, value);
                _registersService.FilterByAccountNo(_accountNo);
                this.RaisePropertyChanged(nameof(Registers));
            }
        }

        [Reactive] public string Icon { get; set; }
        [Reactive] public string Title { get; set; }
        [Reactive] public int SubmissionAttempts { get; set; }

        /// <summary>
        /// OnPositionChanged runs on every assignment, even when the new index equals the current
        /// one.
        /// </summary>
        public int Position
        {
            get => _position;
            set
            {
                OnPositionChanged(_position);
                this.RaiseAndSetIfChanged(ref _position, value);
            }
        }

        [Reactive] public bool SubmitMeterReadingCanExecute { get; set; }
        [Reactive] public bool TorchIsOn { get; set; }
        public ReactiveCommand<Unit, Unit> SubmitMeterReading { get; }
        public ReactiveCommand<Unit, Unit> Cancel { get; }
        public ReactiveCommand<Unit, Unit> MeterMetadataTryAgain { get; }
        public ReactiveCommand<Unit, Unit> NeedHelp { get; }
        /// <summary>
        /// This passes through the service's own collection. The AccountNo setter raises a change
        /// for it, so bindings fetch the newly filtered list.
        /// </summary>
        public ReadOnlyObservableCollection<SmrRegisterViewModel> Registers => _registersService.Registers;

        [ObservableAsProperty] public bool SubmitMeterReadingIsBusy { get; }
        [ObservableAsProperty] public bool MeterRegistersIsBusy { get; }
        [ObservableAsProperty] public bool MeterRegistersIsSuccess { get; }

        [ObservableAsProperty] public bool MeterRegistersIsInError { get; }

        [ObservableAsProperty] public bool HidePageIndicator { get; }
        [ObservableAsProperty] public string MeterSerialDisplayText { get; }
        [ObservableAsProperty] public string TorchAccessibilityText { get; }

        /// <summary>
        /// The checks run in order: the feature toggle (enabled by default when unset), then
        /// internet access, and only then does it build and send the submission.
        /// </summary>
        private async Task SubmitMeterReadingAsync()
        {
            _analyticsTracker.TrackEvent("Reading_SubmitClicked");

            if (!_featureToggles.IsEnabled("SubmitMeterReading", true))
            {
                await FeatureHelper.ShowFortcomingFeature(_dialogs);
                return;
            }

            if (_connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await _dialogs.ShowInternetRequired();
                return;
            }

            // Readings are copied per register, and each register's validation flag is cleared so
            // errors from a previous attempt disappear.
            var registerReadings = new List<RegisterReading>();
            foreach (var register in _registersService.Registers)
            {
                registerReadings.Add(new RegisterReading {Reading = register.Reading, Description = register.Description});
                register.HasValidationError = false;
            }

            try
            {
                // The inner finally hides the loading dialog on every path, including exceptions.
                // The success path also hides it early so it is gone before navigation.
                try
                {
                    DialogPresenter?.ShowLoadingDialog("Submitting...");
                    var submissionResponse = await _submitMeterReadingCommand.SubmitMeterReadingsAsync(new MeterReadingSubmission
                    {
                        MeterNumber = _registersService.MeterSerialNo,
                        AccountNo = AccountNo,
                        SiteId = _accountsService.SelectedSite.SiteId,
                        ReadingSubmissionDate = DateTimeOffset.UtcNow,
                        Estimated = false,
                        MeterReadings = registerReadings,
                        SubmissionAttempts = SubmissionAttempts
                    });

                    // A null response skips this block; after the finally, the method ends without
                    // navigating or alerting.
                    if (submissionResponse != null)
                    {
                        DialogPresenter?.HideLoading();
                        _submitSuccessViewModel.Message = submissionResponse.Message;
                        _analyticsTracker.TrackEvent("Reading_SubmitSuccessful");
                        // The reading is already accepted at this point, so a navigation failure
                        // is only tracked and no error alert is shown.
                        try
                        {
                            await _navigationService.PopModal();
                            await _stateAwarePopups.PushAsync("SubmitMeterReadingSuccessPage", true);
                        }
                        catch
                        {
                            _analyticsTracker.TrackEvent("Reading_Submit_SuccessNotShown");
                        }

                        return;
                    }
                }
                finally
                {
                    DialogPresenter?.HideLoading();
                }
            }
            catch (CustomerInfoException<MeterReadingResponse> ex)
            {
                try
                {
                    _analyticsTracker.TrackEvent("Reading_SubmitUnSuccessful");
                    var submissionResult = ex.Result;
                    var meterReadingRegister = submissionResult.MeterReadingResult
                                               ?? throw new Exception("MeterReadingResult was not found");
                    // The server's attempt count is kept and sent back with the next submission.
                    SubmissionAttempts = submissionResult.SubmissionAttempts;

                    // PreviousReading records the value each register had when it was rejected.
                    _registersService.Registers.ForEach(x => x.PreviousReading = x.Reading);
                    // A null error list is treated as empty, so the meter-level checks below
                    // decide the outcome.
                    var registerValidationErrors = (meterReadingRegister.RegisterValidationErrors
                                                    ?? Enumerable.Empty<RegisterValidationFailure>()).ToList();
                    if (registerValidationErrors.Any())
                    {
                        var registersWithErrors = _registersService.Registers
                            .Where(r => registerValidationErrors.Select(x => x.Description).Contains(r.Description))
                            .ToList();

                        registersWithErrors.ForEach(x => { x.HasValidationError = true; });

                        // The carousel moves to the first flagged register in the order of the
                        // registers collection. For example, with registers Day and Night and an
                        // error only for Night, only Night is flagged and Position becomes 1.
                        var firstRegisterWithError = registersWithErrors.FirstOrDefault();
                        if (firstRegisterWithError != null)
                            Position = _registersService.Registers.IndexOf(firstRegisterWithError);
                    }
                    else if (meterReadingRegister.ValidationError ||
                             HasErrorContext(meterReadingRegister.ErrorContext))
                    {
                        _registersService.Registers.ForEach(x => x.HasValidationError = true);
                    }
                    else
                    {
                        await ShowSomethingWentWrong();
                    }
                }
                catch
                {
                    await ShowSomethingWentWrong();
                }
            }
            catch (Exception exception)
            {
                if (_apiErrorHandler.HandleException(exception))
                {
                    await _navigationService.PopModal();
                }
                else
                {
                    await ShowSomethingWentWrong();
                }

                _errorReporter.TrackError(exception);
            }
        }

        /// <summary>
        /// Null or empty text, or the literal "None", means no error context; any other text counts
        /// as one.
        /// </summary>
        internal static bool HasErrorContext(string errorContext)
        {
            return !string.IsNullOrEmpty(errorContext) && errorContext != "None";
        }

        /// <summary>
        /// Generic failure alert, shared by every submission path that cannot point to a specific
        /// register.
        /// </summary>
        private async Task ShowSomethingWentWrong()
        {
            var alertConfig = new AlertConfig
            {
                OkText = "Ok",
                Message = "There was a problem submitting your reading. Please try again.",
                Title = "We couldn\'t submit your meter reading",
                AndroidStyleId = AppConstants.AlertAndroidStyleId
            };
            await _dialogs.AlertAsync(alertConfig);
        }

        /// <summary>
        /// Help is not implemented yet, so it shows the forthcoming-feature dialog.
        /// </summary>
        private async Task NeedHelpAsync()
        {
            await FeatureHelper.ShowFortcomingFeature(_dialogs);
        }

        private async Task OnCancelSubmitReading()
        {
            _analyticsTracker.TrackEvent("Reading_Cancel");
            await _navigationService.PopModal();
        }

        /// <summary>
        /// A refresh starts when the cache is in error, or when no registers are loaded and the
        /// cache is not already busy. For example, with 0 registers, not busy and not in error, it
        /// refreshes; with 0 registers and busy, it does nothing; with the cache in error, it
        /// refreshes whatever else is true.
        /// </summary>
        private void ReloadData()
        {
            var isRegistersLoaded = _registersService.Registers?.Count > 0 ||
                                    _meterRegistersCache.IsBusy; // Preventing to hit on error of OnRefresh
            if (_meterRegistersCache.IsInError || !isRegistersLoaded)
                Observable.Return(Unit.Default).InvokeCommand(_meterRegistersCache.Refresh);
        }

        /// <summary>
        /// The retry path for a failed register metadata load: it records the retry and runs the
        /// same reload check as construction.
        /// </summary>
        private Unit OnMeterMetadataTryAgain()
        {
            _analyticsTracker.TrackEvent("Reading_MetadataTryAgain");
            ReloadData();

            return Unit.Default;
        }

        /// <summary>
        /// Nothing is needed when the page goes away.
        /// </summary>
        public async Task OnViewDisappearing()
        {
        }
    }
}
