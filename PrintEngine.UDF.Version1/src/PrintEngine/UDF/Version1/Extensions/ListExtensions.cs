/*
 * Returns a new list of each item's Clone result cast back to T, in the original order. How deep
 * the copy goes depends on each item's Clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrintEngine.UDF.Version1.Extensions
{
    public static class ListExtensions
    {
        public static IList<T> Clone<T>(this IList<T> listToClone) where T : ICloneable
        {
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }
    }
}
