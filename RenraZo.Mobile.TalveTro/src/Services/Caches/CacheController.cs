/*
 * Broadcasts three kinds of cache event, each through its own subject exposed as an observable:
 * user data reset, site data reset and meter reading sent. Each method sends one new marker object
 * to the current subscribers, synchronously on the calling thread.
 */
using System;
using System.Reactive.Subjects;

namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    /// <summary>
    /// Plain subjects: a subscriber hears only the resets sent after it subscribed.
    /// </summary>
    public class CacheController : ICacheController
    {
        private readonly Subject<ResetUserData> _resetUserDataNotifications = new Subject<ResetUserData>();
        private readonly Subject<ResetSiteData> _resetSiteDataNotifications = new Subject<ResetSiteData>();
        private readonly Subject<MeterReadingSubmitted> _meterReadingSubmittedNotifications = new Subject<MeterReadingSubmitted>();

        public IObservable<ResetUserData> ResetUserDataNotifications => _resetUserDataNotifications;

        public IObservable<ResetSiteData> ResetSiteDataNotifications => _resetSiteDataNotifications;

        public IObservable<MeterReadingSubmitted> MeterReadingSubmittedNotifications => _meterReadingSubmittedNotifications;

        /// <summary>
        /// The alerts and meter-register caches cancel their queries and clear themselves on each
        /// notice of either reset.
        /// </summary>
        public void ResetUserData() => _resetUserDataNotifications.OnNext(new ResetUserData());

        public void ResetSiteData() => _resetSiteDataNotifications.OnNext(new ResetSiteData());

        public void OnSubmitMeterReading() => _meterReadingSubmittedNotifications.OnNext(new MeterReadingSubmitted());
    }
}
