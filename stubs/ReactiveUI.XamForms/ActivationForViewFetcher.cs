// Stands in for ReactiveUI.XamForms' activation: a Xamarin.Forms page is active between Appearing and Disappearing, a view while its page is.
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Reflection;
using Splat;
using Xamarin.Forms;

namespace ReactiveUI.XamForms
{
    public class ActivationForViewFetcher : IActivationForViewFetcher
    {
        // Page keeps whether it has appeared in a private field; a view that joins a page already
        // on screen is active at once.
        private static readonly FieldInfo HasAppeared = typeof(Page).GetField("_hasAppeared", BindingFlags.Instance | BindingFlags.NonPublic);

        public int GetAffinityForView(Type view) => typeof(Element).IsAssignableFrom(view) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            return NearestPage((Element)view)
                .Select(p => p == null ? Observable.Return(false) : PageActivation(p))
                .Switch()
                .DistinctUntilChanged();
        }

        private static IObservable<bool> PageActivation(Page page)
        {
            return Observable.Merge(
                    Observable.FromEventPattern(h => page.Appearing += h, h => page.Appearing -= h).Select(_ => true),
                    Observable.FromEventPattern(h => page.Disappearing += h, h => page.Disappearing -= h).Select(_ => false))
                .StartWith((bool)HasAppeared.GetValue(page));
        }

        /// <summary>The element itself if a page, else the closest page above it, again each time a parent in the chain changes.</summary>
        private static IObservable<Page> NearestPage(Element element)
        {
            if (element == null)
                return Observable.Return<Page>(null);
            if (element is Page page)
                return Observable.Return(page);
            return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(h => element.PropertyChanged += h, h => element.PropertyChanged -= h)
                .Where(e => e.EventArgs.PropertyName == nameof(Element.Parent))
                .Select(_ => element.Parent)
                .StartWith(element.Parent)
                .Select(NearestPage)
                .Switch();
        }
    }

    /// <summary>
    /// Not named Registrations: ReactiveUI instantiates a ReactiveUI.XamForms.Registrations at start-up
    /// through an interface it keeps internal, and fails when the class is not one.
    /// </summary>
    public static class ActivationRegistration
    {
        /// <summary>
        /// Registers the fetcher that WhenActivated needs on Xamarin.Forms pages and views. Call it once
        /// the Splat resolver in use is set (default: Locator.CurrentMutable).
        /// </summary>
        public static void Register(IMutableDependencyResolver resolver = null)
        {
            (resolver ?? Locator.CurrentMutable).RegisterConstant(new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
        }
    }
}
