/*
 * Switches the device torch on and off in response to the reactive TorchIsOn property, and exposes
 * TorchAccessibilityText and TorchPermissionDenied for binding. The constructor subscribes to
 * TorchIsOn on the main-thread scheduler and passes each value to TorchAsync. TorchAsync gets
 * camera permission through RequestCameraPermission on Android only, then calls the flashlight. If
 * permission is permanently refused, it offers to open the app settings. Any exception is sent to
 * the error reporter and is not rethrown, so the async subscription lambda never faults.
 */
using CommonServiceLocator;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Readings;
using RenraZo.Mobile.TalveTro.Services.AppSettings;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.FeatureToggles;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace RenraZo.Mobile.TalveTro.Services.MeterReading
{
    public class MeterReadingService : ReactiveObject, IMeterReadingService
    {
        private readonly IAppConfiguration _appConfiguration;
        private readonly IFeatureToggles _featureToggles;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly IStateAwarePopups _stateAwarePopups;
        private readonly IAppSettingsHelper _appSettingsHelper;
        private readonly IServiceLocator _serviceLocator;
        private readonly IStateAwareDialogs _dialogs;
        private readonly IView _navigationService;
        private readonly IErrorReporter _errorReporter;
        private readonly IFlashlight _flashlight;
        private readonly IDeviceInfo _deviceInfo;
        private readonly ISchedulerProvider _schedulerProvider;
        private const string DialOption = "Dial";
        private const string AnalogueDigitalOption = "Analogue/Digital";
        /// <summary>
        /// Set on the first successful turn-on request and never cleared. It keeps the analytics
        /// event to one per instance and lets TorchAsync ignore "off" values that arrive before the
        /// torch was ever used.
        /// </summary>
        private bool isTorchUsed;

        public SmrRegisterViewModel SelectedRegisterViewModel { get; set; }

        [Reactive]
        public string TorchAccessibilityText { get; set; }

        [Reactive]
        public bool TorchIsOn { get; set; }

        [Reactive]
        public bool TorchPermissionDenied { get; set; }

        public MeterReadingService(IAppConfiguration appConfiguration,
            IFeatureToggles featureToggles,
            IAnalyticsTracker analyticsTracker,
            IStateAwarePopups stateAwarePopups,
            IAppSettingsHelper appSettingsHelper,
            IStateAwareDialogs dialogs,
            IView navigationService,
            IErrorReporter errorReporter,
            IFlashlight flashlight,
            ISchedulerProvider schedulerProvider,
            IDeviceInfo deviceInfo,
            IServiceLocator serviceLocator = null)
        {
            _appConfiguration = appConfiguration;
            _featureToggles = featureToggles;
            _analyticsTracker = analyticsTracker;
            _stateAwarePopups = stateAwarePopups;
            _appSettingsHelper = appSettingsHelper;
            _dialogs = dialogs;
            _navigationService = navigationService;
            _errorReporter = errorReporter;
            _flashlight = flashlight;
            _deviceInfo = deviceInfo;
            _schedulerProvider = schedulerProvider;
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;
            TorchAccessibilityText = "Torch";

            // WhenAnyValue emits the current value at subscription, so TorchAsync runs once at
            // construction with false; the early return in TorchAsync makes that call a no-op.
            this.WhenAnyValue(x => x.TorchIsOn)
                .ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(async x => await TorchAsync(x));
        }

        private async Task TorchAsync(bool torchIsOn)
        {
            try
            {
                // Without this guard, the initial false emission would trigger a camera permission
                // request on Android before the user has touched the torch.
                if (!isTorchUsed && torchIsOn == false)
                {
                    return;
                }

                // Non-Android platforms skip the permission check and are treated as granted.
                var torchPermission = PermissionStatus.Granted;
                if (_deviceInfo.Platform == DevicePlatform.Android)
                {
                    torchPermission = await RequestCameraPermission();
                    // Both Denied and Disabled set this flag, so the UI can react to either. Only
                    // Disabled also shows the dialog below.
                    TorchPermissionDenied = torchPermission != PermissionStatus.Granted;
                }

                if (torchPermission == PermissionStatus.Granted)
                {
                    if (torchIsOn)
                    {
                        if (!isTorchUsed)
                        {
                            _analyticsTracker.TrackEvent("Reading_TorchUsed");
                            isTorchUsed = true;
                        }

                        await _flashlight.TurnOnAsync();
                        TorchAccessibilityText = "Torch On";
                    }
                    else
                    {
                        await _flashlight.TurnOffAsync();
                        TorchAccessibilityText = "Torch Off";
                    }
                }
                else if (torchPermission == PermissionStatus.Disabled)
                {
                    // Disabled means the system will no longer prompt, so the settings screen is
                    // the only place to grant access. Denied falls through with no dialog.
                    var openSettings = await _dialogs.BaseConfirmAsync("Permission to use the camera is required to use the torch light feature", "Permission required", "Open Settings");
                    if (openSettings)
                    {
                        _appSettingsHelper.OpenAppSettings();
                    }
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                _errorReporter.TrackError(fnsEx);
            }
            catch (global::Xamarin.Essentials.PermissionException pEx)
            {
                _errorReporter.TrackError(pEx);
            }
            catch (Exception ex)
            {
                _errorReporter.TrackError(ex);
            }
        }

        /// <summary>
        /// Returns Granted if permission is already held or the request succeeds. Otherwise the
        /// rationale query picks the failure kind: for example, check Denied, request Denied,
        /// rationale true gives Denied, while rationale false gives Disabled.
        /// </summary>
        private async Task<PermissionStatus> RequestCameraPermission()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
            if (status == PermissionStatus.Granted)
            {
                return PermissionStatus.Granted;
            }

            var request = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
            if (request == PermissionStatus.Granted)
            {
                return PermissionStatus.Granted;
            }

            // On Android the rationale flag is false after the user refused with "don't ask
            // again", which is mapped to Disabled.
            var requestRationale = await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera);
            return requestRationale ? PermissionStatus.Denied : PermissionStatus.Disabled;
        }
    }
}
