/*
 * Observable collection of items tagged with a key, used as one group of a grouped list; the
 * constructor copies the items in order without raising change notifications.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace NorvoTro.Models
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }

        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            foreach (var item in items)
                Items.Add(item);
        }
    }
}
