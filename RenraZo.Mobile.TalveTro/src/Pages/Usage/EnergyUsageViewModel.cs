using System;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Extensions;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    /// <summary>
    /// One fuel's use in one period (a month, a day or a half hour).
    /// </summary>
    public class EnergyUsageViewModel : ReactiveObject
    {
        [Reactive] public string AccountNo { get; set; }
        [Reactive] public ServiceType ServiceType { get; set; }
        [Reactive] public AccountMaximumReadingFrequency ReadingFrequency { get; set; }
        [Reactive] public DateTimeOffset ReadingDate { get; set; }
        [Reactive] public double Consumption { get; set; }
        [Reactive] public double Cost { get; set; }
        [Reactive] public double UnitRate { get; set; }

        public string AccountTypeDisplay => ServiceType.GetDisplayName();

        public string Icon => ServiceType == ServiceType.Gas ? "gas_icon" : "electricity_icon";

        public string FormattedServiceType => ServiceType.GetDisplayName();

        public string FormattedConsumptionSpend => $"{Consumption:0.##} kWh  {Cost.ToFormattedCurrencyString()}";

        public string FormattedRate => $"{UnitRate:0.##}p per kWh";
    }

    /// <summary>
    /// The totals of one period over both fuels; the charts plot the per-fuel use.
    /// </summary>
    public class EnergyConsumptionViewModel : ReactiveObject
    {
        [Reactive] public double TotalElectricityUsage { get; set; }
        [Reactive] public double TotalGasUsage { get; set; }
        [Reactive] public double ElectricitySpend { get; set; }
        [Reactive] public double GasSpend { get; set; }

        public double TotalUsage => TotalElectricityUsage + TotalGasUsage;

        public double TotalSpend => ElectricitySpend + GasSpend;

        public string FormattedSpend => TotalSpend.ToFormattedCurrencyString();

        public string FormattedElectricitySpend => ElectricitySpend.ToFormattedCurrencyString();

        public string FormattedGasSpend => GasSpend.ToFormattedCurrencyString();
    }

    public enum ChartType
    {
        Combined,
        Gas,
        Electricity
    }

    /// <summary>
    /// A usage screen that can be cleared and loaded again, e.g. when the site changes.
    /// </summary>
    public interface IUsagePageLoader
    {
        void Clear();

        ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Load { get; }
    }
}
