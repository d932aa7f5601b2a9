/*
 * Builds a new ObservableCollection from any sequence, keeping enumeration order, so bindable
 * lists can come straight from LINQ queries.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RenraZo.Mobile.TalveTro.Framework
{
    public static class ObservableCollectionExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source) => new ObservableCollection<T>(source);
    }
}
