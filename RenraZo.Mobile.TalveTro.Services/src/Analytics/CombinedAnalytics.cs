/*
 * Fans analytics out to two trackers. Each TrackEvent overload forwards the same event name, and
 * any properties, to the App Center tracker and then to the Firebase service. Start and Stop touch
 * only the App Center tracker and run its call on the scheduler provider's thread pool.
 * SendSubjectId sends one fixed event name through the same two-way path.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using RenraZo.Xamarin.Infrastructure;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace RenraZo.Mobile.TalveTro.Services.Analytics
{
    using System.Collections.Generic;
    using Logging;

    public class CombinedAnalytics : IAnalyticsTracker
    {
        private readonly ISchedulerProvider _schedulerProvider;
        private IAppCentreAnalyticsTracker _appCentreAnalytics;
        private IFirebaseAnalyticsService _firebaseAnalytics;

        private const string FIRST_APP_START = "First_App_Start";
        
        public CombinedAnalytics(IAppCentreAnalyticsTracker appCentreAnalyticsTracker, IFirebaseAnalyticsService firebaseAnalytics, ISchedulerProvider schedulerProvider)
        {
            _appCentreAnalytics = appCentreAnalyticsTracker;
            _firebaseAnalytics = firebaseAnalytics;
            _schedulerProvider = schedulerProvider;
        }
        
        /// <summary>
        /// Observable.Start begins App Center's start on the thread pool at once, but the method
        /// hands back an already completed task. Code after an awaited Start may therefore run
        /// before App Center has started, and a failure there never reaches this caller. Stop
        /// behaves the same way.
        /// </summary>
        public Task Start()
        {
            Observable.Start(async () => await _appCentreAnalytics.Start(), _schedulerProvider.ThreadPool);
            
            return Task.CompletedTask;
        }

        public Task Stop()
        {
            Observable.Start(async () => await _appCentreAnalytics.Stop(), _schedulerProvider.ThreadPool);
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// App Center is called first, so if it throws, Firebase never receives the event. The
        /// other two overloads keep the same order.
        /// </summary>
        public void TrackEvent(string eventName)
        {
            _appCentreAnalytics.TrackEvent(eventName);
            _firebaseAnalytics.LogEvent(eventName);
        }

        public void TrackEvent(string eventName, Dictionary<string, string> properties)
        {
            _appCentreAnalytics.TrackEvent(eventName, properties);
            _firebaseAnalytics.LogEvent(eventName, properties);
        }

        public void TrackEvent(string eventName, string propertyName, string propertyValue)
        {
            _appCentreAnalytics.TrackEvent(eventName, propertyName, propertyValue);
            _firebaseAnalytics.LogEvent(eventName, propertyName, propertyValue);
        }

        /// <summary>
        /// Sends the First_App_Start name through the single-argument TrackEvent, so it reaches
        /// both trackers.
        /// </summary>
        public void SendSubjectId()
        {
            TrackEvent(FIRST_APP_START);
        }
    }
}
