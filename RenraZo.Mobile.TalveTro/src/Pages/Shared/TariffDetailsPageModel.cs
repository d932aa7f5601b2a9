/*
 * Shows a list of tariff details taken from a cache, and flags an error state when the cache
 * reports an error and no tariffs are present. The constructor binds the cache's change stream
 * into a read-only collection on the main thread. It then derives ShowTariffError from the cache's
 * IsTariffInError flag and the bound item count. Each appearance of the page records an analytics
 * event.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services;
using RenraZo.Mobile.TalveTro.Services.Caches;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    public class TariffDetailsPageModel : ReactiveViewModel, INavigationAware, IViewModel
    {
        private readonly IAnalyticsTracker _analyticsTracker;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly ITariffDetailsCache _tariffDetailsCache;
        private readonly bool _productiveTariffChangesCanBeEnabled;

        /// <summary>
        /// Fixed key identifying this page.
        /// </summary>
        public string Id => "TariffDetailsPageKey";

        private System.Collections.ObjectModel.ReadOnlyObservableCollection<TariffDetailsViewModel> _tariffs;
        public System.Collections.ObjectModel.ReadOnlyObservableCollection<TariffDetailsViewModel> Tariffs
        {
            get => _tariffs;
            set => this.RaiseAndSetIfChanged(ref _tariffs, value);
        }

        [ObservableAsProperty]
        public bool ShowTariffError { get; }

        public TariffDetailsPageModel(IAnalyticsTracker analyticsTracker, ISchedulerProvider schedulerProvider, ITariffDetailsCache tariffDetailsCache)
        {
            _analyticsTracker = analyticsTracker;
            _schedulerProvider = schedulerProvider;
            _tariffDetailsCache = tariffDetailsCache;

            // Bind assigns _tariffs directly, so the Tariffs setter is not invoked; later cache
            // changes arrive as collection updates on that same instance, marshalled to the main
            // thread.
            _tariffDetailsCache.TariffDetails
                                  .Connect()
                                  .ObserveOn(_schedulerProvider.MainThread)
                                  .Bind(out _tariffs)
                                  .DisposeMany()
                                  .Subscribe();

            // True only when the cache is in error and the list is empty. For example, an error
            // with 0 tariffs gives true, while an error with 2 tariffs gives false.
            this.WhenAnyValue(x => x._tariffDetailsCache.IsTariffInError, y => y.Tariffs.Count, (x, y) => x && y <= 0)
                .ToPropertyEx(this, x => x.ShowTariffError, scheduler: _schedulerProvider.MainThread);
        }

        public Task OnViewAppearing()
        {
            // Runs on every appearance, so repeated visits record repeated events.
            _analyticsTracker.TrackEvent("TariffDetails_ViewPage");

            return Task.CompletedTask;
        }

        public Task OnViewDisappearing()
        {
            return Task.CompletedTask;
        }
    }
}
