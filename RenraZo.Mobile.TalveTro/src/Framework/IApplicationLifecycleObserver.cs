/*
 * App lifecycle events exposed as an observable stream; the dashboard page model listens for
 * Resumed to refresh its data.
 */
using System;

namespace RenraZo.Mobile.TalveTro.Framework
{
    public enum LifecycleEvent
    {
        Started,
        Sleeping,
        Resumed
    }

    public interface IApplicationLifecycleObserver
    {
        IObservable<LifecycleEvent> LifecycleNotifications { get; }

        void SendLifecycleEvent(LifecycleEvent lifecycleEvent);
    }
}
