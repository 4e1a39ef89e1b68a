// Written for the build: an equality comparer made from a comparison function (the
// CategoryRepository of TORVOVO.Common.Components compares category names with it). Every item
// hashes alike, so Distinct and the like always ask the function.
using System;
using System.Collections.Generic;

namespace Link360.Common.EnumerableExtensions
{
    public class LambdaComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;

        public LambdaComparer(Func<T, T, bool> equals)
        {
            _equals = equals ?? throw new ArgumentNullException(nameof(equals));
        }

        public bool Equals(T x, T y)
        {
            return _equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return 0;
        }
    }
}
