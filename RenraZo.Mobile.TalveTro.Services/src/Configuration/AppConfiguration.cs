/*
 * Persists device-local settings in Xamarin.Essentials Preferences. Each property reads and writes
 * its own string key and returns a default when the key is absent. Endpoints and keys are read
 * from ConfigCollection on every access, and a few URLs are fixed strings. The class also creates,
 * stores and removes a random seven-character log id, and Clear deletes a chosen set of the stored
 * keys so that their properties fall back to their defaults.
 */
using Xamarin.Essentials;

namespace RenraZo.Mobile.TalveTro.Services.Configuration
{
    using System;

    public class AppConfiguration : IAppConfiguration
    {
        private static readonly Random Random = new Random();
        private static readonly char[] Alphabet = "0123456789ABCDEFGHJKLMNPQRSTUVWXY".ToCharArray();
        /// <summary>
        /// Preference key holding LogId. SetupLogId writes it, and RemoveLogId and Clear delete it.
        /// </summary>
        private const string UserId = "user_id";
        /// <summary>
        /// Clear removes this key along with the class's own keys.
        /// </summary>
        private const string MSInstallIdKey = "MSInstallId";
        private const int LogIdLength = 7;

        /// <summary>
        /// Reads 0 until a version has been stored, and reads 0 again after Clear.
        /// </summary>
        public int MigrationVersion
        {
            get => Preferences.Get("MigrationVersion", 0);
            set => Preferences.Set("MigrationVersion", value);
        }

        /// <summary>
        /// Stored under "MissingAccountDismissed", not under the property name. It reads as an
        /// empty string when unset.
        /// </summary>
        public string MissingAccountDismissedSites
        {
            get => Preferences.Get("MissingAccountDismissed", string.Empty);
            set => Preferences.Set("MissingAccountDismissed", value);
        }

        public bool UserHasCompletedFirstRun
        {
            get => Preferences.Get("UserHasCompletedFirstRun", false);
            set => Preferences.Set("UserHasCompletedFirstRun", value);
        }

        public bool UserHasAcceptedUpdatedPrivacy
        {
            get => Preferences.Get("UserHasAcceptedUpdatedPrivacy", false);
            set => Preferences.Set("UserHasAcceptedUpdatedPrivacy", value);
        }

        public bool UserHasSeenMigrationInProgress
        {
            get => Preferences.Get("UserHasSeenMigrationInProgress", false);
            set => Preferences.Set("UserHasSeenMigrationInProgress", value);
        }

        public bool UserHasSeenMigrationWelcomeToVelvelio
        {
            get => Preferences.Get("UserHasSeenMigrationWelcomeToVelvelio", false);
            set => Preferences.Set("UserHasSeenMigrationWelcomeToVelvelio", value);
        }

        public bool UserAcknowledgedDigitalMetersOnly
        {
            get => Preferences.Get("UserAcknowledgedDigitalMetersOnly", false);
            set => Preferences.Set("UserAcknowledgedDigitalMetersOnly", value);
        }

        public string LastSelectedSite
        {
            // Unlike the other string settings, this one returns null rather than empty when
            // nothing has been stored.
            get => Preferences.Get("LastSelectedSite", null);
            set => Preferences.Set("LastSelectedSite", value);
        }

        /// <summary>
        /// Three-state value. It is null until the first non-null assignment, and true or false
        /// afterwards. A null assignment is ignored, so the property cannot be set back to null
        /// this way. Only Clear removes the key and restores null.
        /// </summary>
        public bool? UserOptedInToAnalytics
        {
            get => Preferences.ContainsKey("UserOptedInToAnalytics")
                ? (bool?)Preferences.Get("UserOptedInToAnalytics", false)
                : null;
            set
            {
                if (value != null)
                {
                    Preferences.Set("UserOptedInToAnalytics", value.Value);
                }
            }
        }

        public bool RequiresReauthentication
        {
            get => Preferences.Get("RequiresReauthentication", false);
            set => Preferences.Set("RequiresReauthentication", value);
        }

