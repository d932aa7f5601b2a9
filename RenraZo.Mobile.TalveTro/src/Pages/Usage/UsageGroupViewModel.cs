/*
 * An observable collection of items tagged with a key, filled once from a sequence when built.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    public class UsageGroupViewModel
       <K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }

        public UsageGroupViewModel(K key, IEnumerable<T> items)
        {
            Key = key;
            // Filling the inner Items list raises no CollectionChanged events.
            foreach (var item in items)
                this.Items.Add(item);
        }
    }
}
