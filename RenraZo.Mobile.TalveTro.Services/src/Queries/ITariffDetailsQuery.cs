/*
 * Contract for tariff details as an observable collection of TaiffDetailSetup for the given
 * account ids, in Get and Refresh forms with a busy flag.
 */
using System;
using System.Collections.Generic;
using RenraZo.Customer.Info.Nswag.Client.V4;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public interface ITariffDetailsQuery
    {
        bool IsBusy { get; }
        IObservable<ICollection<TaiffDetailSetup>> GetTariffDetails(string[] accountIds, string cacheKey);

        IObservable<ICollection<TaiffDetailSetup>> RefreshTariffDetails(string[] accountIds, string cacheKey);
    }
}
