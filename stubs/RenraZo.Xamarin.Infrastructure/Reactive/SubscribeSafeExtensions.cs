// Stand-in for the maker's RenraZo.Xamarin.Infrastructure.Reactive subscription helpers.
using System;
using Splat;

namespace RenraZo.Xamarin.Infrastructure.Reactive
{
    public static class SubscribeSafeExtensions
    {
        /// <summary>
        /// Subscribes and sends an error to the IErrorReporter registered with Splat instead of
        /// letting it reach Rx's default handler, which would throw.
        /// </summary>
        public static IDisposable SubscribeSafeErrorReporting<T>(this IObservable<T> source)
        {
            return source.Subscribe(_ => { }, e => Locator.Current.GetService<IErrorReporter>()?.TrackError(e));
        }
    }
}
