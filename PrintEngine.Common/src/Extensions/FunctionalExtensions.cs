/*
 * Runs a function on a value only when that value is non-null; otherwise returns default(TResult)
 * or a caller-given fallback, without calling the function.
 */
using System;

namespace PrintEngine.Common.Extensions
{
    public static class FunctionalExtensions
    {
        public static TResult Return<TInput, TResult>(this TInput obj, Func<TInput, TResult> action)
        {
            return (obj == null) ? default(TResult) : action(obj);
        }

        public static TResult Return<TInput, TResult>(this TInput obj, Func<TInput, TResult> action,
            TResult defaultValue)
        {
            return (obj == null) ? defaultValue : action(obj);
        }
    }
}
