/*
 * Contract for meter details as an observable collection of AccountMeters, chosen by account ids
 * and a comparison switch under a cache key, in Get and Refresh forms.
 */
using System;
using System.Collections.Generic;
using RenraZo.Customer.Info.Nswag.Client.V4;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public interface IMeterDetailsQuery
    {
        bool IsBusy { get; }
        IObservable<ICollection<AccountMeters>> GetMeterDetails(string[] accountIds, bool comparison, string cacheKey);

        IObservable<ICollection<AccountMeters>> RefreshMeterDetails(string[] accountIds, bool comparison, string cacheKey);
    }
}
