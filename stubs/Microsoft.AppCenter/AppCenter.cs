// Stands in for the App Center SDK (AppCenter, Analytics, Crashes): no network; what the app sends while started and enabled is kept in AppCenterRecord.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly object _lock = new object();
        private static readonly HashSet<Type> _started = new HashSet<Type>();
        private static bool _enabled = true;
        private static string _userId;

        /// <summary>Starts the given services; an empty app secret starts nothing.</summary>
        public static void Start(string appSecret, params Type[] services)
        {
            if (string.IsNullOrWhiteSpace(appSecret))
                return;
            lock (_lock)
                _started.UnionWith(services ?? Array.Empty<Type>());
        }

        /// <summary>Ignored until App Center has been started.</summary>
        public static Task SetEnabledAsync(bool enabled)
        {
            lock (_lock)
            {
                if (_started.Count > 0)
                    _enabled = enabled;
            }
            return Task.CompletedTask;
        }

        /// <summary>Ignored until App Center has been started.</summary>
        public static void SetUserId(string userId)
        {
            lock (_lock)
            {
                if (_started.Count > 0)
                    _userId = userId;
            }
        }

        internal static void Record(Type service, Action<string> record)
        {
            lock (_lock)
            {
                if (_enabled && _started.Contains(service))
                    record(_userId);
            }
        }

        internal static void Reset()
        {
            lock (_lock)
            {
                _started.Clear();
                _enabled = true;
                _userId = null;
            }
        }
    }

    public sealed record TrackedEvent(string Name, IReadOnlyDictionary<string, string> Properties, string UserId);

    public sealed record TrackedError(Exception Error, IReadOnlyDictionary<string, string> Properties, string UserId);

    /// <summary>For the device host and tests: what Analytics and Crashes were given (not part of the SDK).</summary>
    public static class AppCenterRecord
    {
        private static readonly List<TrackedEvent> _events = new List<TrackedEvent>();
        private static readonly List<TrackedError> _errors = new List<TrackedError>();

        public static IReadOnlyList<TrackedEvent> Events
        {
            get { lock (_events) return _events.ToArray(); }
        }

        public static IReadOnlyList<TrackedError> Errors
        {
            get { lock (_errors) return _errors.ToArray(); }
        }

        /// <summary>Forgets what was recorded and puts App Center back to not started.</summary>
        public static void Reset()
        {
            lock (_events) _events.Clear();
            lock (_errors) _errors.Clear();
            AppCenter.Reset();
        }

        internal static void Add(TrackedEvent item)
        {
            lock (_events) _events.Add(item);
        }

        internal static void Add(TrackedError item)
        {
            lock (_errors) _errors.Add(item);
        }

        internal static IReadOnlyDictionary<string, string> Copy(IDictionary<string, string> properties) =>
            properties?.ToDictionary(p => p.Key, p => p.Value) ?? new Dictionary<string, string>();
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            AppCenter.Record(typeof(Analytics),
                userId => AppCenterRecord.Add(new TrackedEvent(name, AppCenterRecord.Copy(properties), userId)));
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            AppCenter.Record(typeof(Crashes),
                userId => AppCenterRecord.Add(new TrackedError(exception, AppCenterRecord.Copy(properties), userId)));
    }
}
