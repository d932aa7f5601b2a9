/*
 * Provides account balances as observables for a set of account ids and a cache key. Get and
 * Refresh share that signature, and IsBusy reports ongoing work.
 */
namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    using Customer.Info.Nswag.Client.V4;
    using System;
    using System.Collections.Generic;

    public interface IAccountBalancesQuery
    {
        bool IsBusy { get; }
        IObservable<ICollection<Balance>> GetAccountBalances(string[] accountIds, string cacheKey);

        IObservable<ICollection<Balance>> RefreshAccountBalances(string[] accountIds, string cacheKey);
    }
}
