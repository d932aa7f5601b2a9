/*
 * Contract for the migration content store: in-progress screens keyed by screen id, the content
 * model, a busy flag, success and failure notices, and commands to load, refresh or cancel. Unlike
 * the other caches here, it exposes a settable HasActivated flag and no Clear.
 */
using System;
using System.Reactive;
using DynamicData;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Pages.Migration;
using RenraZo.Mobile.TalveTro.Services.Queries;

namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    public interface IMigrationContentCache
    {
        SourceCache<MigrationInProgressViewModel, MigrationInProgressScreenId> InProgressViews { get; }

        bool HasActivated { get; set; }

        bool IsBusy { get; }

        MigrationContent Content { get; }

        IObservable<MigrationContentAvailable> MigrationContentNotifications { get; }

        IObservable<MigrationContentError> MigrationContentErrorNotifications { get; }

        ReactiveCommand<Unit, MigrationContentDto> Load { get; }

        ReactiveCommand<Unit, MigrationContentDto> Refresh { get; }

        ReactiveCommand<Unit, Unit> CancelInFlightQueries { get; }
    }
}
