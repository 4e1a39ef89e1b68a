using System;
using System.Collections.Generic;
using System.Linq;

namespace PrintEngine.UDF.Extensions
{
    /// <summary>
    /// List helpers.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// Creates a deep copy of the provided list.
        /// </summary>
        /// <typeparam name="T">The IList item type.</typeparam>
        /// <param name="listToClone">The list to clone.</param>
        /// <returns>The cloned list.</returns>
        public static IList<T> Clone<T>(this IList<T> listToClone) where T : ICloneable
        {
            // How deep the copy goes depends on each item's own Clone; the result is always a new
            // List even when the input is empty.
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }
    }
}
