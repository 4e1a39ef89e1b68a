using System;
using System.Threading.Tasks.Dataflow;

namespace TELRALOR.Common.Extensions
{
    /// <summary>
    /// Lets the pipelines link blocks while importing only this namespace.
    /// </summary>
    public static class DataflowLinkExtensions
    {
        public static IDisposable LinkTo<T>(this ISourceBlock<T> source, ITargetBlock<T> target) =>
            DataflowBlock.LinkTo(source, target);
    }
}
