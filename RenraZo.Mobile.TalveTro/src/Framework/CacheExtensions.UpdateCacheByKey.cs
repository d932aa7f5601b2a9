/*
 * Replaces a SourceCache's contents with a new result set inside one Edit call, so subscribers get
 * a single change set: keys missing from the results are removed and the rest are added or
 * updated.
 */
using System;
using System.Linq;
using DynamicData;
using System.Collections.Generic;

namespace RenraZo.Mobile.TalveTro.Framework
{

    public static class CacheExtensions
    {
        public static void UpdateCache<TObject, TKey>(this SourceCache<TObject, TKey> sourceCache, IEnumerable<TObject> updatedResults, Func<TObject, TKey> keySelector)
        {
            if (sourceCache == null)
            {
                throw new ArgumentNullException(nameof(sourceCache));
            }

            if (updatedResults == null)
            {
                throw new ArgumentNullException(nameof(updatedResults));
            }

            if (keySelector == null)
            {
                throw new ArgumentNullException(nameof(keySelector));
            }

            var cacheItems = updatedResults.ToList();

            // Empty results return early, which leaves the cache as it was rather than clearing
            // it.
            if (!cacheItems.Any())
            {
                return;
            }

            sourceCache.Edit(innerCache =>
            {
                var updatedKeys = cacheItems.Select(keySelector);
                // For cache keys 1, 2, 3 and results keyed 2 and 4, keys 1 and 3 are removed, then
                // 2 is updated and 4 is added.
                var removedKeys = innerCache.Keys.Where(key => !updatedKeys.Contains(key)).ToList();

                if (removedKeys.Any())
                {
                    innerCache.Remove(removedKeys);
                }

                innerCache.AddOrUpdate(cacheItems);
            });
        }
    }
}
