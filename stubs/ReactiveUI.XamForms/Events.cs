// Stands in for ReactiveUI.Events.XamForms: the .Events() observables the app uses, in namespace Xamarin.Forms as in the real package.
using System;
using System.Reactive.Linq;

namespace Xamarin.Forms
{
    public static class EventExtensions
    {
        public static RefreshViewEvents Events(this RefreshView item) => new RefreshViewEvents(item);
    }

    public class RefreshViewEvents
    {
        private readonly RefreshView _data;

        public RefreshViewEvents(RefreshView data) => _data = data;

        public IObservable<EventArgs> Refreshing =>
            Observable.FromEvent<EventHandler, EventArgs>(h => (s, e) => h(e), h => _data.Refreshing += h, h => _data.Refreshing -= h);
    }
}
