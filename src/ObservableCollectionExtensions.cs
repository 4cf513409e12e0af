/*
 * Adds items to an ObservableCollection one by one, so each Add raises its own change event. It
 * returns the same collection, and null or empty arguments leave it unchanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NorvoTro
{
    public static class ObservableCollectionExtensions
    {
        public static ObservableCollection<T> AddRange<T>(this ObservableCollection<T> input, IEnumerable<T> items)
        {
            if (input == null || items == null || !items.Any())
                return input;

            foreach (var item in items)
            {
                input.Add(item);
            }

            return input;
        }
    }
}
