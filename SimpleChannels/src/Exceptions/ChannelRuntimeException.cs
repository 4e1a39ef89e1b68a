using System;

namespace SimpleChannels.Exceptions
{
    /// <summary>
    /// An exception indicating an error while a channel is running.
    /// </summary>
    public class ChannelRuntimeException : Exception
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ChannelRuntimeException"/> class
        /// </summary>
        /// <param name="message">Error message describing the runtime failure</param>
        public ChannelRuntimeException(string message) : base(message)
        {
        }
    }
}
