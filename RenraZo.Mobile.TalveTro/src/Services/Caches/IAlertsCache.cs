/*
 * Contract for the alerts store: the keyed alerts, busy and error flags, success and failure
 * notices, and the commands to load, refresh or cancel a fetch. AlertsCache implements it.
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
    public interface IAlertsCache
    {
        SourceCache<AlertViewModel, Guid> Alerts { get; }

        bool IsBusy { get; }

        bool IsAlertInError { get; }

        IObservable<AlertDataAvailable> AlertDataNotifications { get; }

        IObservable<AlertDataError> AlertDataErrorNotifications { get; }

        ReactiveCommand<Unit, ICollection<Alert>> Load { get; }

        ReactiveCommand<Unit, ICollection<Alert>> Refresh { get; }

        ReactiveCommand<Unit, Unit> CancelInFlightQueries { get; }

        /// <summary>
        /// In AlertsCache this empties Alerts on the main thread.
        /// </summary>
        void Clear();
    }
}
