/*
 * Relays each event passed to SendLifecycleEvent to the current subscribers of
 * LifecycleNotifications through one shared Subject, so a subscriber only sees events sent after
 * it subscribes.
 */
using System;
using System.Reactive.Subjects;

namespace RenraZo.Mobile.TalveTro.Framework
{

    public class ApplicationLifecycleObserver : IApplicationLifecycleObserver
    {
        public IObservable<LifecycleEvent> LifecycleNotifications => _lifecycleNotifications;

        private readonly Subject<LifecycleEvent> _lifecycleNotifications;

        public ApplicationLifecycleObserver()
        {
            _lifecycleNotifications = new Subject<LifecycleEvent>();
        }

        public void SendLifecycleEvent(LifecycleEvent lifecycleEvent)
        {
            _lifecycleNotifications.OnNext(lifecycleEvent);
        }
    }
}
