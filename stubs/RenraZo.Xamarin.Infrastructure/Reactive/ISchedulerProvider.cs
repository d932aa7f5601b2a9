// Stand-in for the maker's RenraZo.Xamarin.Infrastructure.Reactive scheduler provider interface.
using System.Reactive.Concurrency;

namespace RenraZo.Xamarin.Infrastructure.Reactive
{
    public interface ISchedulerProvider
    {
        IScheduler MainThread { get; }

        IScheduler ThreadPool { get; }
    }
}
