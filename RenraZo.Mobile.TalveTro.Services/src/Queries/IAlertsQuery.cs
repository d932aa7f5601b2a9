/*
 * Alerts counterpart of IAccountBalancesQuery. Get and Refresh return observable alert collections
 * for account ids and a cache key.
 */
using System;
using System.Collections.Generic;
using RenraZo.Customer.Info.Nswag.Client.V4;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public interface IAlertsQuery
    {
        bool IsBusy { get; }
        IObservable<ICollection<Alert>> GetAlerts(string[] accountIds, string cacheKey);

        IObservable<ICollection<Alert>> RefreshAlerts(string[] accountIds, string cacheKey);
    }
}
