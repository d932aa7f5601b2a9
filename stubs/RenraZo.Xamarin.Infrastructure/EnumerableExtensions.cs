// Stand-in for the maker's RenraZo.Xamarin.Infrastructure collection helpers.
using System;
using System.Collections.Generic;

namespace RenraZo.Xamarin.Infrastructure
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
