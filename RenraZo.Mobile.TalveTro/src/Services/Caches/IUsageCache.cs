using System;
using System.Collections.Generic;
using DynamicData;
using ReactiveUI;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Pages.Usage;

namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    public interface IUsageCache
    {
        SourceCache<MonthlyUsageViewModel, Guid> Usage { get; }

        bool IsBusy { get; }

        /// <summary>
        /// True when the smart meters sent use for this month or the last one.
        /// </summary>
        bool SmartUsageHasReceivedRecentData { get; }

        IObservable<UsageDataAvailable> UsageDataNotifications { get; }

        IObservable<UsageDataError> UsageDataErrorNotifications { get; }

        /// <summary>
        /// Both take the smart account numbers of the selected site.
        /// </summary>
        ReactiveCommand<string[], ICollection<AccountMeters>> Load { get; }

        ReactiveCommand<string[], ICollection<AccountMeters>> Refresh { get; }

        ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CancelInFlightQueries { get; }

        void Clear();
    }
}
