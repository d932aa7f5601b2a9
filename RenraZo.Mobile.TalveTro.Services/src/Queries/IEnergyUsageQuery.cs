/*
 * Contract for energy usage as an observable collection of AccountMeters, chosen by account ids, a
 * comparison switch, a Granularity and a date range. Get and Refresh take the same arguments and
 * take no cache key, unlike the other queries here.
 */
using System;
using System.Collections.Generic;
using RenraZo.Customer.Info.Nswag.Client.V4;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public interface IEnergyUsageQuery
    {
        bool IsBusy { get; }
        IObservable<ICollection<AccountMeters>> GetEnergyUsage(string[] accountIds, bool comparison,
            Granularity granularity, DateTime dateFrom, DateTime dateTo);

        IObservable<ICollection<AccountMeters>> RefreshEnergyUsage(string[] accountIds, bool comparison,
            Granularity granularity, DateTime dateFrom, DateTime dateTo);
    }
}
