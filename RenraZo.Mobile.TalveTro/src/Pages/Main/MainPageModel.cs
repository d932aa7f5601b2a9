using System;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.ServiceStatus;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Pages.Main
{
    /// <summary>
    /// The screen that holds the five tabs: its title bar, and the popups that must wait until the
    /// screen is up (a planned outage to come).
    /// </summary>
    public class MainPageModel : ReactiveViewModel, IViewModel
    {
        public string Id => ViewModelLocator.MainPageKey;

        [Reactive] public string Title { get; set; }

        [Reactive] public bool ShowTitle { get; set; }

        [Reactive] public bool IsNavigationComplete { get; set; }

        public MainPageModel(IErrorReporter errorReporter, IServiceStatusController serviceStatusController)
        {
            serviceStatusController.PlannedServiceOutageNotifications
                .CombineLatest(this.WhenAnyValue(x => x.IsNavigationComplete).Where(complete => complete), (outage, _) => outage)
                .DistinctUntilChanged()
                .SelectMany(serviceStatusController.ShowPlannedServiceOutagePopup)
                .Subscribe(_ => { }, errorReporter.TrackError);
        }

        public void OnNavigationComplete(bool isComplete)
        {
            IsNavigationComplete = isComplete;
        }
    }
}
