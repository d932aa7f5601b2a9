/*
 * Contract for the meter-register store: registers keyed by text, busy and error flags, success
 * and failure notices, and commands to load, refresh or cancel. In MeterRegistersCache the key
 * parts are joined with slashes, as in "A/M/R".
 */
using System.Reactive;
using DynamicData;
using ReactiveUI;
using RenraZo.Mobile.TalveTro.Pages.Readings;

namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    public interface IMeterRegistersCache
    {
        /// <summary>
        /// Keyed by account, meter and register.
        /// </summary>
        SourceCache<SmrRegisterViewModel, string> MeterRegisters { get; }

        bool IsBusy { get; }

        bool IsInError { get; }

        System.IObservable<MeterRegistersDataAvailable> MeterRegistersDataNotifications { get; }

        System.IObservable<MeterRegistersDataError> MeterRegistersDataErrorNotifications { get; }

        ReactiveCommand<Unit, RegisterAndReadings> Load { get; }

        ReactiveCommand<Unit, RegisterAndReadings> Refresh { get; }

        ReactiveCommand<Unit, Unit> CancelInFlightQueries { get; }

        void Clear();
    }
}
