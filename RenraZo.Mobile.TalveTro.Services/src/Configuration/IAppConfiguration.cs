/*
 * Describes the app's settings surface. Read-write properties hold persisted user and device
 * state, and read-only strings supply service endpoints, keys and web links. Three methods manage
 * the log id and reset stored settings. AppConfiguration implements it on top of Preferences.
 */
namespace RenraZo.Mobile.TalveTro.Services.Configuration
{
    using System;
    
    public interface IAppConfiguration
    {
        int MigrationVersion { get; set; }

        bool UserHasCompletedFirstRun { get; set; }

        bool UserAcknowledgedDigitalMetersOnly { get; set; }

        /// <summary>
        /// Null means the user has never answered. In AppConfiguration a null assignment is
        /// ignored, so once the value is true or false it stays that way until Clear.
        /// </summary>
        bool? UserOptedInToAnalytics { get; set; }

        bool UserHasAcceptedUpdatedPrivacy { get; set; }

        bool UserHasSeenMigrationInProgress { get; set; }

        bool UserHasSeenMigrationWelcomeToVelvelio { get; set; }

        bool RequiresReauthentication { get; set; }

        string CustomerInfoBaseUrl { get; }

        string CustomerInfoSubscriptionKey { get; }

        string ServiceStatusBaseUrl { get; }

        string ServicesStatusSubscriptionKey { get; }

        string ContentServiceBaseUrl { get; }

        string ContentServiceSubscriptionKey { get; }

        string ContactUsUrl { get; }

        string RegistrationUrl { get; }

        string ReportAProblemUrl { get; }

        string MakeAPaymentUrl { get; }

        string MovingToVelvelioUrl { get; }

        /// <summary>
        /// Contains a {0} placeholder that must be formatted in before use.
        /// </summary>
        string DirectDebitReviewUrl { get; }

        string DirectDebitSetupUrl { get; }

        string NotificationListenConnectionString { get; }

        string NotificationHubName { get; }
        
        string MakeAPaymentQuery { get; }

        string ConfigEnvironment { get; }

        string AppInsightsInstrumentationKey { get; }

        string LastSelectedSite { get; set; }

        /// <summary>
        /// Read-only here. SetupLogId creates it and RemoveLogId drops it.
        /// </summary>
        string LogId { get; }

        int RateTheAppCount { get; set; }

        string RateTheAppResult { get; set; }

        string CurrentVersion { get; set; }

        DateTime RateTheAppDate { get; set; }

        string MissingAccountDismissedSites { get; set; }

        string AcknowledgedAlerts { get; set; }

        bool PushNotificationsInitialised { get; set; }

        bool SmartNotificationInitialised { get; set; }
        
        bool SmartNotificationEnabled { get; set; }
        
        bool BillNotificationEnabled { get; set; }
        
        bool MeterNotificationEnabled { get; set; }

        DateTime SmartNotificationDate { get; set; }
        
        void SetupLogId();

        void RemoveLogId();

        /// <summary>
        /// In AppConfiguration this resets only some of the settings above. See that method for
        /// which keys it keeps.
        /// </summary>
        void Clear();
    }
}
