using System;

namespace SimpleChannels.Utilities
{
    /// <summary>
    ///     A no-op logger.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         <see cref="NoOpLog" /> is provided as a default, support-free way to
    ///         ensure that an <see cref="ILog" /> instance exist.
    ///     </para>
    /// </remarks>
    public class NoOpLog : ILog
    {
        /// <summary>
        /// Every member here discards its arguments. Format strings are never expanded, so bad
        /// format arguments cannot throw.
        /// </summary>
        public void Error(int eventId, object message)
        {
        }

        public void Error(int eventId, object message, Exception exception)
        {
        }

        public void ErrorFormat(int eventId, string format, params object[] args)
        {
        }

        public void ErrorFormat(
            int eventId, string format, Exception exception, params object[] args)
        {
        }

        public void Info(int eventId, object message)
        {
        }

        public void Info(int eventId, object message, Exception exception)
        {
        }

        public void InfoFormat(int eventId, string format, params object[] args)
        {
        }

        public void InfoFormat(
            int eventId, string format, Exception exception, params object[] args)
        {
        }
    }
}
