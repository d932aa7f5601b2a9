/*
 * Holds monthly and daily usage readings, each as a collection of per-account meter data.
 */
using System.Collections.Generic;
using RenraZo.Customer.Info.Nswag.Client.V4;

namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    public class UsageData
    {
        public ICollection<AccountMeters> MonthlyUsageData { get; set; }

        public ICollection<AccountMeters> DailyUsageData { get; set; }
    }
}
