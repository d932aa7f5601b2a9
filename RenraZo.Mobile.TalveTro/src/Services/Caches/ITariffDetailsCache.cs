/*
 * Contract for the tariff details store, shaped like IAlertsCache: rows keyed by GUID, busy and
 * error flags, success and failure notices, load, refresh and cancel commands, and Clear. The
 * commands return the TaiffDetailSetup collection.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using DynamicData;
using ReactiveUI;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Pages.Shared;

namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    public interface ITariffDetailsCache
    {
        SourceCache<TariffDetailsViewModel, Guid> TariffDetails { get; }

        bool IsBusy { get; }

        bool IsTariffInError { get; }

        IObservable<TariffDetailsDataAvailable> TariffDetailsDataNotifications { get; }

        IObservable<TariffDetailsDataError> TariffDetailsDataErrorNotifications { get; }

        ReactiveCommand<Unit, ICollection<TaiffDetailSetup>> Load { get; }

        ReactiveCommand<Unit, ICollection<TaiffDetailSetup>> Refresh { get; }

        ReactiveCommand<Unit, Unit> CancelInFlightQueries { get; }

        void Clear();
    }
}
