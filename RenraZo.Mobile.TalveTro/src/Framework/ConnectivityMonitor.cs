using System;
using System.Reactive.Linq;
using CommonServiceLocator;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Xamarin.Infrastructure.Reactive;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace RenraZo.Mobile.TalveTro.Framework
{
    /// <summary>
    /// Watches the phone's connection once started, reading it every two seconds (the injected
    /// IConnectivity has no change event): losing the internet stops the site loading that is
    /// waiting (its loading dialog closes) and tells the user.
    /// </summary>
    public class ConnectivityMonitor : IConnectivityMonitor
    {
        private readonly IConnectivity _connectivity;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IStateAwareDialogs _dialogs;
        private readonly IServiceLocator _serviceLocator;
        private IDisposable _subscription;

        public ConnectivityMonitor(IConnectivity connectivity, ISchedulerProvider schedulerProvider, IStateAwareDialogs dialogs,
            IServiceLocator serviceLocator = null)
        {
            _connectivity = connectivity;
            _schedulerProvider = schedulerProvider;
            _dialogs = dialogs;
            _serviceLocator = serviceLocator ?? ServiceLocator.Current;
        }

        public void Start()
        {
            _subscription ??= Observable.Interval(TimeSpan.FromSeconds(2), _schedulerProvider.ThreadPool)
                .Select(_ => _connectivity.NetworkAccess == NetworkAccess.Internet)
                .DistinctUntilChanged()
                .Where(connected => !connected)
                .ObserveOn(_schedulerProvider.MainThread)
                .SelectMany(async _ =>
                {
                    // Resolved here: the coordinator itself depends on this monitor.
                    _serviceLocator.GetInstance<IStartupCoordinator>().OnDisconnect();
                    await InternetConnectionHelper.ShowInternetRequired(_dialogs);
                    return System.Reactive.Unit.Default;
                })
                .SubscribeSafeErrorReporting();
        }
    }
}
