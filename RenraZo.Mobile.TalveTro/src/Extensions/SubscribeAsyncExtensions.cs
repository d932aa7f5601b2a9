/*
 * Subscribes to a stream with an async action per item and discards the results, with an optional
 * error handler.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace RenraZo.Mobile.TalveTro.Extensions
{
    public static class SubscribeAsyncExtensions
    {
        public static IDisposable SubscribeAsync<T>(this IObservable<T> source, Func<System.Threading.Tasks.Task> asyncAction,
            Action<Exception> handler = null)
        {
            // SelectMany starts each task as its item arrives without waiting for the previous
            // one, so actions can overlap. A failing task ends the subscription with an error.
            var asyncExtention = source.SelectMany(async t =>
            {
                await asyncAction();
                return Unit.Default;
            });

            // When no handler is given, the onNext-only Subscribe has no error callback, so Rx
            // rethrows the error.
            return handler == null ? asyncExtention.Subscribe(_ => { }) : asyncExtention.Subscribe(_ => { }, handler);
        }

        public static IDisposable SubscribeAsync<T>(this IObservable<T> source, Func<T, System.Threading.Tasks.Task> asyncAction,
            Action<Exception> handler = null)
        {
            var asyncExtention = source.SelectMany(async t =>
            {
                await asyncAction(t);
                return Unit.Default;
            });

            return handler == null ? asyncExtention.Subscribe(_ => { }) : asyncExtention.Subscribe(_ => { }, handler);
        }
    }
}
