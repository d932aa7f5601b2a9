// Stands in for Akavache: IBlobCache, an in-memory cache with absolute expiry, and the object methods the app calls (values kept as JSON).
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Akavache
{
    public interface IBlobCache
    {
        IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null);

        /// <summary>Fails with KeyNotFoundException when the key is missing or expired.</summary>
        IObservable<byte[]> Get(string key);

        /// <summary>When the entry was written; null when it is missing or expired.</summary>
        IObservable<DateTimeOffset?> GetCreatedAt(string key);

        IObservable<Unit> Invalidate(string key);
    }

    /// <summary>
    /// Keeps entries in memory. Every call does its work at once, so a result nobody subscribes to
    /// (as with Invalidate) still takes effect.
    /// </summary>
    public class InMemoryBlobCache : IBlobCache
    {
        private readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>();

        public IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null)
        {
            if (key == null || data == null)
                return Observable.Throw<Unit>(new ArgumentNullException(key == null ? nameof(key) : nameof(data)));

            lock (_entries)
                _entries[key] = new Entry(data, DateTimeOffset.Now, absoluteExpiration);
            return Observable.Return(Unit.Default);
        }

        public IObservable<byte[]> Get(string key)
        {
            var entry = Find(key);
            return entry == null
                ? Observable.Throw<byte[]>(new KeyNotFoundException($"The given key '{key}' was not present in the cache."))
                : Observable.Return(entry.Data);
        }

        public IObservable<DateTimeOffset?> GetCreatedAt(string key) => Observable.Return(Find(key)?.CreatedAt);

        public IObservable<Unit> Invalidate(string key)
        {
            lock (_entries)
                _entries.Remove(key);
            return Observable.Return(Unit.Default);
        }

        private Entry Find(string key)
        {
            lock (_entries)
            {
                if (key == null || !_entries.TryGetValue(key, out var entry))
                    return null;
                if (entry.ExpiresAt <= DateTimeOffset.Now)
                {
                    _entries.Remove(key);
                    return null;
                }
                return entry;
            }
        }

        private sealed record Entry(byte[] Data, DateTimeOffset CreatedAt, DateTimeOffset? ExpiresAt);
    }

    public static class JsonSerializationMixin
    {
        public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value,
            DateTimeOffset? absoluteExpiration = null)
        {
            var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
            return blobCache.Insert(key, data, absoluteExpiration);
        }

        /// <summary>
        /// The cached value if there is one, else the fetched value, which is stored first. A failed
        /// fetch stores nothing and errors the sequence.
        /// </summary>
        public static IObservable<T> GetOrFetchObject<T>(this IBlobCache blobCache, string key, Func<Task<T>> fetchFunc,
            DateTimeOffset? absoluteExpiration = null)
        {
            return GetObject<T>(blobCache, key)
                .Catch<T, Exception>(_ => FetchAndInsert(blobCache, key, fetchFunc, absoluteExpiration));
        }

        /// <summary>
        /// Emits the cached value if there is one, then fetches (when nothing is cached, or when
        /// fetchPredicate, given the time the entry was written, says so), stores and emits the
        /// fetched value: subscribers can get two values. A failed fetch errors after the cached value.
        /// </summary>
        public static IObservable<T> GetAndFetchLatest<T>(this IBlobCache blobCache, string key, Func<Task<T>> fetchFunc,
            Func<DateTimeOffset, bool> fetchPredicate = null, DateTimeOffset? absoluteExpiration = null)
        {
            var cached = GetObject<T>(blobCache, key).Catch<T, Exception>(_ => Observable.Empty<T>());
            var fetch = Observable.Defer(() => blobCache.GetCreatedAt(key))
                .Where(createdAt => createdAt == null || fetchPredicate == null || fetchPredicate(createdAt.Value))
                .SelectMany(_ => FetchAndInsert(blobCache, key, fetchFunc, absoluteExpiration));
            return cached.Concat(fetch).Replay().RefCount();
        }

        private static IObservable<T> GetObject<T>(IBlobCache blobCache, string key) =>
            Observable.Defer(() => blobCache.Get(key))
                .Select(data => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data)));

        private static IObservable<T> FetchAndInsert<T>(IBlobCache blobCache, string key, Func<Task<T>> fetchFunc,
            DateTimeOffset? absoluteExpiration) =>
            Observable.FromAsync(fetchFunc)
                .SelectMany(value => blobCache.InsertObject(key, value, absoluteExpiration).Select(_ => value));
    }
}
