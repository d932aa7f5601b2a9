/*
 * Exposes the tariff details cache to a page: the cache's change stream is bound on the
 * main-thread scheduler into Tariffs, the cache's busy state is mirrored as IsBusy, and ShowTariff
 * is true while Tariffs holds at least one item. ViewTariffDetails records an analytics event,
 * resolves a TariffDetailsPageModel from the service locator and pushes it modally, with any
 * exceptions sent to the error reporter. DisconnectCollections and ObserveCollections pair up to
 * suspend and then resume Tariffs change notifications.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using CommonServiceLocator;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    public class TariffSummaryViewModel : ReactiveObject
    {
        private readonly IErrorReporter _errorReporter;
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly ITariffDetailsCache _tariffDetailsCache;
        private readonly IView _navigationService;
        private readonly IServiceLocator _serviceLocator;
        /// <summary>
        /// Stays true for the whole of one ViewTariffDetailsAsync run, so a second call made while
        /// the modal push is still awaited returns at once instead of pushing another page.
        /// </summary>
        private bool _executingViewTariffDetails;
        private ObservableCollectionExtended<TariffDetailsViewModel> _tariffs;
        /// <summary>
        /// Token returned by SuspendNotifications; disposing it resumes notifications. It is null
        /// until DisconnectCollections is first called.
        /// </summary>
        private IDisposable _tariffsUpdatesSuspension;

        public ObservableCollectionExtended<TariffDetailsViewModel> Tariffs
        {
            get => _tariffs;
            set => this.RaiseAndSetIfChanged(ref _tariffs, value);
        }

        [ObservableAsProperty]
        public bool ShowTariff { get; }

        [ObservableAsProperty]
        public bool IsBusy { get; }

        public ReactiveCommand<Unit, Unit> ViewTariffDetails { get; }

        public TariffSummaryViewModel(
            IErrorReporter errorReporter,
            IAnalyticsTracker analyticsTracker,
            ISchedulerProvider schedulerProvider,
            ITariffDetailsCache tariffDetailsCache,
            IView navigationService,
            IServiceLocator serviceLocator = null)
        {
            _tariffs = new ObservableCollectionExtended<TariffDetailsViewModel>();
            _errorReporter = errorReporter;
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _tariffDetailsCache = tariffDetailsCache;
            _navigationService = navigationService;
            // Falls back to the global locator when no locator is passed in.
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;

            ViewTariffDetails = ReactiveCommand.CreateFromTask(_ => ViewTariffDetailsAsync(), outputScheduler: _schedulerProvider.MainThread);
            // Failures from the navigation task arrive on this stream and go to the error reporter
            // instead of reaching the caller.
            ViewTariffDetails.ThrownExceptions.Subscribe(errorReporter.TrackError);

            // Binds into the instance created above, so assigning a new collection through the
            // Tariffs setter leaves the cache feeding the old one. DisposeMany disposes items as
            // they are removed from the cache.
            _tariffDetailsCache
                .TariffDetails
                .Connect()
                .ObserveOn(_schedulerProvider.MainThread)
                .Bind(_tariffs)
                .DisposeMany()
                .Subscribe();

            this.WhenAnyValue(x => x._tariffDetailsCache.IsBusy)
                .ToPropertyEx(this, x => x.IsBusy, scheduler: _schedulerProvider.MainThread);

            // Re-evaluated when Tariffs or its Count changes: a count of 0 gives false, a count of
            // 2 gives true. While notifications are suspended, this value does not update.
            this.WhenAnyValue(x => x.Tariffs.Count, count => count > 0)
                .ToPropertyEx(this, x => x.ShowTariff, scheduler: _schedulerProvider.MainThread);
        }

        private async Task ViewTariffDetailsAsync()
        {
            if (_executingViewTariffDetails)
            {
                return;
            }

            _executingViewTariffDetails = true;

            try
            {
                _analyticsTracker.TrackEvent("Dashboard_TariffDetailsClicked");
                var model = _serviceLocator.GetInstance<Shared.TariffDetailsPageModel>();
                await _navigationService.PushModal(model);
            }
            finally
            {
                // The flag is cleared only after PushModal completes or fails.
                _executingViewTariffDetails = false;
            }
        }

        public void ObserveCollections()
        {
            // Disposing the token resumes notifications; a call made before any
            // DisconnectCollections does nothing.
            _tariffsUpdatesSuspension?.Dispose();
        }

        public void DisconnectCollections()
        {
            // Overwrites any earlier token without disposing it, so calls must alternate with
            // ObserveCollections.
            _tariffsUpdatesSuspension = Tariffs.SuspendNotifications();
        }
    }
}
