/*
 * Analytics sink contract: it logs an event with no parameters, with one name-value pair or with a
 * map, and it sets a user id.
 */
using System.Collections.Generic;

namespace RenraZo.Mobile.TalveTro.Services.Analytics
{
    public interface IFirebaseAnalyticsService
    {
        void LogEvent(string eventId);

        void LogEvent(string eventId, string paramName, string value);

        void LogEvent(string eventId, IDictionary<string, string> parameters);

        void SetUserId(string userId);
    }
}
