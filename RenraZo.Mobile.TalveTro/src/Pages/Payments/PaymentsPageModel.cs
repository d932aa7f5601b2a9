/*
 * Loads payment history for the customer's accounts, groups it by month into a keyed cache that is
 * sorted newest first and bound to PaymentHistories, and filters balance-reminder alerts into
 * Notifications. Load and Refresh run the query off the main thread, stop when
 * CancelInFlightQueries fires, and hand their results to PaymentHistory_OnNext or
 * PaymentHistory_OnError. Those handlers push the month groups into the cache on the main thread.
 * The visibility flags are recomputed reactively from the collection counts, the busy states and
 * the error flags. Appearing triggers a one-time load and resumes collection notifications after a
 * delay, disappearing suspends them, and logout or site-switch resets cancel queries and clear the
 * page state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Extensions;
using RenraZo.Mobile.TalveTro.Framework;
using static RenraZo.Mobile.TalveTro.Framework.Culture;
using RenraZo.Mobile.TalveTro.Pages.Dashboard;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Mobile.TalveTro.Services.Configuration;
using RenraZo.Mobile.TalveTro.Services.CustomerAccounts;
using RenraZo.Mobile.TalveTro.Services.Queries;
using RenraZo.Mobile.TalveTro.Services.Shared;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Pages.Payments
{
    public class PaymentsPageModel : ReactiveObject, INavigationAware, IReactiveViewModel
    {
        /// <summary>
        /// Each month group's CacheKey is a deterministic Guid made from its month and year, so
        /// reloading the same month yields the same key and replaces that entry instead of adding a
        /// second one.
        /// </summary>
        private static readonly Func<PaymentHistoryGroupViewModel, Guid> KeySelector = group => group.CacheKey;

        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IPaymentHistoryQuery _paymentHistoryQuery;
        private readonly IAlertsCache _alertsCache;
        private readonly IStateAwareDialogs _dialogs;
        private readonly IAccountsService _accountsService;
        private readonly ICacheController _cacheController;
        private readonly IApiErrorHandler _apiErrorHandler;
        private readonly ISnackbar _snackbar;
        private readonly IAppConfiguration _appConfiguration;
        private readonly IBrowser _browser;
        private readonly AccountBalanceSummaryViewModel _accountBalanceSummaryViewModel;
        private DynamicData.Binding.ObservableCollectionExtended<PaymentHistoryGroupViewModel> _paymentHistories =
            new DynamicData.Binding.ObservableCollectionExtended<PaymentHistoryGroupViewModel>();
        private DynamicData.Binding.ObservableCollectionExtended<AlertViewModel> _notifications =
            new DynamicData.Binding.ObservableCollectionExtended<AlertViewModel>();
        /// <summary>
        /// These hold the IDisposable handles returned by SuspendNotifications while the page is
        /// hidden; disposing them in ObserveCollections resumes change notifications on the bound
        /// collections.
        /// </summary>
        private IDisposable _notificationsUpdatesSuspension;
        private IDisposable _paymentHistoriesUpdatesSuspension;
        private IDisposable _suspendNotificationsTimer;
        /// <summary>
        /// Guards the one-time Load in OnViewAppearing; ClearInMemoryCache resets it so the next
        /// appearance after a logout or site switch loads again.
        /// </summary>
        private bool _hasLoaded;
        private readonly SourceCache<PaymentHistoryGroupViewModel, Guid> _paymentHistoriesCache =
            new SourceCache<PaymentHistoryGroupViewModel, Guid>(KeySelector);

        public string Id => "PaymentsPage";

        [Reactive]
        public bool LoadedHistory { get; set; }

        public DynamicData.Binding.ObservableCollectionExtended<PaymentHistoryGroupViewModel> PaymentHistories
        {
            get => _paymentHistories;
            set => this.RaiseAndSetIfChanged(ref _paymentHistories, value);
        }

        public DynamicData.Binding.ObservableCollectionExtended<AlertViewModel> Notifications
        {
            get => _notifications;
            set => this.RaiseAndSetIfChanged(ref _notifications, value);
        }

        public IDialogPresenter DialogPresenter { get; set; }

        [Reactive]
        public string HeaderCtaIcon { get; set; }

        [Reactive]
        public string HeaderCtaText { get; set; }

        [Reactive]
        public bool HeaderCtaEnabled { get; set; } = true;

        [ObservableAsProperty]
        public bool ShowNotification { get; }

        [ObservableAsProperty]
        public bool ShowHeader { get; }

        [ObservableAsProperty]
        public bool ShowSingleCtaHeader { get; }

        [ObservableAsProperty]
        public bool ShowDoubleCtaHeader { get; }

        [ObservableAsProperty]
        public bool ShowHistory { get; }

        [ObservableAsProperty]
        public bool ShowEmptyHistory { get; }

        public ReactiveCommand<Unit, Unit> HeaderCta { get; protected set; }

        public ReactiveCommand<Unit, Unit> DirectDebit { get; protected set; }

        [ObservableAsProperty]
        public bool IsBusy { get; }

        [Reactive]
        public bool IsInError { get; set; }

        [ObservableAsProperty]
        public bool ShowHistoryError { get; }

        [Reactive]
        public bool IsAlertInError { get; set; }

        [ObservableAsProperty]
        public bool ShowAlertError { get; }

        public ReactiveCommand<Unit, ICollection<PaymentHistory>> Load { get; }

        public ReactiveCommand<Unit, ICollection<PaymentHistory>> Refresh { get; }

        public ReactiveCommand<Unit, Unit> CancelInFlightQueries { get; }

        public PaymentsPageModel(
            IErrorReporter errorReporter,
            IAnalyticsTracker analyticsTracker,
            ISchedulerProvider schedulerProvider,
            IPaymentHistoryQuery paymentHistoryQuery,
            IAlertsCache alertsCache,
            IStateAwareDialogs dialogs,
            IAccountsService accountsService,
            ICacheController cacheController,
            IApiErrorHandler apiErrorHandler,
            ISnackbar snackbar,
            IAppConfiguration appConfiguration,
            IBrowser browser,
            AccountBalanceSummaryViewModel accountBalanceSummaryViewModel)
        {
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _paymentHistoryQuery = paymentHistoryQuery;
            _alertsCache = alertsCache;
            _dialogs = dialogs;
            _accountsService = accountsService;
            _cacheController = cacheController;
            _apiErrorHandler = apiErrorHandler;
            _snackbar = snackbar;
            _appConfiguration = appConfiguration;
            _browser = browser;
            _accountBalanceSummaryViewModel = accountBalanceSummaryViewModel;

            // IsBusy mirrors the query service's busy state and is the canExecute gate for Load
            // and Refresh, so neither command can start while the query reports busy.
            this.WhenAnyValue(x => x._paymentHistoryQuery.IsBusy)
                .ObserveOn(schedulerProvider.MainThread)
                .ToPropertyEx(this, x => x.IsBusy, scheduler: _schedulerProvider.MainThread);

            HeaderCta = ReactiveCommand.CreateFromTask(_ => OnMakePayment(), outputScheduler: _schedulerProvider.MainThread);
            HeaderCta.ThrownExceptions.Subscribe(errorReporter.TrackError);

            DirectDebit = ReactiveCommand.Create(OnDirectDebit, outputScheduler: _schedulerProvider.MainThread);
            DirectDebit.ThrownExceptions.Subscribe(errorReporter.TrackError);

            this.WhenAny(x => x.PaymentHistories.Count, x => x.Value > 0)
                .ToPropertyEx(this, x => x.ShowHistory, scheduler: _schedulerProvider.MainThread);

            // The factory lambda runs only when the command executes, so it can read
            // CancelInFlightQueries even though that property is assigned further down; TakeUntil
            // completes the query observable as soon as the cancel command emits, so no later
            // results reach PaymentHistory_OnNext.
            Load = ReactiveCommand.CreateFromObservable(
                () => _paymentHistoryQuery
                    .GetPaymentHistory(_accountsService.Accounts, HistoryToShow2.Twelve, GetCacheKey())
                    .TakeUntil(
                        CancelInFlightQueries
                    ),
                this.WhenAnyValue(x => x.IsBusy)
                    .Select(x => !x),
                _schedulerProvider.ThreadPool);
            // Errors and results are delivered on the thread-pool output scheduler, which is why
            // UpdateHistory moves its cache mutation onto the main thread.
            Load.ThrownExceptions.Subscribe(PaymentHistory_OnError);
            Load.Subscribe(PaymentHistory_OnNext);

            Refresh = ReactiveCommand.CreateFromObservable(
                () => _paymentHistoryQuery
                    .RefreshPaymentHistory(_accountsService.Accounts, HistoryToShow2.Twelve, GetCacheKey())
                    .TakeUntil(
                        CancelInFlightQueries
                    ),
                this.WhenAnyValue(x => x.IsBusy)
                    .Select(x => !x),
                _schedulerProvider.ThreadPool);
            Refresh.ThrownExceptions.Subscribe(PaymentHistory_OnError);
            Refresh.Subscribe(PaymentHistory_OnNext);
            // The cancel command can execute only while Load or Refresh is executing;
            // InvokeCommand checks canExecute, so invoking it when both are idle does nothing.
            CancelInFlightQueries = ReactiveCommand.Create(() => { },
                this.WhenAnyObservable(
                    x => x.Load.IsExecuting,
                    x => x.Refresh.IsExecuting,
                    (x, y) => x || y));

            // The sort parses each group's PaymentDate text back into a DateTime, so it relies on
            // UpdateHistory producing exactly a full month name, a space and a four-digit year in
            // GarrilixCulture; any other format would make ParseExact throw while sorting.
            var historySortExpression = SortExpressionComparer<PaymentHistoryGroupViewModel>.Descending(p => 
                DateTime.ParseExact(p.PaymentDate, @"MMMM yyyy", GarrilixCulture.DateTimeFormat));

            // Cache changes are sorted and applied to the _paymentHistories instance itself, and
            // DisposeMany disposes groups removed from the cache; assigning a new collection
            // through the PaymentHistories setter would leave this binding attached to the old
            // instance.
            _paymentHistoriesCache.Connect()
                .Sort(historySortExpression)
                .Bind(_paymentHistories)
                .ObserveOn(schedulerProvider.MainThread)
                .DisposeMany()
                .Subscribe();

            this.WhenAny(x => x.PaymentHistories.Count, x => x.Value > 0)
                .ToPropertyEx(this, x => x.ShowHistory, scheduler: _schedulerProvider.MainThread);

            // Empty history is shown only after a load has completed and produced no groups, not
            // while the first load is still pending.
            this.WhenAny(x => x.LoadedHistory, y => y.PaymentHistories.Count, (x, y) => x.Value && !(y.Value > 0))
                .ToPropertyEx(this, x => x.ShowEmptyHistory, scheduler: _schedulerProvider.MainThread);

            // The history error view needs an error, no groups and no running query; when older
            // groups are still displayed, the failure is reported by PaymentHistory_OnError's
            // snackbar instead.
            this.WhenAny(x => x.IsInError, y => y.PaymentHistories.Count, z => z.IsBusy, (x, y, z) => x.Value && y.Value <= 0 && !z.Value)
                .ToPropertyEx(this, x => x.ShowHistoryError, scheduler: _schedulerProvider.MainThread);

            // Only alerts of type BalanceReminder reach Notifications, and alerts removed from the
            // alerts cache are disposed by DisposeMany.
            alertsCache.Alerts.Connect()
                .Filter(a => a.AlertType == AlertType.BalanceReminder)
                .Bind(_notifications)
                .ObserveOn(schedulerProvider.MainThread)
                .DisposeMany()
                .Subscribe();

            this.WhenAny(x => x.Notifications.Count, x => x.Value > 0)
                .ToPropertyEx(this, x => x.ShowNotification, scheduler: _schedulerProvider.MainThread);

            // The header needs at least one notification and a balance summary that is not busy.
            // The two lines below split it by IsDirectDebitEnabled, so whenever ShowHeader is true
            // exactly one of ShowSingleCtaHeader and ShowDoubleCtaHeader is true.
            this.WhenAnyValue(x => x.ShowNotification, y => y._accountBalanceSummaryViewModel.IsBusy, (x, y) => x && !y)
                .ToPropertyEx(this, x => x.ShowHeader, scheduler: _schedulerProvider.MainThread);

            this.WhenAnyValue(x => x.ShowHeader, y => y._accountBalanceSummaryViewModel.IsDirectDebitEnabled, (x, y) => x && !y)
                .ToPropertyEx(this, x => x.ShowSingleCtaHeader, scheduler: _schedulerProvider.MainThread);

            this.WhenAnyValue(x => x.ShowHeader, y => y._accountBalanceSummaryViewModel.IsDirectDebitEnabled, (x, y) => x && y)
                .ToPropertyEx(this, x => x.ShowDoubleCtaHeader, scheduler: _schedulerProvider.MainThread);

            this.WhenAny(x => x.IsAlertInError, y => y.Notifications.Count, z => z._alertsCache.IsBusy, (x, y, z) => x.Value && y.Value <= 0 && !z.Value)
                .ToPropertyEx(this, x => x.ShowAlertError, scheduler: _schedulerProvider.MainThread);


            // These two streams set and clear IsAlertInError, which feeds ShowAlertError together
            // with the notification count and the alerts cache's busy state.
            alertsCache.AlertDataErrorNotifications
                .ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(OnAlertDataError);
            alertsCache.AlertDataNotifications
                .ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(OnAlertDataAvailable);

            HeaderCtaIcon = "make_payment";
            HeaderCtaText = "Make a payment";

            _cacheController.ResetUserDataNotifications
                .ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(CacheEvents_OnLogout);

            _cacheController.ResetSiteDataNotifications
                .ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(CacheEvents_OnSwitchSite);
        }

        private void CacheEvents_OnLogout(ResetUserData resetUserData)
        {
            // The cancel runs before the clear so that a running query is completed by TakeUntil
            // and delivers no further results into the cache that is being emptied.
            Observable.Return(Unit.Default).InvokeCommand(CancelInFlightQueries);
            ClearInMemoryCache();
        }

        private void CacheEvents_OnSwitchSite(ResetSiteData resetSiteData)
        {
            Observable.Return(Unit.Default).InvokeCommand(CancelInFlightQueries);
            ClearInMemoryCache();
        }

        private void ClearInMemoryCache()
        {
            // The reset is scheduled on the main thread because clearing the cache changes the
            // bound PaymentHistories collection and the flags the view reads.
            _schedulerProvider.MainThread.Schedule(() =>
            {
                _paymentHistoriesCache.Clear();
                LoadedHistory = false;
                IsInError = false;
                IsAlertInError = false;
                _hasLoaded = false;
            });
        }

        private void OnAlertDataError(AlertDataError alertDataError)
        {
            IsAlertInError = true;
        }

        private void OnAlertDataAvailable(AlertDataAvailable alertDataAvailable)
        {
            IsAlertInError = false;
        }

        private async Task OnMakePayment()
        {
            _analyticsTracker.TrackEvent("Payments_MakePaymentClicked");

            // The browser opens only when NetworkAccess is exactly Internet; every other state
            // shows the internet-required dialog instead.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await InternetConnectionHelper.ShowInternetRequired(_dialogs);
            }
            else
            {
                // The configured payment URL is used as the base and its query string is replaced
                // by the configured query before the page opens in the external browser.
                var builder = new UriBuilder(_appConfiguration.MakeAPaymentUrl)
                {
                    Query = _appConfiguration.MakeAPaymentQuery
                };

                await _browser.OpenAsync(builder.Uri, BrowserLaunchMode.External);
            }
        }

        private void OnDirectDebit()
        {
            // Forwards to the balance summary's DirectDebit command with "Payments" as its
            // parameter; InvokeCommand skips the call when that command cannot execute.
            Observable.Return("Payments").InvokeCommand(_accountBalanceSummaryViewModel.DirectDebit);
        }

        private void ObserveCollections()
        {
            // The pending resume timer is disposed first, then the suspension handles; disposing
            // them resumes notifications on both bound collections.
            _suspendNotificationsTimer?.Dispose();
            _notificationsUpdatesSuspension?.Dispose();
            _paymentHistoriesUpdatesSuspension?.Dispose();
        }

        private void DisconnectCollections()
        {
            // Disposing the timer stops a resume scheduled by OnViewAppearing from firing after
            // the page has already disappeared, which would undo the suspension made below.
            _suspendNotificationsTimer?.Dispose();

            _notificationsUpdatesSuspension = Notifications.SuspendNotifications();
            _paymentHistoriesUpdatesSuspension = PaymentHistories.SuspendNotifications();
        }

        public Task OnViewAppearing()
        {
            _analyticsTracker.TrackEvent("Payments_ViewPage");

            // The flag is set before Load runs. A Load that InvokeCommand skips because the query
            // is busy is therefore not retried on later appearances until ClearInMemoryCache
            // resets the flag.
            if (!_hasLoaded)
            {
                _hasLoaded = true;
                Observable.Return(Unit.Default).InvokeCommand(Load);
            }

            // Collection notifications stay suspended for 700 milliseconds after the page appears;
            // the timer result is observed on the main thread before ObserveCollections resumes
            // them.
            var time = TimeSpan.FromMilliseconds(700);

            _suspendNotificationsTimer = Observable
                .Timer(time)
                .ObserveOn(_schedulerProvider.MainThread)
                .Subscribe(x => ObserveCollections());

            return Task.CompletedTask;
        }

        public Task OnViewDisappearing()
        {
            DisconnectCollections();

            return Task.CompletedTask;
        }

        private string GetCacheKey()
        {
            // Builds the query cache key from the string form of each account, joined with "-":
            // accounts "A" and "B" give "A-B-customer-info/payment-history", and no accounts give
            // "-customer-info/payment-history".
            return $"{string.Join("-", _accountsService.Accounts)}-customer-info/payment-history";
        }

        private void PaymentHistory_OnNext(ICollection<PaymentHistory> payments)
        {
            // Exceptions raised while grouping, such as a payment with a null PaymentDate, are
            // routed to the same error path as a failed query.
            try
            {
                UpdateHistory(payments);
                _hasLoaded = true;
            }
            catch (Exception e)
            {
                PaymentHistory_OnError(e);
            }
        }

        private void UpdateHistory(ICollection<PaymentHistory> payments)
        {
            // Payments are ordered newest first and grouped by (year, month). Each group's key is
            // built from the month number followed by the year, and its label is the culture's
            // month name followed by the year, which is the text the sort comparer parses back. A
            // null ServiceType becomes 0, and each payment date is formatted as day, short month
            // name and year.
            var results = payments
                .OrderByDescending(p => p.PaymentDate)
                .GroupBy(x =>
                {
                    // A null PaymentDate throws here, which aborts the whole update;
                    // PaymentHistory_OnNext catches it and reports it as a history error.
                    var date = x.PaymentDate ?? throw new NullReferenceException($"'{nameof(PaymentHistory.PaymentDate)}' on '{nameof(PaymentHistory)}' was not expected to be null.");
                    return Tuple.Create(date.Year, date.Month);
                },
                    (key, g) => new PaymentHistoryGroupViewModel
                    {
                        CacheKey = GuidUtility.GetDeterministicGuid($"{key.Item2}{key.Item1}"),
                        PaymentDate = $"{GarrilixCulture.DateTimeFormat.GetMonthName(key.Item2)} {key.Item1}",
                        Payments = new ObservableCollection<PaymentHistoryViewModel>(
                            g.Select(payment => new PaymentHistoryViewModel
                            {
                                AccountNo = payment.AccountNo,
                                ServiceType = payment.ServiceType ?? 0,
                                PaymentAmount = payment.PaymentAmount,
                                PaymentDate = payment.PaymentDate.Value.ToString("dd MMM yyyy", GarrilixCulture.DateTimeFormat),
                                PaymentMethod = payment.PaymentMethod,
                                PaymentMedium = payment.PaymentMedium
                            })
                        )
                    }).ToList();

            // The grouping work runs on the calling thread, and only the cache mutation is moved
            // to the main thread, where the bound collection changes.
            _schedulerProvider.MainThread.Schedule(_ =>
            {
                _paymentHistoriesCache.UpdateCache(results, KeySelector);
                // LoadedHistory is set after the cache update in the same main-thread step, so
                // ShowEmptyHistory is evaluated against the new group count rather than the old
                // one.
                LoadedHistory = true;
            });
        }

        private void PaymentHistory_OnError(Exception e)
        {
            // The API error handler is asked first whether it handled the exception, and the error
            // is tracked either way before IsInError is set.
            var exceptionHandled = _apiErrorHandler.HandleException(e);
            _errorReporter.TrackError(e);

            IsInError = true;

            // When the history error view is already showing, no snackbar is added; otherwise the
            // snackbar appears only for exceptions the API error handler did not handle.
            if (ShowHistoryError)
            {
                return;
            }

            if (!exceptionHandled)
            {
                _snackbar.ShowMessage("We couldn't refresh your payment history", 5);
            }
        }
    }
}
