/*
 * Event tracker that CombinedAnalytics starts, stops and forwards all three TrackEvent overloads
 * to. Only Start and Stop are asynchronous.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
namespace RenraZo.Mobile.TalveTro.Services.Logging
{
    public interface IAppCentreAnalyticsTracker
    {
        Task Start();

        Task Stop();

        void TrackEvent(string eventName);

        void TrackEvent(string eventName, Dictionary<string, string> properties);

        void TrackEvent(string eventName, string propertyName, string propertyValue);
    }
}
