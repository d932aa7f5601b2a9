// Stand-in for the maker's RenraZo.Xamarin.Infrastructure.Reactive awaiter for navigation results.
using System;
using System.Reactive;
using System.Reactive.Subjects;

namespace RenraZo.Xamarin.Infrastructure.Reactive
{
    public static class ObservableAwaiterExtensions
    {
        /// <summary>
        /// Lets IView results be awaited without importing System.Reactive.Linq; being non-generic,
        /// it is preferred over Rx's GetAwaiter where both are in scope, and behaves the same.
        /// </summary>
        public static AsyncSubject<Unit> GetAwaiter(this IObservable<Unit> source)
        {
            return System.Reactive.Linq.Observable.GetAwaiter(source);
        }
    }
}
