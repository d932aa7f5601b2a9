/*
 * Holds string keys for stored per-user values. Each constant's value is its own name through
 * nameof, so Pin holds the text "Pin". Renaming a constant therefore changes the stored key, and
 * values saved under the old key are no longer found.
 */
namespace RenraZo.Mobile.TalveTro.Services.Authentication
{
    public static class UserKeys
    {
        /// <summary>
        /// No key from Pin through UserHasUpdatedToVelvelio has a matching literal among
        /// AppConfiguration's Preferences keys.
        /// </summary>
        public const string Pin = nameof(Pin);
        public const string Name = nameof(Name);
        public const string PreferredUsername = nameof(PreferredUsername);
        public const string Email = nameof(Email);
        public const string PhoneNumber = nameof(PhoneNumber);
        public const string LocalAuthentication = nameof(LocalAuthentication);
        public const string DefaultAccount = nameof(DefaultAccount);
        public const string SubjectId = nameof(SubjectId);
        public const string UserHasUpdatedToVelvelio = nameof(UserHasUpdatedToVelvelio);
        /// <summary>
        /// From here on, each key except UserHasCompletedPushSurvey has the same text as a literal
        /// Preferences key in AppConfiguration. Those literals do not reference these constants, so
        /// a rename here has to be repeated there by hand, or the two will read different entries.
        /// </summary>
        public const string MigrationVersion = nameof(MigrationVersion);
        public const string UserHasCompletedFirstRun = nameof(UserHasCompletedFirstRun);
        public const string UserHasAcceptedUpdatedPrivacy = nameof(UserHasAcceptedUpdatedPrivacy);
        public const string UserHasCompletedPushSurvey = nameof(UserHasCompletedPushSurvey);
        public const string UserHasSeenMigrationInProgress = nameof(UserHasSeenMigrationInProgress);
        public const string UserHasSeenMigrationWelcomeToVelvelio = nameof(UserHasSeenMigrationWelcomeToVelvelio);
        public const string RequiresReauthentication = nameof(RequiresReauthentication);
        public const string UserAcknowledgedDigitalMetersOnly = nameof(UserAcknowledgedDigitalMetersOnly);
        public const string LastSelectedSite = nameof(LastSelectedSite);
        public const string UserOptedInToAnalytics = nameof(UserOptedInToAnalytics);
        public const string RateTheAppCount = nameof(RateTheAppCount);
        public const string RateTheAppDate = nameof(RateTheAppDate);
        public const string RateTheAppResult = nameof(RateTheAppResult);
        /// <summary>
        /// AppConfiguration's MissingAccountDismissedSites property stores its value under this key
        /// text, not under the property's own name.
        /// </summary>
        public const string MissingAccountDismissed = nameof(MissingAccountDismissed);
        public const string CurrentVersion = nameof(CurrentVersion);
        public const string AcknowledgedAlerts = nameof(AcknowledgedAlerts);
        public const string PushNotificationsInitialised = nameof(PushNotificationsInitialised);
        public const string SmartNotificationInitialised = nameof(SmartNotificationInitialised);
        public const string SmartNotificationEnabled = nameof(SmartNotificationEnabled);
        public const string MeterNotificationEnabled = nameof(MeterNotificationEnabled);
        public const string BillNotificationEnabled = nameof(BillNotificationEnabled);
        public const string SmartNotificationDate = nameof(SmartNotificationDate);
    }
}
