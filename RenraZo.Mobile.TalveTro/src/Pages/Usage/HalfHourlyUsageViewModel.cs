/*
 * Holds one half-hour slot of usage for binding: a reading time, the slot's total consumption and
 * its per-service usage entries. Each settable property raises a ReactiveUI change notification
 * only when the value differs. The time label and the voice-over text are computed on every read
 * from those properties, so Consumption and Usage must be set before they are read.
 */
namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    using System;
    using System.Collections.ObjectModel;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;

    public class HalfHourlyUsageViewModel : ReactiveObject
    {
        private Guid cacheKey;
        private DateTimeOffset readingDate;
        private EnergyConsumptionViewModel EnergyConsumption;
        private ObservableCollection<EnergyUsageViewModel> usage;

        public Guid CacheKey
        {
            get => cacheKey;
            set => this.RaiseAndSetIfChanged(ref cacheKey, value);
        }

        public DateTimeOffset ReadingDate
        {
            get => readingDate;
            set => this.RaiseAndSetIfChanged(ref readingDate, value);
        }

        public EnergyConsumptionViewModel Consumption
        {
            get => EnergyConsumption;
            set => this.RaiseAndSetIfChanged(ref EnergyConsumption, value);
        }

        public ObservableCollection<EnergyUsageViewModel> Usage
        {
            get => usage;
            set => this.RaiseAndSetIfChanged(ref usage, value);
        }

        /// <summary>
        /// Uses the 24-hour clock, so a 13:30 reading gives "13:30".
        /// </summary>
        public string FormattedTime => ReadingDate.ToString("HH:mm");

        public string HalfHourlyUsageVoiceText => GetHourWiseUsageVoiceOverText();

        public string GetHourWiseUsageVoiceOverText()
        {
            var voiceOver = $"{FormattedTime}, {Consumption.FormattedSpend}";

            // With one entry, only the time and total spend are spoken. With two or more, each
            // entry's service type and then its spend are appended in collection order, giving for
            // example "13:30, total, Gas, gas spend, Electricity, electricity spend".
            if (this.Usage.Count > 1)
            {
                foreach (var item in this.Usage)
                {
                    voiceOver = $"{voiceOver}, {item.FormattedServiceType}";
                    voiceOver = $"{voiceOver}, {item.FormattedConsumptionSpend}";
                }
            }

            return voiceOver;
        }
    }
}
