/*
 * Loads the meter reading history for the accounts picked by HistoryAccounts through the
 * meter-details query, groups it by calendar day with the newest day first, and binds
 * meter-reminder alerts from the alerts cache beside it. Load and Refresh both send a successful
 * result to OnReadings and a failure to OnError. The Show flags are worked out from LoadedHistory,
 * IsInError, the two collection counts and the query's busy state, so the view binds only to those
 * flags. Resets from the cache controller empty the page, and a submitted reading starts Refresh.
 * The header button opens the reading page or an account selector, depending on how many accounts
 * the reminders name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Extensions;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Services;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Mobile.TalveTro.Services.Queries;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using static RenraZo.Mobile.TalveTro.Framework.Culture;

namespace RenraZo.Mobile.TalveTro.Pages.Readings
{
    /// <summary>
    /// One row of the history; ReadingDate shows the day, a short month name and a four-digit year
    /// in GarrilixCulture.
    /// </summary>
    public class MeterReadingViewModel
    {
        public string Title { get; set; }
        public DateTimeOffset Date { get; set; }
        public string ReadingDate => Date.ToString("dd MMM yyyy", GarrilixCulture);
        public bool IsEstimated { get; set; }
        public string MeterReading1 { get; set; }
        /// <summary>
        /// Spoken text joins the title, date and reading, and adds ", estimated" only when
        /// IsEstimated is true.
        /// </summary>
        public string ReadingHistoryVoiceOverText => $"{Title}, {ReadingDate}, {MeterReading1}{(IsEstimated ? ", estimated" : string.Empty)}";
    }

    /// <summary>
    /// The readings taken on one day.
    /// </summary>
    public class MeterReadingGroupViewModel
    {
        /// <summary>
        /// Holds the calendar day used as the group key; ReadingDate writes the month out in full,
        /// unlike the row's short form.
        /// </summary>
        public DateTime Date { get; set; }
        public string ReadingDate => Date.ToString("dd MMMM yyyy", GarrilixCulture);
        public IList<MeterReadingViewModel> Readings { get; set; }
    }

    /// <summary>
    /// The reading history of the selected site's meters, newest day first, with the meter
    /// reading reminders above it; in the family of PaymentsPageModel and StatementsPageModel.
    /// </summary>
    public class ReadingsPageModel : ReactiveViewModel, INavigationAware
    {
        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IMeterDetailsQuery _meterDetailsQuery;
        private readonly IAccountsService _accountsService;
        private readonly IApiErrorHandler _apiErrorHandler;
        private readonly IAlertsCache _alertsCache;
        private readonly IView _navigationService;
        private readonly IStateAwarePopups _stateAwarePopups;
        private readonly IServiceLocator _serviceLocator;
        /// <summary>
        /// Filled only by the DynamicData binding set up in the constructor;
        /// SubmitMeterReadingAsync reads the reminder accounts from it.
        /// </summary>
        private readonly ObservableCollectionExtended<AlertViewModel> _notifications = new ObservableCollectionExtended<AlertViewModel>();

        public ObservableCollectionExtended<MeterReadingGroupViewModel> MeterReadings { get; } = new ObservableCollectionExtended<MeterReadingGroupViewModel>();
        public ObservableCollectionExtended<AlertViewModel> Notifications => _notifications;
        public string HeaderCtaIcon => "readings_icon";
        public string HeaderCtaText => "Submit a meter reading";
        public bool HeaderCtaEnabled => true;

        /// <summary>
        /// True after any successful load and false again after Clear, so an unloaded page can be
        /// told apart from a loaded history that is empty.
        /// </summary>
        [Reactive] public bool LoadedHistory { get; set; }
        [Reactive] public bool IsInError { get; set; }
        [ObservableAsProperty] public bool IsRefreshing { get; }
        [ObservableAsProperty] public bool ShowHeader { get; }
        [ObservableAsProperty] public bool ShowHistory { get; }
        [ObservableAsProperty] public bool ShowEmptyHistory { get; }
        [ObservableAsProperty] public bool ShowHistoryError { get; }
        [ObservableAsProperty] public bool ShowAlertError { get; }

        public ReactiveCommand<Unit, ICollection<AccountMeters>> Load { get; }
        public ReactiveCommand<Unit, ICollection<AccountMeters>> Refresh { get; }
        public ReactiveCommand<Unit, Unit> HeaderCta { get; }

        public ReadingsPageModel(IErrorReporter errorReporter, IAnalyticsTracker analyticsTracker, ISchedulerProvider schedulerProvider,
            IMeterDetailsQuery meterDetailsQuery, IAccountsService accountsService, IAlertsCache alertsCache, ICacheController cacheController,
            IApiErrorHandler apiErrorHandler, IView navigationService, IStateAwarePopups stateAwarePopups, IServiceLocator serviceLocator = null)
        {
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _meterDetailsQuery = meterDetailsQuery;
            _accountsService = accountsService;
            _apiErrorHandler = apiErrorHandler;
            _alertsCache = alertsCache;
            _navigationService = navigationService;
            _stateAwarePopups = stateAwarePopups;
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;

            // Load and Refresh share this gate, so neither can start while the meter-details query
            // reports itself busy.
            var canLoad = this.WhenAnyValue(x => x._meterDetailsQuery.IsBusy).Select(x => !x);
            // HistoryAccounts and the cache key are read each time the command runs, so a change
            // of accounts also changes the key it asks for.
            Load = ReactiveCommand.CreateFromObservable(() =>
                _meterDetailsQuery.GetMeterDetails(HistoryAccounts, false, GetCacheKey()), canLoad, _schedulerProvider.MainThread);
            // Both commands hand their result to OnReadings, which replaces the whole list.
            Load.Subscribe(OnReadings);
            Load.ThrownExceptions.Subscribe(OnError);
            Refresh = ReactiveCommand.CreateFromObservable(() =>
                _meterDetailsQuery.RefreshMeterDetails(HistoryAccounts, false, GetCacheKey()), canLoad, _schedulerProvider.MainThread);
            Refresh.Subscribe(OnReadings);
            Refresh.ThrownExceptions.Subscribe(OnError);
            HeaderCta = ReactiveCommand.CreateFromTask(SubmitMeterReadingAsync, outputScheduler: _schedulerProvider.MainThread);
            HeaderCta.ThrownExceptions.Subscribe(errorReporter.TrackError);

            // Keeps _notifications in step with the cache, holding only meter reminders, and
            // applies each change on the main thread because the collection is bound to the view.
            alertsCache.Alerts.Connect()
                .Filter(a => a.AlertType == AlertType.MeterReminder)
                .ObserveOn(_schedulerProvider.MainThread)
                .Bind(_notifications)
                .Subscribe();

            this.WhenAnyValue(x => x._meterDetailsQuery.IsBusy)
                .ToPropertyEx(this, x => x.IsRefreshing, false, _schedulerProvider.MainThread);
            this.WhenAnyValue(x => x._notifications.Count, count => count > 0)
                .ToPropertyEx(this, x => x.ShowHeader, false, _schedulerProvider.MainThread);
            this.WhenAnyValue(x => x.MeterReadings.Count, count => count > 0)
                .ToPropertyEx(this, x => x.ShowHistory, false, _schedulerProvider.MainThread);
            // Example: loaded true and count 0 gives true. Before the first load, loaded is false,
            // so an empty list shows no empty-history message.
            this.WhenAnyValue(x => x.LoadedHistory, x => x.MeterReadings.Count, (loaded, count) => loaded && count == 0)
                .ToPropertyEx(this, x => x.ShowEmptyHistory, false, _schedulerProvider.MainThread);
            // Example: error true, count 3 and not busy gives false. A failed refresh therefore
            // leaves the older readings on screen, and the error shows only when there is nothing
            // else to show and no request is running.
            this.WhenAnyValue(x => x.IsInError, x => x.MeterReadings.Count, x => x.IsRefreshing, (error, count, busy) => error && count == 0 && !busy)
                .ToPropertyEx(this, x => x.ShowHistoryError, false, _schedulerProvider.MainThread);
            // Same rule for reminders: the alert error shows only when the cache reports an error
            // and no reminder is bound.
            this.WhenAnyValue(x => x._alertsCache.IsAlertInError, x => x._notifications.Count, (error, count) => error && count == 0)
                .ToPropertyEx(this, x => x.ShowAlertError, false, _schedulerProvider.MainThread);

            // A user or site data reset empties the history and its flags, so the previous
            // account's readings are not shown and the next appearance loads again.
            cacheController.ResetUserDataNotifications.ObserveOn(_schedulerProvider.MainThread).Subscribe(_ => Clear());
            cacheController.ResetSiteDataNotifications.ObserveOn(_schedulerProvider.MainThread).Subscribe(_ => Clear());
            // A reading just sent belongs in the history.
            cacheController.MeterReadingSubmittedNotifications.ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(_ => Observable.Return(Unit.Default).InvokeCommand(Refresh));
        }

        // Beside smart meters, the history is that of the meters read by hand, the segment's fuel.
        private string[] HistoryAccounts => _accountsService.EnergyUsage == EnergyUsageTypes.Both
            ? _accountsService.ActiveLegacyAccounts.Select(a => a.AccountNo).ToArray()
            : _accountsService.Accounts;

        /// <summary>
        /// Example: accounts "A1" and "B2" give "A1-B2" followed by the suffix. The order of
        /// HistoryAccounts matters, because the same accounts in another order give another key.
        /// </summary>
        private string GetCacheKey() => string.Join("-", HistoryAccounts) + SharedCacheKeys.ReadingsCacheKeySuffix;

        /// <summary>
        /// Every appearance logs the page view and invokes Load. InvokeCommand skips the call while
        /// canLoad is false.
        /// </summary>
        public Task OnViewAppearing()
        {
            _analyticsTracker.TrackEvent("Readings_ViewPage");
            Observable.Return(Unit.Default).InvokeCommand(Load);
            return Task.CompletedTask;
        }

        public Task OnViewDisappearing() => Task.CompletedTask;

        /// <summary>
        /// As the dashboard's reminder does: the one account the reminders name goes straight to
        /// the reading page, otherwise the user picks one first.
        /// </summary>
        private async Task SubmitMeterReadingAsync()
        {
            _analyticsTracker.TrackEvent("Readings_Alert_SubmitReadingClicked");
            var accounts = _notifications.SelectMany(n => n.Accounts ?? Enumerable.Empty<string>()).Distinct().ToList();
            if (accounts.Count != 1)
            {
                await _stateAwarePopups.PushAsync("AccountSelectorPopUp", true);
                return;
            }

            var pageModel = _serviceLocator.GetInstance<SubmitMeterReadingPageModel>();
            pageModel.AccountNo = accounts[0];
            await _navigationService.PushModal(pageModel);
        }

        /// <summary>
        /// Also clears IsInError, so no error panel stays up for data that has been wiped.
        /// </summary>
        private void Clear()
        {
            MeterReadings.Clear();
            LoadedHistory = false;
            IsInError = false;
        }

        private void OnReadings(ICollection<AccountMeters> accounts)
        {
            // Readings of every account are flattened, with a null list counted as empty. Each
            // reading is written with no decimals, so 1234.6 shows as "1235". Rows are grouped by
            // the date part of ReadingDate in its own offset, and the newest day comes first.
            // Within a day, rows keep the order the query returned them in.
            var groups = accounts
                .SelectMany(a => (a.Readings ?? new List<MeterReadingHistory>()).Select(r => new MeterReadingViewModel
                {
                    Title = ReadingTitle(a.ServiceType, r.Description),
                    Date = r.ReadingDate,
                    IsEstimated = r.IsEstimated,
                    MeterReading1 = r.Reading.ToString("0")
                }))
                .GroupBy(r => r.Date.Date)
                .OrderByDescending(g => g.Key)
                .Select(g => new MeterReadingGroupViewModel { Date = g.Key, Readings = g.ToList() })
                .ToList();

            // Suspending notifications lets the clear and the add reach bindings as one batched
            // change instead of one per item.
            using (MeterReadings.SuspendNotifications())
            {
                MeterReadings.Clear();
                MeterReadings.AddRange(groups);
            }
            // Success clears any earlier error, so ShowHistoryError goes false.
            LoadedHistory = true;
            IsInError = false;
        }

        // A register named after its fuel (the gas meter's "Gas") is not named twice.
        private static string ReadingTitle(ServiceType? serviceType, string register)
        {
            // A missing service type is shown under Unknown's display name.
            var service = (serviceType ?? ServiceType.Unknown).GetDisplayName();
            // Example: service "Gas" with register "Gas" gives "Gas". With register "Day" it gives
            // "Gas Day". A null register gives "Gas " trimmed to "Gas".
            return register == service ? service : $"{service} {register}".Trim();
        }

        /// <summary>
        /// The readings on screen are kept. Setting IsInError only shows the error panel when there
        /// is no history, and the handler's bool result is not used here.
        /// </summary>
        private void OnError(Exception e)
        {
            _errorReporter.TrackError(e);
            _apiErrorHandler.HandleException(e);
            IsInError = true;
        }
    }
}
