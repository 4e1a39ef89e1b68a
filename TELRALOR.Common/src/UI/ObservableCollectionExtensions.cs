// Written for the build: the AddRange that the view models call on their collections.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TELRALOR.Common.UI
{
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Appends the items in order, raising one change per item.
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
