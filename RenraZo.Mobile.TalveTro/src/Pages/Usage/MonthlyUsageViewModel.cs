/*
 * Holds one month of usage for binding: the year and month, the month's total consumption and its
 * per-service usage entries, each with ReactiveUI change notifications. Everything else is derived
 * when read. That covers whether the month can be drilled into, the first gas and electricity
 * entries, per-service filtered collections, and row height requests sized by how many entries
 * each service has. It also covers localized month labels and a voice-over string. The derived
 * members expect Consumption and Usage to be set first.
 */
namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using RenraZo.Customer.Info.Nswag.Client.V4;
    using RenraZo.Mobile.TalveTro.Framework;
    using static RenraZo.Mobile.TalveTro.Framework.Culture;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;

    public class MonthlyUsageViewModel : ReactiveObject
    {
        private Guid cacheKey;
        private int year;
        private int month;
        private EnergyConsumptionViewModel usage;
        private ObservableCollection<EnergyUsageViewModel> properties;

        public Guid CacheKey
        {
            get => cacheKey;
            set => this.RaiseAndSetIfChanged(ref cacheKey, value);
        }

        public int Year
        {
            get => year;
            set => this.RaiseAndSetIfChanged(ref year, value);
        }

        public int Month
        {
            get => month;
            set => this.RaiseAndSetIfChanged(ref month, value);
        }

        public EnergyConsumptionViewModel Consumption
        {
            get => usage;
            set => this.RaiseAndSetIfChanged(ref usage, value);
        }

        public ObservableCollection<EnergyUsageViewModel> Usage
        {
            get => properties;
            set => this.RaiseAndSetIfChanged(ref properties, value);
        }

        /// <summary>
        /// True only when the month has positive total usage and at least one entry is read monthly
        /// or at a variable frequency, so a month with zero usage is never drillable.
        /// </summary>
        public bool IsDrillPossible => Consumption.TotalUsage > 0 && this.Usage.Any(usage => usage.ReadingFrequency == AccountMaximumReadingFrequency.Monthly || usage.ReadingFrequency == AccountMaximumReadingFrequency.Variable);

        /// <summary>
        /// Returns the first gas entry, or null when the month has none. The voice-over relies on
        /// this and on the electricity counterpart below.
        /// </summary>
        public EnergyUsageViewModel GasUsage => this.Usage.FirstOrDefault(r => r.ServiceType == ServiceType.Gas);

        public EnergyUsageViewModel ElectricityUsage => this.Usage.FirstOrDefault(r => r.ServiceType == ServiceType.Electricity);

        /// <summary>
        /// Each read filters Usage again by service type. When Usage is null, the null-conditional
        /// operator yields null.
        /// </summary>
        public ObservableCollection<EnergyUsageViewModel> ElectricityUsageCollection => this.Usage?.Where((r) => r.ServiceType == ServiceType.Electricity)?.ToObservableCollection();

        public ObservableCollection<EnergyUsageViewModel> GasUsageCollection => this.Usage?.Where((r) => r.ServiceType == ServiceType.Gas)?.ToObservableCollection();

        public int ElectricityUsageHeightRequest
        {
            get
            {
                // A service with more than one entry gets the taller height of 85. Zero or one
                // entry, or a null collection, gets 75.
                if (ElectricityUsageCollection != null && ElectricityUsageCollection.Count > 1)
                {
                    return 85;
                }

                return 75;
            }
        }

        public int GasUsageHeightRequest
        {
            get
            {
                if (GasUsageCollection != null && GasUsageCollection.Count > 1)
                {
                    return 85;
                }

                return 75;
            }
        }

        public int DuelUsageHeightRequest
        {
            get
            {
                // Combines the two services' heights: both tall gives 136, one tall gives 123 and
                // neither gives 110. For example, two electricity entries and one gas entry give
                // 85 and 75, so the result is 123.
                if (ElectricityUsageHeightRequest == 85 && GasUsageHeightRequest == 85)
                {
                    return 136;
                }
                else if (ElectricityUsageHeightRequest == 85 || GasUsageHeightRequest == 85)
                {
                    return 123;
                }

                return 110;
            }
        }

        /// <summary>
        /// Month goes to the culture's month-name lookup, which accepts 1 to 13 and throws outside
        /// that range.
        /// </summary>
        public string FormattedMonth => GarrilixCulture.DateTimeFormat.GetMonthName(Month);

        public string MonthTitle => $"{GarrilixCulture.DateTimeFormat.GetMonthName(Month)} {Year}";

        public string FormattedAbbreviatedMonth => GarrilixCulture.DateTimeFormat.GetAbbreviatedMonthName(Month);

        public string MonthlyUsageVoiceText => GetMonthlyUsageVoiceOverText();

        public string GetMonthlyUsageVoiceOverText()
        {
            var voiceOver = $"{this.FormattedMonth}, {Consumption.FormattedSpend}";

            // Service details are added only when both a gas entry and an electricity entry exist.
            // Otherwise the text is just the month name and the total spend.
            if (this.GasUsage != null && this.ElectricityUsage != null)
            {
                // Each part is appended only if it has non-whitespace text, gas type and spend
                // before electricity type and spend, for example "March, total, Gas, gas spend,
                // Electricity, electricity spend".
                if (!string.IsNullOrEmpty(this.GasUsage.FormattedServiceType) && this.GasUsage.FormattedServiceType.Trim() != string.Empty)
                {
                    voiceOver = $"{voiceOver}, {this.GasUsage.FormattedServiceType}";
                }

                if (!string.IsNullOrEmpty(this.GasUsage.FormattedConsumptionSpend) && this.GasUsage.FormattedConsumptionSpend.Trim() != string.Empty)
                {
                    voiceOver = $"{voiceOver}, {this.GasUsage.FormattedConsumptionSpend}";
                }

                if (!string.IsNullOrEmpty(this.ElectricityUsage.FormattedServiceType) && this.ElectricityUsage.FormattedServiceType.Trim() != string.Empty)
                {
                    voiceOver = $"{voiceOver}, {this.ElectricityUsage.FormattedServiceType}";
                }

                if (!string.IsNullOrEmpty(this.ElectricityUsage.FormattedConsumptionSpend) && this.ElectricityUsage.FormattedConsumptionSpend.Trim() != string.Empty)
                {
                    voiceOver = $"{voiceOver}, {this.ElectricityUsage.FormattedConsumptionSpend}";
                }
            }

            return voiceOver;
        }
    }
}
