/*
 * Contract for the accounts' PaymentHistory entries, filtered by a HistoryToShow2 value and
 * emitted as an observable collection, in Get and Refresh forms with a busy flag.
 */
using System;
using System.Collections.Generic;
using RenraZo.Customer.Info.Nswag.Client.V4;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public interface IPaymentHistoryQuery
    {
        bool IsBusy { get; }
        IObservable<ICollection<PaymentHistory>> GetPaymentHistory(string[] accountIds, HistoryToShow2 historyToShow, string cacheKey);

        IObservable<ICollection<PaymentHistory>> RefreshPaymentHistory(string[] accountIds, HistoryToShow2 historyToShow, string cacheKey);
    }
}
