/*
 * Records logged events and the user id in memory, and sends nothing. Every LogEvent overload ends
 * in the dictionary one, which stores a copy under a lock. Events hands readers a snapshot of the
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using RenraZo.Mobile.TalveTro.Services.Analytics;

namespace TalveTro.Droid.Services.Analytics
{
    /// <summary>
    /// Keeps the events and the user id the app logs; there is no Firebase off a phone.
    /// </summary>
    public class DroidFirebaseAnalyticsService : IFirebaseAnalyticsService
    {
        private readonly List<(string EventId, IDictionary<string, string> Parameters)> _events = new List<(string, IDictionary<string, string>)>();

        public string UserId { get; private set; }

        public IReadOnlyList<(string EventId, IDictionary<string, string> Parameters)> Events
        {
            get
            {
                lock (_events)
                {
                    // The copy is taken under the lock, so a reader never sees the list change
                    // while another thread adds to it.
                    return _events.ToList();
                }
            }
        }

        public void LogEvent(string eventId)
        {
            LogEvent(eventId, new Dictionary<string, string>());
        }

        public void LogEvent(string eventId, string paramName, string value)
        {
            // A null paramName throws from the dictionary indexer before anything is recorded.
            LogEvent(eventId, new Dictionary<string, string> { [paramName] = value });
        }

        public void LogEvent(string eventId, IDictionary<string, string> parameters)
        {
            lock (_events)
            {
                // The parameters are copied, so later changes to the caller's dictionary don't
                // alter the record. A null dictionary throws here.
                _events.Add((eventId, new Dictionary<string, string>(parameters)));
            }
        }

        public void SetUserId(string userId)
        {
            UserId = userId;
        }
    }
}
