// Stand-in for the maker's RenraZo.Xamarin.Infrastructure.Reactive scheduler provider.
using System.Reactive.Concurrency;
using ReactiveUI;

namespace RenraZo.Xamarin.Infrastructure.Reactive
{
    /// <summary>
    /// Reads ReactiveUI's schedulers on every access, so a scheduler swapped into RxApp later is
    /// picked up.
    /// </summary>
    public class SchedulerProvider : ISchedulerProvider
    {
        public IScheduler MainThread => RxApp.MainThreadScheduler;

        public IScheduler ThreadPool => RxApp.TaskpoolScheduler;
    }
}
