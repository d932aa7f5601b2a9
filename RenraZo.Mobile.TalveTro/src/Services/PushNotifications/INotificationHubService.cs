namespace RenraZo.Mobile.TalveTro.Services.PushNotifications
{
    /// <summary>
    /// The phone's push registration: a tag ("Submit", "Bill", "Smart") subscribes the app to one
    /// kind of notification.
    /// </summary>
    public interface INotificationHubService
    {
        bool HasNotificationPermission { get; }

        /// <summary>
        /// Reads the phone's notification permission again into HasNotificationPermission.
        /// </summary>
        void CheckNotificationPermissions();

        void RegisterPushNotificationsTag(string tag);

        void UnregisterPushNotificationsTag(string tag);
    }
}
