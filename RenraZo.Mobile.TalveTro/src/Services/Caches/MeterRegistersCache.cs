/*
 * Builds the list of meter registers for the selected site, each with text about its latest
 * reading, and keeps it in a SourceCache keyed by account, meter and register. Load and Refresh
 * run Fetch on the thread pool, which combines a meter metadata query and a meter readings query
 * for the current accounts; both commands are disabled while either query reports busy.
 * Registers_OnNext matches each combined result register by register and writes it to the cache on
 * the main thread with a success notice. Failures clear the cache, set IsInError and send an error
 * notice. Logout and site changes cancel and clear, and a sent reading invokes Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Readings;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Mobile.TalveTro.Services.Queries;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    /// <summary>
    /// The registers of the selected site's meters, each with its last reading, in the pattern of
    /// TariffDetailsCache. A sent reading makes the next load fetch the readings again.
    /// </summary>
    public class MeterRegistersCache : ReactiveObject, IMeterRegistersCache
    {
        /// <summary>
        /// Account "A", meter "M" and register "R" give "A/M/R".
        /// </summary>
        private static readonly Func<SmrRegisterViewModel, string> KeySelector = r => $"{r.AccountNo}/{r.MeterNumber}/{r.RegisterId}";

        private readonly IErrorReporter _errorReporter;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IMeterMetadataQuery _meterMetadataQuery;
        private readonly IMeterDetailsQuery _meterDetailsQuery;
        private readonly IAccountsService _accountsService;
        private readonly IApiErrorHandler _apiErrorHandler;
        private readonly Subject<MeterRegistersDataAvailable> _dataNotifications = new Subject<MeterRegistersDataAvailable>();
        private readonly Subject<MeterRegistersDataError> _dataErrorNotifications = new Subject<MeterRegistersDataError>();

        public IObservable<MeterRegistersDataAvailable> MeterRegistersDataNotifications => _dataNotifications;
        public IObservable<MeterRegistersDataError> MeterRegistersDataErrorNotifications => _dataErrorNotifications;

        public SourceCache<SmrRegisterViewModel, string> MeterRegisters { get; } = new SourceCache<SmrRegisterViewModel, string>(KeySelector);

        [ObservableAsProperty]
        public bool IsBusy { get; }

        [Reactive]
        public bool IsInError { get; set; }

        public ReactiveCommand<Unit, RegisterAndReadings> Load { get; }
        public ReactiveCommand<Unit, RegisterAndReadings> Refresh { get; }
        public ReactiveCommand<Unit, Unit> CancelInFlightQueries { get; }

        public MeterRegistersCache(IErrorReporter errorReporter, ISchedulerProvider schedulerProvider, IMeterMetadataQuery meterMetadataQuery,
            IMeterDetailsQuery meterDetailsQuery, IAccountsService accountsService, ICacheController cacheController, IApiErrorHandler apiErrorHandler)
        {
            _errorReporter = errorReporter;
            _schedulerProvider = schedulerProvider;
            _meterMetadataQuery = meterMetadataQuery;
            _meterDetailsQuery = meterDetailsQuery;
            _accountsService = accountsService;
            _apiErrorHandler = apiErrorHandler;

            // Busy while either of the two queries is, so Load and Refresh wait until both are
            // idle.
            this.WhenAny(x => x._meterMetadataQuery.IsBusy, x => x._meterDetailsQuery.IsBusy, (x, y) => x.Value || y.Value)
                .ObserveOn(_schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.IsBusy, false, _schedulerProvider.MainThread);

            var canLoad = this.WhenAnyValue(x => x.IsBusy).Select(x => !x);

            // Fetch(false) reads stored data; Fetch(true) asks both queries to fetch again.
            Load = ReactiveCommand.CreateFromObservable(() => Fetch(false), canLoad, _schedulerProvider.ThreadPool);
            Load.ThrownExceptions.Subscribe(Registers_OnError);
            Load.Subscribe(Registers_OnNext);

            Refresh = ReactiveCommand.CreateFromObservable(() => Fetch(true), canLoad, _schedulerProvider.ThreadPool);
            Refresh.ThrownExceptions.Subscribe(Registers_OnError);
            Refresh.Subscribe(Registers_OnNext);

            // Executable only while Load or Refresh runs; invoked at any other time it does
            // nothing.
            CancelInFlightQueries = ReactiveCommand.Create(() => { },
                this.WhenAnyObservable(x => x.Load.IsExecuting, x => x.Refresh.IsExecuting, (x, y) => x || y));

            cacheController.ResetUserDataNotifications.ObserveOn(_schedulerProvider.MainThread).Subscribe(_ => Reset());
            cacheController.ResetSiteDataNotifications.ObserveOn(_schedulerProvider.MainThread).Subscribe(_ => Reset());
            // The last readings shown must include the one just sent.
            cacheController.MeterReadingSubmittedNotifications.ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(_ => Observable.Return(Unit.Default).InvokeCommand(Refresh));
        }

        private IObservable<RegisterAndReadings> Fetch(bool refresh)
        {
            var accounts = _accountsService.Accounts;
            // The joined account numbers prefix both cache keys: accounts "A1" and "A2" give
            // "A1-A2-customer-info/meter-metadata" for the metadata.
            var key = string.Join("-", accounts);
            var metadata = refresh
                ? _meterMetadataQuery.RefreshMeterMetadata(accounts, key + "-customer-info/meter-metadata")
                : _meterMetadataQuery.GetMeterMetadata(accounts, key + "-customer-info/meter-metadata");
            // The readings key is the same prefix followed by
            // SharedCacheKeys.ReadingsCacheKeySuffix.
            var readings = refresh
                ? _meterDetailsQuery.RefreshMeterDetails(accounts, false, key + SharedCacheKeys.ReadingsCacheKeySuffix)
                : _meterDetailsQuery.GetMeterDetails(accounts, false, key + SharedCacheKeys.ReadingsCacheKeySuffix);

            // CombineLatest emits only after both streams have produced a value, and again
            // whenever either produces another, so Registers_OnNext may run more than once per
            // command. TakeUntil stops the combined stream when CancelInFlightQueries executes.
            return metadata.CombineLatest(readings, (m, r) => new RegisterAndReadings { MeterMetaData = m, MeterReadings = r })
                .TakeUntil(CancelInFlightQueries);
        }

        private void Reset()
        {
            // Cancelling first stops a fetch for the previous user or site from refilling the
            // cache after the clear.
            Observable.Return(Unit.Default).InvokeCommand(CancelInFlightQueries);
            Clear();
            IsInError = false;
        }

        public void Clear()
        {
            _schedulerProvider.MainThread.Schedule(() => MeterRegisters.Clear());
        }

        private void Registers_OnNext(RegisterAndReadings registerAndReadings)
        {
            try
            {
                // Readings of all accounts are flattened into one list; a null list at either
                // level counts as empty.
                var readings = (registerAndReadings.MeterReadings ?? new List<AccountMeters>())
                    .SelectMany(a => a.Readings ?? new List<MeterReadingHistory>())
                    .ToList();
                var registers = (registerAndReadings.MeterMetaData ?? new List<MeterMetaData>())
                    .SelectMany(meter => (meter.Registers ?? new List<MeterRegister>()).Select(register =>
                    {
                        // The reading with the latest date for this meter serial and register id
                        // wins; if none matches, last is null.
                        var last = readings
                            .Where(r => r.MeterSerialNumber == meter.MeterSerialNumber && r.RegisterId == register.RegisterId)
                            .OrderByDescending(r => r.ReadingDate)
                            .FirstOrDefault();
                        // LastReading uses format "0", which rounds to a whole number, so 1234.6
                        // shows as "1235". With no reading it is null and the message says there
                        // is none; otherwise the date shows as day, short month and year in
                        // Culture.GarrilixCulture.
                        return new SmrRegisterViewModel
                        {
                            AccountNo = meter.AccountNo,
                            MeterNumber = meter.MeterSerialNumber,
                            RegisterId = register.RegisterId,
                            Description = register.Description,
                            LastReading = last?.Reading.ToString("0"),
                            LastReadingMessage = last == null
                                ? "No previous reading"
                                : $"Last reading {last.Reading:0} on {last.ReadingDate.ToString("dd MMM yyyy", Culture.GarrilixCulture)}"
                        };
                    }))
                    .ToList();

                // The mapping runs on the delivering thread; only the cache write, the flag reset
                // and the notice move to the main thread.
                _schedulerProvider.MainThread.Schedule(() =>
                {
                    CacheExtensions.UpdateCache(MeterRegisters, registers, KeySelector);
                    IsInError = false;
                    _dataNotifications.OnNext(new MeterRegistersDataAvailable());
                });
            }
            catch (Exception e)
            {
                // A mapping failure takes the same path as a failed query.
                Registers_OnError(e);
            }
        }

        private void Registers_OnError(Exception e)
        {
            _errorReporter.TrackError(e);
            // The cache is emptied before the handler runs. Whether the handler dealt with the
            // error is carried in the notice, and the error flag is set later on the main thread.
            Clear();
            var handled = _apiErrorHandler.HandleException(e);
            _schedulerProvider.MainThread.Schedule(() => IsInError = true);
            _dataErrorNotifications.OnNext(new MeterRegistersDataError { Handled = handled });
        }
    }
}
