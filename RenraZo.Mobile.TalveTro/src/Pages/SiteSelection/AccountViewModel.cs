/*
 * Holds one customer account's service, number, balance, smart-meter and status values as
 * ReactiveUI properties whose setters raise change notifications, and derives an active flag,
 * display name and icon key from them on each read.
 */
using System;
using System.Reactive;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Extensions;

namespace RenraZo.Mobile.TalveTro.Pages.SiteSelection
{
    public class AccountViewModel : ReactiveObject
    {
        [Reactive] public ServiceType Service { get; set; }
        [Reactive] public string AccountNo { get; set; }
        [Reactive] public string Balance { get; set; }
        [Reactive] public SmartStatus Smart { get; set; }
        [Reactive] public bool SmartEligible { get; set; }
        [Reactive] public AccountStatus Status { get; set; }
        /// <summary>
        /// True only for Active; every other status counts as inactive.
        /// </summary>
        public bool IsActive => Status == AccountStatus.Active;
        [Reactive] public AccountMaximumReadingFrequency ReadingFrequency { get; set; }
        public string AccountTypeDisplay => Service.GetDisplayName();

        public string Icon
        {
            get
            {
                switch (Service)
                {
                    case ServiceType.Gas:
                        return "gas_icon";
                    case ServiceType.Electricity:
                        return "electricity_icon";
                    default:
                        // Any service other than Gas or Electricity makes reading Icon throw, so a
                        // new service type needs its own case here.
                        throw new ArgumentOutOfRangeException();
                }

            }
        }
    }
}
