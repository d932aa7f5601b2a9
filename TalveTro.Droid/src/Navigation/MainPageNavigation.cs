/*
 * Passes a request to change the bottom tab from any thread to the main-thread scheduler, which
 * then calls MainActivity's static tab switch.
 */
using System.Reactive.Concurrency;
using RenraZo.Mobile.TalveTro.Navigation;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace TalveTro.Droid.Navigation
{
    /// <summary>
    /// Switches MainActivity's bottom tab on the main thread.
    /// </summary>
    public class MainPageNavigation : IMainPageNavigation
    {
        private readonly ISchedulerProvider _schedulerProvider;

        public MainPageNavigation(ISchedulerProvider schedulerProvider)
        {
            _schedulerProvider = schedulerProvider;
        }

        public void NavigateToTab(MainPageTabs tab)
        {
            // The switch is queued rather than run here, so the tab may change after this returns;
            // the scheduling handle is dropped, so a queued switch is not cancelled.
            _schedulerProvider.MainThread.Schedule(() => MainActivity.NavigateToTab(tab));
        }
    }
}
