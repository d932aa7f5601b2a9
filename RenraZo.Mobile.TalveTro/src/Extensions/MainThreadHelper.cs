/*
 * Runs a delegate on the main thread and returns a task that completes after it has run. On the
 * main thread the delegate runs at once. Otherwise it is scheduled on the main-thread scheduler
 * taken from the service locator, and its result or exception is passed back through a
 * TaskCompletionSource.
 */
using CommonServiceLocator;
using RenraZo.Xamarin.Infrastructure.Reactive;
using System;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace RenraZo.Mobile.TalveTro.Extensions
{
    public static class MainThreadHelper
    {
        public static Task InvokeOnMainThread(Action action)
        {
            // On the main thread an exception from the action is thrown straight to the caller
            // rather than stored in a task.
            if (MainThread.IsMainThread)
            {
                action();
                return Task.CompletedTask;
            }

            // This option makes continuations of awaiters run asynchronously, so they don't
            // execute inline on the main thread inside TrySetResult.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            var scheduler = ServiceLocator.Current.GetInstance<ISchedulerProvider>();
            Scheduler.Schedule(scheduler.MainThread, () =>
            {
                try
                {
                    action();
                    tcs.TrySetResult(true);
                }
                catch (Exception ex)
                {
                    // Capturing the exception faults the returned task, so awaiting callers see
                    // the failure.
                    tcs.TrySetException(ex);
                }
            });

            return tcs.Task;
        }

        internal static Task<T> InvokeOnMainThread<T>(Func<T> action)
        {
            if (MainThread.IsMainThread)
            {
                return Task.FromResult(action());
            }

            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

            var scheduler = ServiceLocator.Current.GetInstance<ISchedulerProvider>();
            Scheduler.Schedule(scheduler.MainThread, () =>
            {
                try
                {
                    var result = action();
                    tcs.TrySetResult(result);
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            });

            return tcs.Task;
        }
    }
}