        public int RateTheAppCount
        {
            get => Preferences.Get("RateTheAppCount", 0);
            set => Preferences.Set("RateTheAppCount", value);
        }

        public DateTime RateTheAppDate
        {
            // default(DateTime) equals DateTime.MinValue, the same fallback that
            // SmartNotificationDate uses.
            get => Preferences.Get("RateTheAppDate", default(DateTime));
            set => Preferences.Set("RateTheAppDate", value);
        }

        public string RateTheAppResult
        {
            get => Preferences.Get("RateTheAppResult", string.Empty);
            set => Preferences.Set("RateTheAppResult", value);
        }

        public string CurrentVersion
        {
            get => Preferences.Get("CurrentVersion", string.Empty);
            set => Preferences.Set("CurrentVersion", value);
        }

        public string AcknowledgedAlerts
        {
            get => Preferences.Get("AcknowledgedAlerts", string.Empty);
            set => Preferences.Set("AcknowledgedAlerts", value);
        }

        public bool PushNotificationsInitialised
        {
            get => Preferences.Get("PushNotificationsInitialised", false);
            set => Preferences.Set("PushNotificationsInitialised", value);
        }

        public bool SmartNotificationInitialised
        {
            get => Preferences.Get("SmartNotificationInitialised", false);
            set => Preferences.Set("SmartNotificationInitialised", value);
        }

        public bool SmartNotificationEnabled
        {
            get => Preferences.Get("SmartNotificationEnabled", false);
            set => Preferences.Set("SmartNotificationEnabled", value);
        }

        public bool BillNotificationEnabled
        {
            // This flag and MeterNotificationEnabled default to true, while the other flags
            // default to false.
            get => Preferences.Get("BillNotificationEnabled", true);
            set => Preferences.Set("BillNotificationEnabled", value);
        }

        public bool MeterNotificationEnabled
        {
            get => Preferences.Get("MeterNotificationEnabled", true);
            set => Preferences.Set("MeterNotificationEnabled", value);
        }

        public DateTime SmartNotificationDate
        {
            get => Preferences.Get("SmartNotificationDate", DateTime.MinValue);
            set => Preferences.Set("SmartNotificationDate", value);
        }

        /// <summary>
        /// Looked up on every read, keyed by the property name through nameof. Renaming any of
        /// these config properties changes the key passed to GetConfigValue.
        /// </summary>
        public string CustomerInfoBaseUrl => ConfigCollection.GetConfigValue(nameof(CustomerInfoBaseUrl));

        public string CustomerInfoSubscriptionKey => ConfigCollection.GetConfigValue(nameof(CustomerInfoSubscriptionKey));

        public string ServiceStatusBaseUrl => ConfigCollection.GetConfigValue(nameof(ServiceStatusBaseUrl));

        public string ServicesStatusSubscriptionKey => ConfigCollection.GetConfigValue(nameof(ServicesStatusSubscriptionKey));

        public string ContentServiceBaseUrl => ConfigCollection.GetConfigValue(nameof(ContentServiceBaseUrl));

        public string ContentServiceSubscriptionKey => ConfigCollection.GetConfigValue(nameof(ContentServiceSubscriptionKey));

        public string ContactUsUrl => ConfigCollection.GetConfigValue(nameof(ContactUsUrl));

        public string RegistrationUrl => ConfigCollection.GetConfigValue(nameof(RegistrationUrl));

        public string ReportAProblemUrl => ConfigCollection.GetConfigValue(nameof(ReportAProblemUrl));

        public string ConfigEnvironment => ConfigCollection.GetConfigValue(nameof(ConfigEnvironment));

        public string AppInsightsInstrumentationKey =>
            ConfigCollection.GetConfigValue(nameof(AppInsightsInstrumentationKey));

        /// <summary>
        /// These values are fixed in code and do not come from ConfigCollection.
        /// </summary>
        public string MakeAPaymentUrl => "https://my.energy-supplier.example/bills-and-payments/make-payment/payment-account";

