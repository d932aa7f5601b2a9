/*
 * Exposes the meter registers of one account, taken from a shared registers cache, plus flags
 * derived from them. The constructor turns the cache's busy and error state into busy, success and
 * error properties, and the register count into HidePageIndicator. FilterByAccountNo discards the
 * previous subscriptions and builds four live pipelines for the new account. These give a sorted
 * bound list, the meter serial, a flag for any edited register and a flag for no empty readings.
 * Registers stays null until FilterByAccountNo has run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Pages.Readings;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Services.MeterReading
{
    public class RegistersService : ReactiveObject, IRegistersService
    {
        private readonly IMeterRegistersCache _meterRegistersCache;
        private readonly ISchedulerProvider _schedulerProvider;

        /// <summary>
        /// Assigned by DynamicData's Bind rather than through the setter, so FilterByAccountNo
        /// raises the change notification itself.
        /// </summary>
        private ReadOnlyObservableCollection<SmrRegisterViewModel> _registers;
        /// <summary>
        /// Holds every subscription for the currently filtered account, so all of them can be torn
        /// down together.
        /// </summary>
        private CompositeDisposable _filteredResources;

        public ReadOnlyObservableCollection<SmrRegisterViewModel> Registers
        {
            get => _registers;
            set => this.RaiseAndSetIfChanged(ref _registers, value);
        }

        [Reactive] public string AccountNo { get; set; }

        [Reactive] public string MeterSerialNo { get; set; }

        [Reactive] public string MeterSerialDisplayText { get; set; }

        [Reactive] public bool IsDirtyUpdated { get; set; }

        [Reactive] public bool ReadingIsNotEmpty { get; set; }

        [ObservableAsProperty]
        public bool MeterRegistersIsBusy { get; }

        [ObservableAsProperty]
        public bool MeterRegistersIsSuccess { get; }

        [ObservableAsProperty]
        public bool MeterRegistersIsInError { get; }

        [ObservableAsProperty]
        public bool HidePageIndicator { get; }

        public RegistersService(IMeterRegistersCache meterRegistersCache, ISchedulerProvider schedulerProvider)
        {
            _meterRegistersCache = meterRegistersCache;
            _schedulerProvider = schedulerProvider;

            this.WhenAnyValue(x => x._meterRegistersCache.IsBusy)
                .ObserveOn(schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.MeterRegistersIsBusy, scheduler: schedulerProvider.MainThread);

            // Success requires both not busy and not in error. When busy, success and error are
            // both false; when idle with an error, only MeterRegistersIsInError becomes true.
            this.WhenAny(x => x._meterRegistersCache.IsBusy,
                    y => y._meterRegistersCache.IsInError,
                    (x, y) => x.Value == false
                              && y.Value == false)
                .ToPropertyEx(this, x => x.MeterRegistersIsSuccess, scheduler: _schedulerProvider.MainThread);


            this.WhenAny(x => x._meterRegistersCache.IsBusy,
                    y => y._meterRegistersCache.IsInError,
                    (x, y) => x.Value == false
                              && y.Value)
                .ToPropertyEx(this, x => x.MeterRegistersIsInError, scheduler: schedulerProvider.MainThread);

            // True for zero or one register, for example Count 1 hides and Count 2 shows. Nothing
            // is emitted while Registers is still null.
            this.WhenAny(x => x.Registers.Count, x => x.Value < 2)
                .ToPropertyEx(this, x => x.HidePageIndicator, scheduler: _schedulerProvider.MainThread);
        }


        /// <summary>
        /// A null or empty account number returns early and keeps the previous filter.
        /// ReadingIsNotEmpty is set to true up front, until the empty-reading pipeline publishes
        /// its count.
        /// </summary>
        public void FilterByAccountNo(string accountNo)
        {
            if (string.IsNullOrEmpty(accountNo))
            {
                return;
            }

            AccountNo = accountNo;
            ReadingIsNotEmpty = true;

            // Disposing the old group stops the previous account's pipelines, so they no longer
            // write to these properties.
            _filteredResources?.Dispose();
            _filteredResources = new CompositeDisposable();
            var sortByIdComparer = SortExpressionComparer<SmrRegisterViewModel>
                .Ascending(r => r.Description);

            // Sorts by Description ascending into _registers. DisposeMany disposes registers as
            // they leave the filtered set.
            _filteredResources.Add(_meterRegistersCache.MeterRegisters
                .Connect()
                .Filter(smr => smr.AccountNo == accountNo)
                .Sort(sortByIdComparer)
                .Bind(out _registers)
                .ObserveOn(_schedulerProvider.MainThread)
                .DisposeMany()
                .Subscribe());
            // Needed because Bind replaced the collection without going through the Registers
            // setter.
            this.RaisePropertyChanged(nameof(Registers));


            // AutoRefresh re-emits the collection when any register's MeterNumber changes, so the
            // serial follows edits. This pipeline is not sorted, so "first" follows the cache's
            // order.
            _filteredResources.Add(_meterRegistersCache.MeterRegisters
                .Connect()
                .Filter(smr => smr.AccountNo == accountNo)
                .AutoRefresh(model => model.MeterNumber)
                .ObserveOn(_schedulerProvider.MainThread)
                .ToCollection()
                .Do(UpdateSerial)
                .SubscribeOn(_schedulerProvider.MainThread)
                .Subscribe());

            // DistinctUntilChanged sets IsDirtyUpdated only on changes; for example, dirty counts
            // 0, 1, 2 produce false then true.
            _filteredResources.Add(_meterRegistersCache.MeterRegisters
                .Connect()
                .Filter(smr => smr.AccountNo == accountNo)
                .AutoRefresh(x => x.IsDirty)
                .Filter(x => x.IsDirty)
                .Count()
                .Select(x => x != 0)
                .DistinctUntilChanged()
                .ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(x => IsDirtyUpdated = x));

            // ReadingIsNotEmpty is true only when no register of the account has an empty reading;
            // for example, three registers with one empty give count 1, so the flag is false.
            _filteredResources.Add(_meterRegistersCache.MeterRegisters
                .Connect()
                .Filter(smr => smr.AccountNo == accountNo)
                .AutoRefresh(x => x.IsReadingEmpty)
                .Filter(x => x.IsReadingEmpty)
                .Count()
                .Select(z => z == 0)
                .ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(y => ReadingIsNotEmpty = y));
        }

        /// <summary>
        /// An empty or null collection leaves the previous serial and display text in place.
        /// </summary>
        private void UpdateSerial(IReadOnlyCollection<SmrRegisterViewModel> items)
        {
            if (items?.FirstOrDefault() == null)
            {
                return;
            }

            MeterSerialNo = items.FirstOrDefault()?.MeterNumber;
            MeterSerialDisplayText = "Meter serial no: " + MeterSerialNo;
        }

        /// <summary>
        /// Clears only the serial fields; the current filter subscriptions keep running and may set
        /// them again.
        /// </summary>
        public void SetDefaultValues()
        {
            MeterSerialDisplayText = string.Empty;
            MeterSerialNo = string.Empty;
        }
    }
}
