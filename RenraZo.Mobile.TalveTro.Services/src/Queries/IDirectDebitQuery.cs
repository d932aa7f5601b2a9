/*
 * Contract for the direct debit setup of the given account ids, emitted as an observable
 * collection of PaymentMethodAccountSetup, in Get and Refresh forms with matching parameters, plus
 * a busy flag.
 */
using System;
using System.Collections.Generic;
using RenraZo.Customer.Info.Nswag.Client.V4;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public interface IDirectDebitQuery
    {
        bool IsBusy { get; }
        IObservable<ICollection<PaymentMethodAccountSetup>> GetDirectDebitDetails(string[] accountIds, string cacheKey);

        IObservable<ICollection<PaymentMethodAccountSetup>> RefreshDirectDebitDetails(string[] accountIds, string cacheKey);
    }
}