        public string MakeAPaymentQuery => "utm_campaign%3Dpayments_energy_app%26utm_medium%3Dmobile_app%26utm_source%3Dmy_energy_app%26utm_content%3Dpayments%26WT.mc_id%3Dmobile_app%7Cmy_energy_app%7Cpayments_energy_app%7Cpayments";

        public string MovingToVelvelioUrl => "https://energy-supplier.example/help/moving-supplier";

        /// <summary>
        /// Carries a {0} composite-format placeholder that a caller must fill before the URL can be
        /// used. DirectDebitSetupUrl has the same shape.
        /// </summary>
        public string DirectDebitReviewUrl =>
            "https://my.energy-supplier.example/your-products/direct-debit/review-amount?UniqueId%3D{0}%26utm_campaign%3Ddd_energy_app%26utm_medium%3Dmobile_app%26utm_source%3Dmy_energy_app%26utm_content%3Ddirect_debit%26WT.mc_id%3Dmobile_app%7Cmy_energy_app%7Cdd_energy_app%7Cdirect_debit";

        public string DirectDebitSetupUrl =>
            "https://my.energy-supplier.example/your-products/direct-debit/eligibility?accountnumber%3D{0}%26utm_campaign%3Ddd_setup_energy_app%26utm_medium%3Dmobile_app%26utm_source%3Dmy_energy_app%26utm_content%3Ddirect_debit_setup%26WT.mc_id%3Dmobile_app%7Cmy_energy_app%7Cdd_setup_energy_app%7Cdirect_debit_setup";

        public string NotificationListenConnectionString =>
            ConfigCollection.GetConfigValue(nameof(NotificationListenConnectionString));

        public string NotificationHubName => ConfigCollection.GetConfigValue(nameof(NotificationHubName));

        /// <summary>
        /// Replaces any existing log id with a new random one on each call.
        /// </summary>
        public void SetupLogId()
        {
            var newLogId = CreateLogId();
            Preferences.Set(UserId, newLogId);
        }

        public void RemoveLogId()
        {
            Preferences.Remove(UserId);
        }

        /// <summary>
        /// Returns an empty string when no id has been set up or after the id has been removed.
        /// </summary>
        public string LogId => Preferences.Get(UserId, string.Empty);

        /// <summary>
        /// Random.Next(0, 33) excludes its upper bound, so each draw indexes 0 to 32. For example,
        /// index 10 picks 'A' and index 32 picks 'Y'.
        /// </summary>
        private static string CreateLogId()
        {
            var result = new char[LogIdLength];
            for (var index = 0; index < LogIdLength; index++)
            {
                var alphabetIndex = Random.Next(0, Alphabet.Length);
                result[index] = Alphabet[alphabetIndex];
            }

            return new string(result);
        }

        /// <summary>
        /// Deletes only the keys listed here. UserHasAcceptedUpdatedPrivacy,
        /// UserHasSeenMigrationInProgress, CurrentVersion, AcknowledgedAlerts, the Smart, Bill and
        /// Meter notification settings, and SmartNotificationDate keep their stored values across
        /// Clear.
        /// </summary>
        public void Clear()
        {
            Preferences.Remove("MigrationVersion");
            Preferences.Remove("UserHasSeenMigrationWelcomeToVelvelio");
            Preferences.Remove("MissingAccountDismissed");
            Preferences.Remove("UserHasCompletedFirstRun");
            Preferences.Remove("UserAcknowledgedDigitalMetersOnly");
            Preferences.Remove("LastSelectedSite");
            Preferences.Remove("UserOptedInToAnalytics");
            Preferences.Remove("RequiresReauthentication");
            Preferences.Remove("RateTheAppCount");
            Preferences.Remove("RateTheAppDate");
            Preferences.Remove("RateTheAppResult");
            Preferences.Remove("PushNotificationsInitialised");
            Preferences.Remove(UserId);
            Preferences.Remove(MSInstallIdKey);
        }
    }
}
