using System.Collections.Generic;
using System.Linq;
using Android.App;
using AndroidX.Core.App;
using RenraZo.Mobile.TalveTro.Services.PushNotifications;
using Xamarin.Essentials;

namespace TalveTro.Droid.Services.PushNotifications
{
    /// <summary>
    /// The tags the app subscribes to, kept in the phone's preferences, and whether the phone lets
    /// the app post notifications. There is no notification hub off a phone to send the tags to.
    /// </summary>
    public class NotificationHubService : INotificationHubService
    {
        private const string TagsKey = "NotificationHubTags";

        public NotificationHubService()
        {
            CheckNotificationPermissions();
        }

        public bool HasNotificationPermission { get; private set; }

        public void CheckNotificationPermissions()
        {
            HasNotificationPermission = NotificationManagerCompat.From(Application.Context).AreNotificationsEnabled();
        }

        public void RegisterPushNotificationsTag(string tag)
        {
            var tags = ReadTags();
            tags.Add(tag);
            Preferences.Set(TagsKey, string.Join(",", tags));
        }

        public void UnregisterPushNotificationsTag(string tag)
        {
            var tags = ReadTags();
            tags.Remove(tag);
            Preferences.Set(TagsKey, string.Join(",", tags));
        }

        private static SortedSet<string> ReadTags()
        {
            return new SortedSet<string>(Preferences.Get(TagsKey, "").Split(',').Where(t => t.Length > 0));
        }
    }
}
