using System;
using System.Threading.Tasks;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.Configuration;

namespace RenraZo.Mobile.TalveTro.Services.PushNotifications
{
    /// <summary>
    /// Smart usage notifications: offered once when the smart meters send recent use, then kept
    /// as the "Smart" push tag while the user wants them.
    /// </summary>
    public class SmartNotificationService : ISmartNotificationService
    {
        private const string SmartTag = "Smart";

        private readonly IAppConfiguration _appConfiguration;
        private readonly INotificationHubService _notificationHubService;
        private readonly IStateAwarePopups _stateAwarePopups;

        public SmartNotificationService(IAppConfiguration appConfiguration, INotificationHubService notificationHubService, IStateAwarePopups stateAwarePopups)
        {
            _appConfiguration = appConfiguration;
            _notificationHubService = notificationHubService;
            _stateAwarePopups = stateAwarePopups;
        }

        /// <summary>
        /// Offers the notifications when the user has never answered; otherwise renews the tag
        /// if they are on.
        /// </summary>
        public async Task StartUpSmartNotifications()
        {
            if (!_appConfiguration.SmartNotificationInitialised)
            {
                if (!_stateAwarePopups.IsPopupShown(ViewModelLocator.SmartNotificationInfoPageKey))
                    await _stateAwarePopups.PushAsync(ViewModelLocator.SmartNotificationInfoPageKey, true);
            }
            else if (_appConfiguration.SmartNotificationEnabled)
            {
                _notificationHubService.RegisterPushNotificationsTag(SmartTag);
            }
        }

        public void InitialiseSmartNotifications()
        {
            _appConfiguration.SmartNotificationInitialised = true;
            _appConfiguration.SmartNotificationEnabled = true;
            _appConfiguration.SmartNotificationDate = DateTime.Now;
            _notificationHubService.RegisterPushNotificationsTag(SmartTag);
        }

        /// <summary>
        /// keepInitialised true leaves them answered (turned off, the switch stays in the settings and
        /// the offer is not made again); false or null forgets the answer, so fresh smart data
        /// brings the offer back.
        /// </summary>
        public void CancelSmartNotifications(bool? keepInitialised = null)
        {
            _appConfiguration.SmartNotificationEnabled = false;
            _appConfiguration.SmartNotificationInitialised = keepInitialised == true;
            _notificationHubService.UnregisterPushNotificationsTag(SmartTag);
        }
    }
}
