// Written for the build: the two helpers the job model and the files grid call: sorting an observable
// collection in place (the job's printer groups by printer name), and finding the visual parent of a
// given type (the grid row and cell under the mouse).
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace TORVOVO.BatchPrint.App
{
    public static class CollectionExtensions
    {
        /// <summary>Reorders the items by the key (a stable sort), moving them so that bound views keep their items.</summary>
        public static void Sort<T, TKey>(this ObservableCollection<T> collection, Func<T, TKey> keySelector)
        {
            var sorted = collection.OrderBy(keySelector).ToList();
            for (int index = 0; index < sorted.Count; index++)
            {
                int oldIndex = collection.IndexOf(sorted[index]);
                if (oldIndex != index)
                {
                    collection.Move(oldIndex, index);
                }
            }
        }

        /// <summary>The nearest visual ancestor of type T (the element itself when it is one), or null.</summary>
        public static T GetParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }

            return element as T;
        }
    }
}
