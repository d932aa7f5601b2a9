/*
 * Contract for the meters' MeterMetaData of the given account ids, as an observable collection
 * under a cache key, in Get and Refresh forms with a busy flag.
 */
using System;
using System.Collections.Generic;
using RenraZo.Customer.Info.Nswag.Client.V4;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public interface IMeterMetadataQuery
    {
        bool IsBusy { get; }
        IObservable<ICollection<MeterMetaData>> GetMeterMetadata(string[] accountIds, string cacheKey);

        IObservable<ICollection<MeterMetaData>> RefreshMeterMetadata(string[] accountIds, string cacheKey);
    }
}
