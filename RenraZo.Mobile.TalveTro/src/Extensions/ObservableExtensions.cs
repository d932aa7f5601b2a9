/*
 * Combines the latest values of two streams, drops consecutive identical pairs and passes each
 * remaining pair through the selector.
 */
using System;
using System.Reactive.Linq;

namespace RenraZo.Mobile.TalveTro.Extensions
{
    public static class ObservableExtensions
    {
        public static IObservable<TResult> CombineLatestStreams<TPrimary, TSecondary, TResult>(
            this IObservable<TPrimary> primarySource,
            IObservable<TSecondary> secondarySource,
            Func<TPrimary, TSecondary, TResult> selector)
        {
            // Defer builds the chain per subscriber. The anonymous pair compares by member values,
            // so a repeated pair never reaches the selector.
            return Observable.Defer(
                () => primarySource.CombineLatest(
                        secondarySource,
                        (primary, secondary) => new { Primary = primary, Secondary = secondary })
                    .DistinctUntilChanged()
                    .Select(x => selector(x.Primary, x.Secondary)));
        }
    }
}
