/*
 * Contract for reading the customer's sites as an observable collection of Site, under a
 * caller-given cache key, in a Get and a Refresh form, with a busy flag.
 */
using System;
using System.Collections.Generic;
using RenraZo.Customer.Info.Nswag.Client.V4;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public interface ICustomerSitesQuery
    {
        bool IsBusy { get; }
        IObservable<ICollection<Site>> GetSites(string cacheKey);

        IObservable<ICollection<Site>> RefreshSites(string cacheKey);
    }
}
