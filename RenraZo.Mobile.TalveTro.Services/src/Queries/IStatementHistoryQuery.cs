/*
 * Contract for the accounts' Bill list as Get and Refresh observables under a cache key, plus a
 * download of one bill's content as a byte array, chosen by one account id and one bill id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RenraZo.Customer.Info.Nswag.Client.V4;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public interface IStatementHistoryQuery
    {
        bool IsBusy { get; }
        IObservable<ICollection<Bill>> GetStatementHistory(string[] accountIds, string cacheKey);

        IObservable<ICollection<Bill>> RefreshStatementHistory(string[] accountIds, string cacheKey);

        Task<byte[]> DownloadBill(string accountId, string billId);
    }
}
