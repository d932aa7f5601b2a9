/*
 * Holds one day's energy reading for display: the date, the overall consumption and the
 * per-service usage entries, with the reactive properties raising change notifications. The day
 * strings are formatted with GarrilixCulture. The voice-over text starts from the short day format
 * and the consumption spend, then adds per-service details.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using static RenraZo.Mobile.TalveTro.Framework.Culture;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    public class DailyUsageViewModel : ReactiveObject
    {
        [Reactive]
        public Guid CacheKey { get; set; }

        [Reactive]
        public DateTimeOffset ReadingDate { get; set; }

        [Reactive]
        public EnergyConsumptionViewModel Consumption { get; set; }

        [Reactive]
        public ObservableCollection<EnergyUsageViewModel> Usage { get; set; }

        /// <summary>
        /// Drilling in needs a positive total and at least one usage entry read at Hh frequency; an
        /// empty Usage collection makes it false.
        /// </summary>
        public bool IsDrillPossible =>
            Consumption.TotalUsage > 0
            && Usage.Any(usage =>
                usage.ReadingFrequency == AccountMaximumReadingFrequency.Hh);

        public string FormattedDay => ReadingDate.ToString("dd MMM", GarrilixCulture.DateTimeFormat);
        public string DayTitle => ReadingDate.ToString("dd MMM yyyy", GarrilixCulture.DateTimeFormat);
        public string DailyUsageVoiceText => GetDayWiseUsageVoiceOverText();

        public string GetDayWiseUsageVoiceOverText()
        {
            var dailyVoiceText = $"{FormattedDay}, {Consumption.FormattedSpend}";
            // Per-service parts are added only when there is more than one usage entry; with one
            // or none, the text is just the day and the total spend.
            if (Usage.Count > 1)
            {
                foreach (var usage in Usage)
                {
                    // Each entry appends its service type and then its spend, each after a comma,
                    // in collection order.
                    dailyVoiceText = $"{dailyVoiceText}, {usage.FormattedServiceType}";
                    dailyVoiceText = $"{dailyVoiceText}, {usage.FormattedConsumptionSpend}";
                }
            }

            return dailyVoiceText;
        }
    }
}
