using System;
using System.Collections.Generic;

namespace Link360.Common
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Runs the action on each element in order; the sequence is enumerated once.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (action == null) throw new ArgumentNullException(nameof(action));

            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
