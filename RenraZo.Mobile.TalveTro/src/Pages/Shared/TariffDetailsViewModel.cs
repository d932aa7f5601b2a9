/*
 * Holds one tariff's display fields as reactive properties and builds automation ids,
 * screen-reader text and labels from them. Most derived strings depend on Service. The three
 * switch-based properties throw ArgumentOutOfRangeException when Service is null or outside Gas,
 * Electricity and Both. Both voice-over texts read ServiceTypeVoiceOver, so they throw in the same
 * cases.
 */
using System;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    public class TariffDetailsViewModel : ReactiveObject
    {
        [Reactive] public Guid CacheKey { get; set; }

        [Reactive] public string AccountNo { get; set; }

        [Reactive] public string TariffName { get; set; }

        [Reactive] public string TariffEndDate { get; set; }

        [Reactive] public string PaymentMethod { get; set; }

        [Reactive] public string BillingMethod { get; set; }

        [Reactive] public bool? CanRenewTariff { get; set; }

        [Reactive] public ServiceType? Service { get; set; }

        /// <summary>
        /// With Gas, account 123 and tariff Fix, this gives
        /// "Gas_AutomationId_AccountNo:123_TariffName:Fix". A null Service prints as an empty
        /// string, so the id then starts with "_AutomationId".
        /// </summary>
        public string TariffSummaryRowId => $"{Service.ToString()}_AutomationId_AccountNo:{AccountNo}_TariffName:{TariffName}";

        /// <summary>
        /// A null or empty end date drops the "Tariff Ends On" clause. For Both, the prefix is
        /// empty, so the text begins with a space.
        /// </summary>
        public string TariffSummaryVoiceOverText =>
             string.IsNullOrEmpty(TariffEndDate)
                ? $"{ServiceTypeVoiceOver} Tariff Name {TariffName}"
                : $"{ServiceTypeVoiceOver} Tariff Name {TariffName}, Tariff Ends On {TariffEndDate}";

        /// <summary>
        /// Adds the account number and payment method to the summary text. BillingMethod and
        /// CanRenewTariff are not read out.
        /// </summary>
        public string TariffDetailsVoiceOverText =>
            string.IsNullOrEmpty(TariffEndDate)
                ? $"{ServiceTypeVoiceOver} Tariff Name {TariffName}, Account number {AccountNo}, Payment Method {PaymentMethod}"
                : $"{ServiceTypeVoiceOver} Tariff Name {TariffName}, Account number {AccountNo}, Payment Method {PaymentMethod}, Tariff Ends On {TariffEndDate}";

        public string ServiceTypeDisplay
        {
            get
            {
                return Service switch
                {
                    ServiceType.Gas => "Gas",
                    ServiceType.Electricity => "Electricity",
                    ServiceType.Both => "",
                    _ => throw new ArgumentOutOfRangeException(),
                };
            }
        }

        /// <summary>
        /// Differs from ServiceTypeDisplay only by the trailing comma, which separates the service
        /// from the text that follows in the voice-over strings.
        /// </summary>
        public string ServiceTypeVoiceOver
        {
            get
            {
                return Service switch
                {
                    ServiceType.Gas => "Gas,",
                    ServiceType.Electricity => "Electricity,",
                    ServiceType.Both => "",
                    _ => throw new ArgumentOutOfRangeException(),
                };
            }
        }

        public string TariffDescription
        {
            get
            {
                return Service switch
                {
                    ServiceType.Gas => "YOUR GAS TARIFF",
                    ServiceType.Electricity => "YOUR ELECTRICITY TARIFF",
                    ServiceType.Both => "YOUR TARIFF",
                    _ => throw new ArgumentOutOfRangeException(),
                };
            }
        }
    }
}
