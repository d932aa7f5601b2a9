/*
 * View model for the notification settings page, which keeps three on/off switches (meter reading,
 * bills, smart) in step with flags stored in app configuration. Each switch property is watched,
 * throttled by 200 ms on the main-thread scheduler and passed to a command, which ends in a
 * ToggleX method. That method compares the value with the stored flag. It then either saves the
 * flag and registers a push tag (or starts smart notifications), or, when notification permission
 * is missing, shows a denial popup and flips the switch back. SetToggleValues loads the switches
 * from configuration, and OnViewAppearing forces them off when permission is absent.
 */
using ReactiveUI.Fody.Helpers;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Mobile.TalveTro.Services.PushNotifications;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Pages.More
{
    public partial class NotificationsPageModel : ReactiveViewModel, IViewModel, INavigationAware
    {
        private readonly IAppConfiguration _appConfiguration;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IErrorReporter _errorReporter;
        private readonly INotificationHubService _notificationHubService;
        private readonly ISmartNotificationService _smartNotificationService;
        private readonly IStateAwarePopups _stateAwarePopups;
        private readonly IAccountsService _accountsService;
        private readonly IAnalyticsTracker _analyticsTracker;

        public string Id { get; } = "NotificationsPage";

        /// <summary>
        /// Set by SetToggleValues from the smart-initialised flag and the account's energy usage
        /// type.
        /// </summary>
        [Reactive] public bool SmartToggleVisibility { get; set; }

        [Reactive] public bool MeterReadingToggleVisibility { get; set; }

        /// <summary>
        /// Writing any of these three switch properties, from the view or from code in this class,
        /// goes through the throttled pipeline below and can change the stored setting.
        /// </summary>
        [Reactive] public bool MeterReadingToggle { get; set; }

        [Reactive] public bool BillsToggle { get; set; }

        [Reactive] public bool SmartToggle { get; set; }

        /// <summary>
        /// Invoked from the MeterReadingToggle pipeline built in the constructor, with the latest
        /// switch value as its argument.
        /// </summary>
        public ReactiveCommand<bool, Unit> UpdateMeterReadingToggle { get; set; }

        public ReactiveCommand<bool, Unit> UpdateBillReadingToggle { get; set; }

        public ReactiveCommand<bool, Unit> UpdateSmartReadingToggle { get; set; }

        public ReactiveCommand<bool, Unit> UpdatePermissionToggle { get; set; }

        public NotificationsPageModel(IAppConfiguration appConfiguration,
            IErrorReporter errorReporter,
            ISchedulerProvider schedulerProvider,
            INotificationHubService notificationHubService,
            ISmartNotificationService smartNotificationService,
            IStateAwarePopups stateAwarePopups,
            IAccountsService accountsService,
            IAnalyticsTracker analyticsTracker)
        {
            _appConfiguration = appConfiguration;
            _schedulerProvider = schedulerProvider;
            _errorReporter = errorReporter;
            _notificationHubService = notificationHubService;
            _smartNotificationService = smartNotificationService;
            _stateAwarePopups = stateAwarePopups;
            _accountsService = accountsService;
            _analyticsTracker = analyticsTracker;

            // InvokeCommand below reads the command properties at the moment each pipeline is
            // built, so the commands have to be in place before these lines.
            SetCommands();
            // Throttle passes on only the last value after 0.2 s of quiet, so on, off and on again
            // within 200 ms gives a single call with true. WhenAnyValue also emits the current
            // value when it subscribes.
            this.WhenAnyValue(x => x.MeterReadingToggle)
                .Throttle(TimeSpan.FromSeconds(0.2), schedulerProvider.MainThread)
                .InvokeCommand(UpdateMeterReadingToggle);

            this.WhenAnyValue(x => x.BillsToggle)
                .Throttle(TimeSpan.FromSeconds(0.2), schedulerProvider.MainThread)
                .InvokeCommand(UpdateBillReadingToggle);

            this.WhenAnyValue(x => x.SmartToggle)
                .Throttle(TimeSpan.FromSeconds(0.2), schedulerProvider.MainThread)
                .InvokeCommand(UpdateSmartReadingToggle);
        }

        /// <summary>
        /// Refreshes the permission state first, so later toggle calls see the current
        /// HasNotificationPermission.
        /// </summary>
        public void SetToggleValues()
        {
            _notificationHubService.CheckNotificationPermissions();

            // Example: with SmartOnly usage, the meter switch is hidden, and the smart switch is
            // shown only if smart notifications were initialised; with LegacyOnly, the smart
            // switch is always hidden.
            SmartToggleVisibility = _appConfiguration.SmartNotificationInitialised &&
                                    _accountsService.EnergyUsage != EnergyUsageTypes.LegacyOnly;

            MeterReadingToggleVisibility = _accountsService.EnergyUsage != EnergyUsageTypes.SmartOnly;

            // Loading the stored values here goes through the pipelines as well, but the ToggleX
            // early return makes them no-ops because each value already matches its flag.
            SmartToggle = _appConfiguration.SmartNotificationEnabled;
            MeterReadingToggle = _appConfiguration.MeterNotificationEnabled;
            BillsToggle = _appConfiguration.BillNotificationEnabled;

        }

        public Task OnViewAppearing()
        {
            _analyticsTracker.TrackEvent("Notifications_ViewPage");
            _notificationHubService.CheckNotificationPermissions();

            // Setting a switch to false here also flows through the throttle into ToggleX(false),
            // so a stored flag that was true is cleared and its tag unregistered or smart
            // notifications cancelled.
            if (!_notificationHubService.HasNotificationPermission)
            {
                MeterReadingToggle = false;
                BillsToggle = false;
                SmartToggle = false;

            }
                        

            return Task.CompletedTask;
        }

        public Task OnViewDisappearing()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Precondition: the caller passes the wanted state; stored configuration, not the switch
        /// property, is the source of truth for the comparison.
        /// </summary>
        private void ToggleMeter(bool toggle)
        {
            // Stops repeat work when the value equals the stored flag, including the echo caused
            // by resetting the switch below.
            if (_appConfiguration.MeterNotificationEnabled == toggle)
                return;

            if (toggle)
            {
                if (_notificationHubService.HasNotificationPermission)
                {
                    _analyticsTracker.TrackEvent("MeterReadNotification_ToggleOn");
                    _appConfiguration.MeterNotificationEnabled = true;
                    _notificationHubService.RegisterPushNotificationsTag("Submit");
                }
                else
                {
                    // The flag is not saved on denial. Resetting the switch re-enters after 0.2 s
                    // with false, and the early return ends it because the stored flag is still
                    // false.
                    _stateAwarePopups.PushAsync("SmartNotificationDeniedPopup", true);
                    MeterReadingToggle = false;
                }
            }
            else
            {
                _analyticsTracker.TrackEvent("MeterReadNotification_ToggleOff");
                _appConfiguration.MeterNotificationEnabled = false;
                _notificationHubService.UnregisterPushNotificationsTag("Submit");
            }
        }

        /// <summary>
        /// Same flow as ToggleMeter, using the bill flag and the "Bill" push tag.
        /// </summary>
        private void ToggleBill(bool toggle)
        {
            if (_appConfiguration.BillNotificationEnabled == toggle)
                return;

            if (toggle)
            {
                if (_notificationHubService.HasNotificationPermission)
                {
                    _analyticsTracker.TrackEvent("BillNotification_ToggleOn");
                    _appConfiguration.BillNotificationEnabled = true;
                    _notificationHubService.RegisterPushNotificationsTag("Bill");
                }
                else
                {
                    _stateAwarePopups.PushAsync("SmartNotificationDeniedPopup", true);
                    BillsToggle = false;
                }
            }
            else
            {
                _analyticsTracker.TrackEvent("BillNotification_ToggleOff");
                _appConfiguration.BillNotificationEnabled = false;
                _notificationHubService.UnregisterPushNotificationsTag("Bill");
            }
        }

        /// <summary>
        /// Same permission check, but smart notifications are started or cancelled through the
        /// smart notification service instead of a push tag.
        /// </summary>
        private void ToggleSmart(bool toggle)
        {
            if (_appConfiguration.SmartNotificationEnabled == toggle)
                return;

            if (toggle)
            {
                if (_notificationHubService.HasNotificationPermission)
                {
                    _analyticsTracker.TrackEvent("SmartNotification_ToggleOn");
                    _appConfiguration.SmartNotificationEnabled = true;
                    _smartNotificationService.InitialiseSmartNotifications(); 
                }
                else
                {
                    _stateAwarePopups.PushAsync("SmartNotificationDeniedPopup", true);
                    SmartToggle = false;
                }
                    
            }
            else
            {
                _analyticsTracker.TrackEvent("SmartNotification_ToggleOff");
                _appConfiguration.SmartNotificationEnabled = false;
                _smartNotificationService.CancelSmartNotifications(true);
            }

        }

        /// <summary>
        /// These wrappers adapt the synchronous ToggleX methods to the async command signature; the
        /// returned task finishes once the toggle method returns.
        /// </summary>
        private async Task UpdateMeterReadingToggleAsync(bool toggle)
        {
            ToggleMeter(toggle);
        }

        private async Task UpdateBillReadingToggleAsync(bool toggle)
        {
            ToggleBill(toggle);
        }

        private async Task UpdateSmartReadingToggleAsync(bool toggle)
        {
            ToggleSmart(toggle);
        }

    }
}
