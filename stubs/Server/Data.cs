// Stand-in for the app's back ends: the data file's model, loaded once and then changed in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using RenraZo.Customer.Info.Nswag.Client.V4;

namespace TalveTro.StandIn.Server
{
    public class StandInData
    {
        // Every member named "...Date" in the file moves forward by the whole months between AsOf and today.
        public DateTimeOffset? AsOf { get; set; }
        public int TokenLifetimeSeconds { get; set; } = 3600;
        public ClientData Client { get; set; }
        public List<string> CustomerInfoVersions { get; set; } = new List<string> { "v4" };
        public List<string> ContentVersions { get; set; } = new List<string> { "v1" };
        public List<UserData> Users { get; set; } = new List<UserData>();
        public Dictionary<string, JToken> Content { get; set; } = new Dictionary<string, JToken>();
        public List<ServiceStatusData> ServiceStatus { get; set; } = new List<ServiceStatusData>();

        public static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Converters = { new StringEnumConverter() },
            NullValueHandling = NullValueHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            // A list in the file replaces the default rather than adding to it.
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static StandInData Load(string file)
        {
            JObject root;
            using (var reader = new JsonTextReader(File.OpenText(file)) { DateParseHandling = DateParseHandling.None })
                root = JObject.Load(reader);

            var asOf = root.Value<string>("asOf");
            if (asOf != null)
            {
                var from = DateTimeOffset.Parse(asOf, CultureInfo.InvariantCulture);
                var today = DateTimeOffset.UtcNow;
                ShiftDates(root, (today.Year - from.Year) * 12 + today.Month - from.Month);
            }

            return root.ToObject<StandInData>(JsonSerializer.Create(Json));
        }

        private static void ShiftDates(JToken token, int months)
        {
            foreach (var property in token.SelectTokens("$..*").OfType<JValue>().Select(v => v.Parent).OfType<JProperty>().ToList())
            {
                if (!property.Name.EndsWith("Date", StringComparison.OrdinalIgnoreCase) || property.Value.Type != JTokenType.String)
                    continue;
                var text = (string)property.Value;
                if (!DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date))
                    continue;
                var moved = date.AddMonths(months);
                property.Value = text.Length == 10 ? moved.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : moved.ToString("o", CultureInfo.InvariantCulture);
            }
        }

        public UserData FindUserByEmail(string email) =>
            Users.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    public class ClientData
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public List<string> RedirectUris { get; set; } = new List<string>();
    }

    public class ServiceStatusData
    {
        public string ServiceName { get; set; }
        public string AlertType { get; set; }
        public DateTimeOffset? AlertStartDate { get; set; }
        public DateTimeOffset? AlertEndDate { get; set; }
    }

    public class UserData
    {
        public string Sub { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public List<Site> Sites { get; set; } = new List<Site>();
        public List<AccountData> Accounts { get; set; } = new List<AccountData>();
        public List<Alert> Alerts { get; set; } = new List<Alert>();
        // A status code the sites call answers instead of the sites, while set.
        public int? SitesError { get; set; }
        // A status code the tariff-details call answers instead of the tariffs, while set.
        public int? TariffsError { get; set; }

        [JsonIgnore] public int FailedPasswordAttempts { get; set; }
        [JsonIgnore] public DateTimeOffset PasswordConfirmedUntil { get; set; }

        public SiteAccount FindSiteAccount(string accountNo) =>
            Sites.SelectMany(s => s.Accounts ?? new List<SiteAccount>()).FirstOrDefault(a => a.AccountNo == accountNo);

        public AccountData FindAccount(string accountNo)
        {
            var data = Accounts.FirstOrDefault(a => a.AccountNo == accountNo);
            if (data == null && FindSiteAccount(accountNo) != null)
                Accounts.Add(data = new AccountData { AccountNo = accountNo });
            return data;
        }
    }

    // What the back end holds per account besides the site's own account entry.
    public class AccountData
    {
        public string AccountNo { get; set; }
        public string MigrationStatus { get; set; }
        public bool? ActivationStatus { get; set; }
        public bool BillingException { get; set; }
        public TaiffDetailSetup Tariff { get; set; }
        public PaymentMethodAccountSetup PaymentSetup { get; set; }
        public ReviewAmountView DirectDebitReview { get; set; }
        public List<PaymentHistory> Payments { get; set; } = new List<PaymentHistory>();
        public List<Bill> Bills { get; set; } = new List<Bill>();
        public Dictionary<string, string> Documents { get; set; } = new Dictionary<string, string>();
        public List<MeterMetaData> Meters { get; set; } = new List<MeterMetaData>();
        public List<MeterReadingHistory> Readings { get; set; } = new List<MeterReadingHistory>();
        public UsageProfile Usage { get; set; }
    }

    // A smart meter's consumption: half-hourly values follow a daily and seasonal shape around AnnualKwh.
    public class UsageProfile
    {
        public DateTimeOffset StartDate { get; set; }
        // The day the meter stopped sending readings, if it has.
        public DateTimeOffset? EndDate { get; set; }
        // The smart-data service cannot answer for this meter just now.
        public bool Unavailable { get; set; }
        public double AnnualKwh { get; set; }
        public double UnitRate { get; set; }
        public double StandingCharge { get; set; }

        /// <summary>
        /// The value is computed from the slot's month, its half-hour of the day and a hash of the
        /// slot's start, so the same slot always gives the same kWh. A real smart-meter feed
        /// reports measured consumption instead.
        /// </summary>
        public double HalfHourKwh(DateTime slot)
        {
            var seasonal = 1 + 0.25 * Math.Cos(2 * Math.PI * (slot.Month - 1) / 12.0);
            var index = slot.Hour * 2 + slot.Minute / 30;
            var shape = 0.6 + (index >= 14 && index < 18 ? 1.0 : 0) + (index >= 34 && index < 42 ? 1.6 : 0);
            var hash = (ulong)(slot.Ticks / TimeSpan.TicksPerMinute / 30) * 2654435761UL;
            var variation = 0.85 + 0.3 * ((hash >> 7) % 1000) / 1000.0;
            return AnnualKwh / 365.0 * seasonal * shape / ShapeTotal * variation;
        }

        private const double ShapeTotal = 48 * 0.6 + 4 * 1.0 + 8 * 1.6;
    }
}
