/*
 * Contract for the app-wide content store: the loaded texts, a busy flag, success and failure
 * notices, and load and refresh commands. It has neither a cancel command nor Clear.
 */
using System;
using System.Reactive;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Services.Queries.UnsupportedApi;

namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    public interface IAppContentCache
    {
        /// <summary>
        /// Null until the content has loaded once.
        /// </summary>
        AppContent Content { get; }

        bool IsBusy { get; }

        IObservable<AppContentAvailable> AppContentNotifications { get; }

        IObservable<AppContentError> AppContentErrorNotifications { get; }

        ReactiveCommand<Unit, AppContentDto> Load { get; }

        ReactiveCommand<Unit, AppContentDto> Refresh { get; }
    }
}
