/*
 * Extension methods for a DynamicData SourceCache. They offer a removal by key that waits until
 * the returned observable is subscribed, and updates that clear old keys before adding items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;

namespace RenraZo.Mobile.TalveTro.Framework
{
    public static class CacheExtensions
    {
        public static IObservable<Unit> DeleteCacheItem<T, K>(this SourceCache<T, K> src, K key)
        {
            return Observable.Return(Unit.Default).Do(_ => src.Remove(key));
        }

        public static void UpdateCache<T, K>(this SourceCache<T, K> src, T newItem, Func<T, K> keySelector)
        {
            src.RemoveKey(keySelector(newItem));
            src.AddOrUpdate(newItem);
        }

        public static void UpdateCache<T, K>(this SourceCache<T, K> src, IEnumerable<T> newItems, Func<T, K> keySelector)
        {
            // Cached items that are not equal to any new item, by default equality, lose their
            // keys. Every new item is then added or updated by its own key.
            src.RemoveKeys(src.Items.Except(newItems).Select(keySelector));
            src.AddOrUpdate(newItems);
        }
    }
}
