/*
 * Contract that emits one MigrationContentDto per cache key, through Get and Refresh observables,
 * with a busy flag.
 */
using System;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public interface IMigrationContentQuery
    {
        bool IsBusy { get; }
        IObservable<MigrationContentDto> GetContent(string cacheKey);

        IObservable<MigrationContentDto> RefreshContent(string cacheKey);
    }
}
