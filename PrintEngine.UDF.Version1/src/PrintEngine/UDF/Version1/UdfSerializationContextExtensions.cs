using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// The object stack of a version-1 (de)serialization: each object that is written or read registers
    /// itself with Stack, in the same order on both sides, so a later occurrence can be stored as its
    /// stack index (GetStackIndex) and resolved on reading (GetStackObject).
    /// </summary>
    public static class UdfSerializationContextExtensions
    {
        private static readonly ConditionalWeakTable<UdfSerializationContext, List<object>> Stacks =
            new ConditionalWeakTable<UdfSerializationContext, List<object>>();

        private static List<object> GetStack(UdfSerializationContext context)
        {
            return Stacks.GetValue(context, c => new List<object>());
        }

        /// <summary>
        /// Registers the object on the context's stack.
        /// </summary>
        public static void Stack(this UdfSerializationContext context, object value)
        {
            GetStack(context).Add(value);
        }

        /// <summary>
        /// Returns the stack index of an equal object already registered, or -1 when there is none.
        /// </summary>
        public static int GetStackIndex(this UdfSerializationContext context, object value)
        {
            return value == null ? -1 : GetStack(context).IndexOf(value);
        }

        /// <summary>
        /// Returns the object registered at the stack index.
        /// </summary>
        public static object GetStackObject(this UdfSerializationContext context, int index)
        {
            return GetStack(context)[index];
        }
    }
}
