using System.Reactive;
using System.Threading.Tasks;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Framework
{
    public interface IStartupCoordinator
    {
        IDialogPresenter DialogPresenter { get; set; }

        void OnDisconnect();

        void MonitorConnectivity();

        Task DoLoadSites();

        Task LoadSites(ISitesLoadedListener sitesLoadedListener);

        Task<Unit> OnServiceAvailable();
    }

    /// <summary>
    /// A screen waiting for the sites; IsCompleted stops the main page being pushed twice.
    /// </summary>
    public interface ISitesLoadedListener
    {
        bool IsCompleted { get; set; }
    }

    public interface IConnectivityMonitor
    {
        void Start();
    }
}
