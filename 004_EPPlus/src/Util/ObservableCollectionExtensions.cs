using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EPPlus.Util
{
    static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Adds the items in order, one Add (and one change notice) each.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }
    }
}
