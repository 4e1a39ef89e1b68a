/*
 * Links a source to a null target that accepts and discards only null messages.
 */
using System.Threading.Tasks.Dataflow;

namespace TELRALOR.Common.Extensions
{
    public static class DataflowExtensions
    {
        public static void DisposeNullOutput<T>(this ISourceBlock<T> source)
            => source.LinkTo(DataflowBlock.NullTarget<T>(), o => o is null);
    }
}
